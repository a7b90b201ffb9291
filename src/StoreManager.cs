using UnityEngine;

/// <summary>
/// Sells coin packs through the billing plug-in (GoogleIAB). A paid pack adds its coins to
/// SaveData.Credits and marks the player as a buyer (HasPurchased, which turns ads off); a failed
/// or cancelled purchase says so in a message.
/// </summary>
public class StoreManager : SingletonMonoBehaviour<StoreManager>
{
	private const string HAS_PURCHASED_KEY = "HasPurchased";

	public class CoinPack
	{
		public string Sku;
		public int Coins;

		public CoinPack(string sku, int coins)
		{
			Sku = sku;
			Coins = coins;
		}
	}

	public static readonly CoinPack[] CoinPacks = new CoinPack[] {
		new CoinPack("coins_50", 50),
		new CoinPack("coins_150", 150),
		new CoinPack("coins_400", 400)
	};

	public bool HasPurchased
	{
		get { return PlayerPrefs.GetInt(HAS_PURCHASED_KEY) == 1; }
	}

	protected override void Init()
	{
		GoogleIAB.purchaseSucceededEvent += OnPurchaseSucceeded;
		GoogleIAB.purchaseFailedEvent += OnPurchaseFailed;
	}

	void OnDestroy()
	{
		GoogleIAB.purchaseSucceededEvent -= OnPurchaseSucceeded;
		GoogleIAB.purchaseFailedEvent -= OnPurchaseFailed;
	}

	public void BuyCoins(CoinPack pack)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Store - Purchase Started", "Product = " + pack.Sku, "Coins = " + SaveData.Credits);
		GoogleIAB.purchaseProduct(pack.Sku);
	}

	private void OnPurchaseSucceeded(string sku)
	{
		foreach (CoinPack pack in CoinPacks)
		{
			if (pack.Sku == sku)
			{
				SaveData.Credits += pack.Coins;
				PlayerPrefs.SetInt(HAS_PURCHASED_KEY, 1);
				SaveData.Save();
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Store - Purchase Succeeded", "Product = " + sku, "Coins = " + SaveData.Credits);
				return;
			}
		}
	}

	private void OnPurchaseFailed(string error)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Store - Purchase Failed", "Error = " + error);
		GenericPopup.ShowMessage("PURCHASE FAILED", "The purchase was not completed.");
	}
}

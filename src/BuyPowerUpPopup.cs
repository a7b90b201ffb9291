using UnityEngine;

/// <summary>
/// Shows one power-up with its stock. Before a level it sells one for coins; in a level it uses
/// one from the stock (or the tutorial's free one), and with none it sells one and uses it at once.
/// </summary>
public class BuyPowerUpPopup : SingletonPopup<BuyPowerUpPopup>
{
	private const string PREFAB_PATH = "UI/BuyPowerUpPopup";

	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UISprite iconSprite;
	public UILabel quantityLabel;
	public UILabel actionLabel;
	public GameObject costObject;
	public UILabel costLabel;

	public delegate void UseDelegate();

	private PowerUps.Type type;
	private UseDelegate onUse;
	private bool useFromStock;

	public static void ShowPowerUpPurchase(PowerUps.Type type)
	{
		Show(type, null, false);
	}

	public static void ShowPowerUpUse(PowerUps.Type type, UseDelegate onUse, bool itemAvailable)
	{
		Show(type, onUse, itemAvailable || SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)) > 0);
	}

	private static void Show(PowerUps.Type type, UseDelegate onUse, bool useFromStock)
	{
		BuyPowerUpPopup popup = Display(PREFAB_PATH, false);
		popup.type = type;
		popup.onUse = onUse;
		popup.useFromStock = useFromStock;

		popup.titleLabel.text = PowerUps.TitleForPowerup(type);
		popup.descriptionLabel.text = PowerUps.DescriptionForPowerup(type);
		popup.iconSprite.spriteName = PowerUps.SpriteForPowerup(type);
		popup.quantityLabel.text = "You have " + SaveData.GetPowerUpInventory(PowerUps.TypeToID(type));
		popup.actionLabel.text = useFromStock ? "USE" : "BUY";
		NGUITools.SetActive(popup.costObject, !useFromStock);
		popup.costLabel.text = CurrencyManager.POWERUP_COST.ToString();
	}

	private void ActionClicked()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Power-up Popup - " + (useFromStock ? "Use" : "Buy") + " Clicked",
			"Power-up = " + PowerUps.TitleForPowerup(type), "Coins = " + SaveData.Credits);

		// Dismissed first, so a purchase can open the backpack or coin store popup.
		Dismiss();
		UseDelegate callback = onUse;
		if (useFromStock)
		{
			if (callback != null) callback();
		}
		else
		{
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyPowerUp(type, delegate() {
				if (callback != null) callback();
			});
		}
	}

	private void CloseClicked()
	{
		Dismiss();
	}
}

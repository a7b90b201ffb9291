/*
 * Show logs the store opening, displays the popup and fills the pack labels from the first three
 * StoreManager.CoinPacks entries. Each pack button passes its matching entry to
 * StoreManager.BuyCoins.
 */
using UnityEngine;

/// <summary>
/// The coin store: the balance and one button per StoreManager coin pack; a button starts that
/// pack's purchase.
/// </summary>
public class BuyCoinsPopup : SingletonPopup<BuyCoinsPopup>
{
	public UILabel balanceLabel;
	public UILabel packLabel1;
	public UILabel packLabel2;
	public UILabel packLabel3;

	public static void Show()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Coin Store Popup - Displayed", "Coins = " + SaveData.Credits);
		BuyCoinsPopup popup = Display("UI/BuyCoinsPopup", false);
		popup.packLabel1.text = StoreManager.CoinPacks[0].Coins + " COINS";
		popup.packLabel2.text = StoreManager.CoinPacks[1].Coins + " COINS";
		popup.packLabel3.text = StoreManager.CoinPacks[2].Coins + " COINS";
		// Calling Update here shows the balance at once. From then on Update refreshes it every
		// frame, so a finished purchase shows with no further call.
		popup.Update();
	}

	void Update()
	{
		balanceLabel.text = SaveData.Credits.ToString();
	}

	private void Pack1Clicked()
	{
		SingletonMonoBehaviour<StoreManager>.Instance.BuyCoins(StoreManager.CoinPacks[0]);
	}

	private void Pack2Clicked()
	{
		SingletonMonoBehaviour<StoreManager>.Instance.BuyCoins(StoreManager.CoinPacks[1]);
	}

	private void Pack3Clicked()
	{
		SingletonMonoBehaviour<StoreManager>.Instance.BuyCoins(StoreManager.CoinPacks[2]);
	}

	private void CloseClicked()
	{
		Dismiss();
	}
}

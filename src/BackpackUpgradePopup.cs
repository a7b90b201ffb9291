/*
 * Opens the backpack upgrade popup and logs its display along with the coin balance and three
 * power-up inventories. It fills labels with each power-up's current limit and its limit after an
 * upgrade. Display stores two callbacks on the returned popup. Each click handler dismisses the
 * popup first and then invokes its callback if one is set.
 */
using UnityEngine;

public class BackpackUpgradePopup : SingletonPopup<BackpackUpgradePopup> {
    public UILabel currentCapacityLabel1;
    public UILabel currentCapacityLabel2;
    public UILabel currentCapacityLabel3;
    public UILabel upgradeCapacityLabel1;
    public UILabel upgradeCapacityLabel2;
    public UILabel upgradeCapacityLabel3;
    public UILabel upgradeCostLabel;
    public UILabel noThanksLabel;
    public UILabel dropLabel;
    public UISprite dropSprite;

    public delegate void UpgradeDelegate();
    public delegate void DropDelegate();

    public UpgradeDelegate onUpgrade;
    public DropDelegate onDrop;

    public static void Display(UpgradeDelegate onUpgrade,DropDelegate onDrop=null,bool notifyDrop=false,string dropSprite="") {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Backpack Upgrade Popup - Displayed",
            "Coins = "+SingletonMonoBehaviour<CurrencyManager>.Instance.Balance,
            "Sniper Shots = "+SaveData.GetPowerUpInventory("pu_game_hammer"),
            "Grenades = "+SaveData.GetPowerUpInventory("pu_game_grenade"),
            "Bodyguards = "+SaveData.GetPowerUpInventory("pu_game_reinforce"));

        BackpackUpgradePopup popup=Display("UI/BackpackUpgrade",false);
        popup.currentCapacityLabel1.text=SaveData.GetPowerUpLimit("pu_game_hammer").ToString();
        popup.currentCapacityLabel2.text=SaveData.GetPowerUpLimit("pu_game_grenade").ToString();
        popup.currentCapacityLabel3.text=SaveData.GetPowerUpLimit("pu_game_reinforce").ToString();
        // The upgraded capacity is the current limit plus that power-up's default capacity. For
        // example, a limit of 5 with a default of 3 shows 8.
        popup.upgradeCapacityLabel1.text=(SaveData.GetPowerUpLimit("pu_game_hammer")+PowerUps.DefaultCapacityForPowerupID("pu_game_hammer")).ToString();
        popup.upgradeCapacityLabel2.text=(SaveData.GetPowerUpLimit("pu_game_grenade")+PowerUps.DefaultCapacityForPowerupID("pu_game_grenade")).ToString();
        popup.upgradeCapacityLabel3.text=(SaveData.GetPowerUpLimit("pu_game_reinforce")+PowerUps.DefaultCapacityForPowerupID("pu_game_reinforce")).ToString();
        // Only displays the cost; no currency is charged here.
        popup.upgradeCostLabel.text=CurrencyManager.CAPACITY_UPGRADE_COST.ToString();
        // When notifyDrop is false, only the no-thanks label shows. When it is true, the drop
        // label and sprite show instead, using the given sprite name.
        NGUITools.SetActive(popup.noThanksLabel.gameObject,!notifyDrop);
        NGUITools.SetActive(popup.dropLabel.gameObject,notifyDrop);
        NGUITools.SetActive(popup.dropSprite.gameObject,notifyDrop);
        popup.dropSprite.spriteName=dropSprite;
        // Replaces any callbacks left on this popup object by an earlier Display. onDrop stays
        // null unless one is passed.
        popup.onUpgrade=onUpgrade;
        popup.onDrop=onDrop;
    }

    private void UpgradeClicked() {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Backpack Upgrade Popup - Upgrade Clicked");

        // The popup is dismissed before the callback runs. A null onUpgrade is skipped.
        SingletonPopup<BackpackUpgradePopup>.Dismiss();
        if(onUpgrade!=null) onUpgrade();
    }

    private void DropClicked() {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Backpack Upgrade Popup - Drop Item Clicked");

        // As with upgrade, the popup is dismissed first, and onDrop runs only when it was
        // supplied.
        SingletonPopup<BackpackUpgradePopup>.Dismiss();
        if(onDrop!=null) onDrop();
    }
}

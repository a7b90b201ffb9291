using UnityEngine;

/// <summary>
/// Spends the player's coins (SaveData.Credits). A purchase the coins cover is paid and its
/// delegate runs; one they don't cover is refused and the coin store opens instead. Free rewards
/// come from video ads.
/// </summary>
public class CurrencyManager : SingletonMonoBehaviour<CurrencyManager>
{
	public const int EXTRA_LIVES_COST = 10;
	public const int EXTRA_MOVES_COST = 10;
	public const int EXTRA_TIME_COST = 10;
	public const int CLEAR_FIRE_COST = 10;
	public const int CAPACITY_UPGRADE_COST = 30;
	public const int POWERUP_COST = 10;

	public delegate void PurchaseDelegate();
	public delegate void RewardDelegate();
	public delegate void UpgradeDelegate(bool upgraded);

	/// <summary>
	/// Set by a reward delegate once it has given its reward; cleared when a new ad starts.
	/// </summary>
	public bool rewardConsumed;

	private RewardDelegate pendingReward;

	public int Balance
	{
		get { return SaveData.Credits; }
	}

	public bool IsVungleAdAvailable
	{
		get { return Vungle.isAdvertAvailable(); }
	}

	protected override void Init()
	{
		Vungle.onAdFinishedEvent += OnAdFinished;
	}

	/// <summary>
	/// Takes cost coins if the balance covers it; otherwise opens the coin store and refuses.
	/// </summary>
	private bool Spend(int cost)
	{
		if (SaveData.Credits < cost)
		{
			BuyCoinsPopup.Show();
			return false;
		}
		SaveData.Credits -= cost;
		SaveData.Save();
		return true;
	}

	private void Buy(int cost, PurchaseDelegate onPurchase)
	{
		if (Spend(cost) && onPurchase != null)
		{
			onPurchase();
		}
	}

	public void BuyExtraLives()
	{
		if (Spend(EXTRA_LIVES_COST))
		{
			SaveData.Lives = SaveData.LIFE_MAXIMUM;
		}
	}

	public void BuyExtraMoves(PurchaseDelegate onPurchase)
	{
		Buy(EXTRA_MOVES_COST, onPurchase);
	}

	public void BuyExtraTime(PurchaseDelegate onPurchase)
	{
		Buy(EXTRA_TIME_COST, onPurchase);
	}

	public void BuyClearFire(PurchaseDelegate onPurchase)
	{
		Buy(CLEAR_FIRE_COST, onPurchase);
	}

	/// <summary>
	/// Buys one power-up into the inventory. If it does not fit and the player declines the
	/// capacity upgrade, the coins are given back and onPurchase does not run.
	/// </summary>
	public void BuyPowerUp(PowerUps.Type type, PurchaseDelegate onPurchase)
	{
		if (!Spend(POWERUP_COST))
			return;

		SaveData.AddPowerUpInventory(type, 1, delegate(bool added) {
			if (added)
			{
				if (onPurchase != null) onPurchase();
			}
			else
			{
				SaveData.Credits += POWERUP_COST;
				SaveData.Save();
			}
		});
	}

	/// <summary>
	/// Raises every power-up limit for CAPACITY_UPGRADE_COST coins. Unless skipPopup is set the
	/// backpack popup asks first; notifyDrop and dropSprite make it offer to drop that item
	/// instead. onUpgrade gets false when the player drops, declines or can't pay.
	/// </summary>
	public void BuyCapacityUpgrade(UpgradeDelegate onUpgrade, bool skipPopup, bool notifyDrop, string dropSprite)
	{
		if (skipPopup)
		{
			UpgradeCapacity(onUpgrade);
			return;
		}

		BackpackUpgradePopup.Display(delegate() {
			UpgradeCapacity(onUpgrade);
		}, delegate() {
			if (onUpgrade != null) onUpgrade(false);
		}, notifyDrop, dropSprite);
	}

	private void UpgradeCapacity(UpgradeDelegate onUpgrade)
	{
		bool upgraded = Spend(CAPACITY_UPGRADE_COST);
		if (upgraded)
		{
			SaveData.UpgradePowerUpLimits();
		}
		if (onUpgrade != null) onUpgrade(upgraded);
	}

	public void GetFreeMoves(RewardDelegate onReward)
	{
		ShowRewardAd(onReward);
	}

	public void GetFreeTime(RewardDelegate onReward)
	{
		ShowRewardAd(onReward);
	}

	public void FreeClearFire(RewardDelegate onReward)
	{
		ShowRewardAd(onReward);
	}

	/// <summary>
	/// Plays a video ad; onReward runs once it has been watched to the end.
	/// </summary>
	private void ShowRewardAd(RewardDelegate onReward)
	{
		rewardConsumed = false;
		pendingReward = onReward;
		Vungle.playAd();
	}

	private void OnAdFinished(AdFinishedEventArgs args)
	{
		RewardDelegate onReward = pendingReward;
		pendingReward = null;
		if (args.IsCompletedView && onReward != null)
		{
			onReward();
		}
	}
}

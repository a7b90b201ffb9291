/*
 * Runs the popup shown when a level is out of moves, out of time or has too much fire, and
 * limitType chooses which case every method handles. OnEnable writes the labels for that case.
 * PlayOn buys more through the currency manager, FreeMoves grants a smaller amount after an ad,
 * and EndGame finishes the level. Each action logs an event with the level and coin balance. The
 * panel closes through TogglePanel only when a purchase or reward callback resumes play, or when
 * the player ends the game.
 */
using UnityEngine;

public class PreResultsPanel:MonoBehaviour {
	/// <summary>
	/// Each if/else-if chain below tests these three values in turn.
	/// </summary>
	public enum LimitType { Moves, Time, Fire };
	public LimitType limitType;
	public UILabel titleLabel;
	public UIButton freeMovesButton;
	public UILabel freeMovesLabel;
	public UILabel buyMovesLabel;
	public UILabel buyCostLabel;

	/// <summary>
	/// The labels are rebuilt each time the panel is enabled, so limitType must be set before it is
	/// shown. The amounts written here (3 and 10 moves, 15 and 45 seconds) are literals that must
	/// match the values passed to PlayOn below.
	/// </summary>
	void OnEnable() {
		if(limitType == LimitType.Moves) {
			titleLabel.text = "YOU ARE OUT OF MOVES!";
			freeMovesLabel.text = "GET " + 3.ToString() + " FREE MOVES";
			buyMovesLabel.text = "BUY " + 10.ToString() + " MORE MOVES";
			// Each case shows its cost from the matching currency manager constant.
			buyCostLabel.text = CurrencyManager.EXTRA_MOVES_COST.ToString();
		}else if(limitType == LimitType.Time) {
			titleLabel.text = "YOU ARE OUT OF TIME!";
			freeMovesLabel.text = "GET " + 15.ToString() + " FREE SECONDS";
			buyMovesLabel.text = "BUY " + 45.ToString() + " MORE SECONDS";
			buyCostLabel.text = CurrencyManager.EXTRA_TIME_COST.ToString();
		}else if(limitType == LimitType.Fire) {
			titleLabel.text = "TOO MUCH FIRE!";
			// 0.5 times 100 formatted with no decimals gives "CLEAR 50% OF FIRE FOR FREE", which
			// matches the 0.5 passed to ClearFireAndPlayOn in FreeMoves.
			freeMovesLabel.text = "CLEAR " + (0.5f * 100).ToString("0") + "% OF FIRE FOR FREE";
			buyMovesLabel.text = "CLEAR ALL FIRE";
			buyCostLabel.text = CurrencyManager.CLEAR_FIRE_COST.ToString();
		}
	}

	/// <summary>
	/// Flips the active state. Turning the panel on runs OnEnable again and refreshes the labels.
	/// </summary>
	public void TogglePanel() {
		Debug.Log("[PreResultsPanel] TogglePanel - " + !NGUITools.GetActive(this.gameObject));
		NGUITools.SetActive(this.gameObject, !NGUITools.GetActive(this.gameObject));
	}

	/// <summary>
	/// Purchase path: the larger amounts (10 moves, 45 seconds, or all fire cleared with 1.0) are
	/// granted only inside the currency manager's callback, which also closes the panel. The panel
	/// stays open until that callback runs.
	/// </summary>
	void PlayOn() {
		if(limitType == LimitType.Moves) {
			// The event records the level and coin balance as they are before the purchase is
			// attempted.
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Buy Moves Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyExtraMoves(delegate() {
																				ObjectiveController.Main.PlayOn(10);
																				TogglePanel();
																			});
		}else if(limitType == LimitType.Time) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Buy Time Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
			// The 45 seconds granted here match the BUY label written in OnEnable.
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyExtraTime(delegate() {
																				ObjectiveController.Main.PlayOn(45);
																				TogglePanel();
																			});
		}else if(limitType == LimitType.Fire) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Buy Clear Fire Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyClearFire(delegate() {
																				// A value of 1.0 clears all fire, which is the
																				// "CLEAR ALL FIRE" option shown in OnEnable.
																				ObjectiveController.Main.ClearFireAndPlayOn(1.0f);
																				TogglePanel();
																			});
		}
	}

	/// <summary>
	/// Ad path: the reward is requested only when an ad is reported available. Its callback grants
	/// 3 moves, 15 seconds or half the fire, then closes the panel.
	/// </summary>
	void FreeMoves() {
		// Availability is checked before anything is logged, so a click with no ad records a
		// "Watch Ads Failed" event instead of "Watch Ads Clicked".
		if(SingletonMonoBehaviour<CurrencyManager>.Instance.IsVungleAdAvailable) {
			if(limitType == LimitType.Moves) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Watch Ads Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				SingletonMonoBehaviour<CurrencyManager>.Instance.GetFreeMoves(delegate() {
                                                                                   Debug.Log("PreResults Panel Delegate");
                                                                                   // The rewardConsumed flag lets the reward apply only
                                                                                   // once even if the callback fires more than once;
                                                                                   // a new ad clears it.
                                                                                   if (SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed) return;
                                                                                   SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed = true;
                                                                                   // Three free moves, matching the label set in
                                                                                   // OnEnable.
                                                                                   ObjectiveController.Main.PlayOn(3);
                                                                                   TogglePanel();
				});
			}else if(limitType == LimitType.Time) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Watch Ads Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				SingletonMonoBehaviour<CurrencyManager>.Instance.GetFreeTime(delegate() {
                                                                                  // The same one-time rewardConsumed guard as the
                                                                                  // moves branch, so a repeated callback adds no extra
                                                                                  // seconds.
                                                                                  if (SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed) return;
                                                                                  SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed = true;
                                                                                  ObjectiveController.Main.PlayOn(15);
																					TogglePanel();
				});
			}else if(limitType == LimitType.Fire) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Watch Ads Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				SingletonMonoBehaviour<CurrencyManager>.Instance.FreeClearFire(delegate() {
                                                                                   // Half the fire is cleared here, against all of it
                                                                                   // on the purchase path.
                                                                                   if (SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed) return;
                                                                                   SingletonMonoBehaviour<CurrencyManager>.Instance.rewardConsumed = true;
                                                                                   ObjectiveController.Main.ClearFireAndPlayOn(0.5f);
                                                                                   TogglePanel();
				});
			}
		}else{
			if(limitType == LimitType.Moves) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Watch Ads Failed", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				GenericPopup.ShowMessage("SORRY", "No free moves are currently available. Please come back later.");
			}else if(limitType == LimitType.Time) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Watch Ads Failed", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				GenericPopup.ShowMessage("SORRY", "Free time is currently unavailable. Please come back later.");
			}else if(limitType == LimitType.Fire) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Watch Ads Failed", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
				GenericPopup.ShowMessage("SORRY", "Free fire clearing is currently unavailable. Please come back later.");
			}
		}
	}
	
	/// <summary>
	/// Logs the "Done" event for the current case, then ends the game through the objective
	/// controller and closes the panel.
	/// </summary>
	void EndGame() {
        Debug.Log("PreResults Panel EndGame");
        if(limitType == LimitType.Moves) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Done Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
		}else if(limitType == LimitType.Time) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Done Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
		}else if(limitType == LimitType.Fire) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Done Clicked", new string[]{"Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																														 "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance.ToString(),
																														 });
		}
		// EndGame runs before TogglePanel, so the level is ended while this panel is still active.
		ObjectiveController.Main.EndGame();
		TogglePanel();
	}
	
}

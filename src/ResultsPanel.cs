/*
 * Drives the end-of-level results screen. SetMessage picks the win or lose view and shows a bottom
 * banner. SetStars starts a coroutine that reveals stars against three score goals and may show a
 * share button. Every button handler first skips the animation if it is still running, logs an
 * event with the level, then retries, returns to the map, rates or shares. ShowLeaderboard sends
 * log data and opens the leaderboard from its callback.
 */
using UnityEngine;
using System.Collections;

public class ResultsPanel:MonoBehaviour {
	public GameObject successObject;
	public GameObject failObject;
	public UILabel levelLabel;
	public UILabel scoreLabel;
	public UILabel needLabel;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public Objective objectiveCell;
	public GameObject noLivesPopup;
	public GameObject rateButton;
	public GameObject shareButton;
	public UILabel lootLabel;
	public LootPanel lootPanel;

	/// <summary>
	/// Set by SkipAnimation. The star coroutine checks it after each frame to cut its waits short.
	/// </summary>
	bool skipAnimation;
	/// <summary>
	/// True while the success animation can still be skipped; the buttons call SkipAnimation first
	/// only when it is set.
	/// </summary>
	bool requiresSkip;
	bool mSuccess;

	int shareScore;
	/// <summary>
	/// When set, the coroutine waits an extra 3.5 seconds before clearing requiresSkip.
	/// </summary>
	public bool waitForLoot;

	void Awake(){
		// Both buttons start hidden; SetMessage and SetStars show them when their conditions hold.
		NGUITools.SetActive(rateButton, false);
		NGUITools.SetActive(shareButton, false);
	}

	void OnDestroy() {
		// Removes the OnSendLogData callback that ShowLeaderboard registered, so it is not invoked
		// after this panel is destroyed.
		SingletonMonoBehaviour<LoggingManager>.Instance.CancelCallback(OnSendLogData);
	}

	public void ShowLeaderboard() {
		SingletonMonoBehaviour<LoggingManager>.Instance.SendLogData(OnSendLogData);
	}

	void OnSendLogData (bool success) {
		// The success flag is ignored. The leaderboard opens only when Facebook is ready and idle
		// or syncing, and the top banner appears only if the leaderboard actually became visible.
		if (SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing) {
			LeaderboardPanel.Main.Show(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
			if (LeaderboardPanel.Main.IsVisible) {
				SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(GoogleMobileAds.Api.AdPosition.Top);
			}
		}
	}

	public void SetMessage(bool success) {
		mSuccess = success;
		if(success) {
			NGUITools.SetActive(successObject, true);
			NGUITools.SetActive(rateButton, true);
			// Only a win makes the star animation skippable.
			requiresSkip = true;
		}else{
			NGUITools.SetActive(failObject, true);
		}
	    levelLabel.text = "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString();
		SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(GoogleMobileAds.Api.AdPosition.Bottom);
	}
	
	public void SetStars(int score, int[] starGoals) {
		// With fewer than three goals the method stops here: no animation, no stored share score
		// and no share button.
		if(starGoals.Length < 3)
			return;
		shareScore = score;
		StartCoroutine(AnimateStars(score, starGoals));
		if(score >= starGoals[2]) {
            // The share button needs the third goal, plus either no saved score for this package
            // and level or a score above the saved one.
            if (!SaveData.packageSaveData.ContainsKey(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name) || !SaveData.packageSaveData[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name].LevelScores.ContainsKey(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level) || score > SaveData.packageSaveData[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name].LevelScores[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level]) {
				if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle) {
					NGUITools.SetActive(shareButton, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Star 1 appears at once. Stars 2 and 3 each wait about half a second, checking skipAnimation
	/// after every frame. A skip during the star 2 wait breaks out and still shows star 2. A skip
	/// during the star 3 wait shows star 3 and ends the coroutine, which also skips the loot wait.
	/// </summary>
	IEnumerator AnimateStars(int score, int[] starGoals) {
		if(score >= starGoals[0]) {
			EnableStar(star1);
		}
		if(score >= starGoals[1]) {
			float time = 0.5f;
			while(time >= 0) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				
				if(skipAnimation) {
					break;
				}
			}
			EnableStar(star2);
		}
		if(score >= starGoals[2]) {
			float time = 0.5f;
			while(time >= 0) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				
				if(skipAnimation) {
					EnableStar(star3);
					yield break;
				}
			}
			EnableStar(star3);
		}
		
		if (waitForLoot) {
			yield return new WaitForSeconds(3.5f);
		}
		
		// Reached only when the star 3 wait was not skipped.
		requiresSkip = false;
	}
	
	void EnableStar(GameObject star) {
		NGUITools.SetActive(star, true);
		star.GetComponent<Animator>().Play("star_grow");
		AudioController.Main.PlaySound("star_earned");
	}
	
	public void ShowProgress(PuzzleCard card) {
		foreach(PuzzleObjective objective in card.objectives) {
			// Each unfinished objective reloads the same single cell, so the last unfinished
			// objective in the list is the one that stays shown.
			if(objective.progress < objective.goal) {
				objectiveCell.Reset();
				objectiveCell.LoadModel(objective);
				objectiveCell.Score = objective.progress;
			}
		}
	}

	public void SetLootMessage(string loot) {
		lootLabel.text = "You found a " + loot;
	}
	
	void Retry() {
		if(requiresSkip) {
			SkipAnimation();
		}
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Retry Clicked", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																											 "Result = " + (mSuccess ? "Success" : "Fail")
																											 });
		
		// Lives are updated before being read, so the check uses the refreshed count.
		SaveData.UpdateLives();
		if(SaveData.Lives > 0) {
			SingletonMonoBehaviour<AdMobManager>.Instance.HideBanner();
			SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("LevelScene");
		}else{
			NGUITools.SetActive(noLivesPopup, true);
		}
	}
	
	public void ReturnToMap() {
		if(requiresSkip) {
			SkipAnimation();
		}

		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Return to Map Clicked", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																											 "Result = Fail"
																											 });
		
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	public void ReturnToMapSuccess() {
		if(requiresSkip) {
			SkipAnimation();
		}
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Return to Map Clicked", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString(),
																											 "Result = Success"
																											 });
		
		// Only the success path asks for a review before leaving.
		SaveData.CheckAndAskForReview();
		
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	void Rate() {
		if(requiresSkip) {
			SkipAnimation();
		}
        
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Rate Clicked", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString()});
        
		SaveData.AskForReview();
		NGUITools.SetActive(rateButton, false);
	}
	
	void Share() {
		if(requiresSkip) {
			SkipAnimation();
		}
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Share Clicked", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString()});
        
        SingletonMonoBehaviour<FacebookManager>.Instance.Share("I just scored " + shareScore + " on level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() + "!");
	}
	
	/// <summary>
	/// Clears requiresSkip so later button presses do not skip again, and tells the loot panel to
	/// skip as well.
	/// </summary>
	void SkipAnimation() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Skipped Animation", new string[]{"Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString()});
		requiresSkip = false;
		skipAnimation = true;
		lootPanel.SkipAnimation();
	}
}

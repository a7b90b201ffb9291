/*
 * Handles the title-screen settings menu and keeps its notification label in sync each frame. Its
 * handlers toggle the settings, tutorial and reset-progress panels, sign in to Play Games or show
 * achievements, flip the notification setting, and unlock levels or restock powerups.
 * ResetGameData, UnlockLevels and Restock then call ToggleSettings, which closes the menu if it is
 * open and opens it otherwise.
 */
using UnityEngine;

public class TitleSettingsMenu : MonoBehaviour {
	
	public GameObject settingsMenu;
	public GameObject tutorialPanel;
	public GameObject resetProgress;
	public UILabel notificationLabel;
	
	void Update(){
		// The double negation uses Unity's object truth test, so a destroyed label is skipped as
		// well.
		if(!!notificationLabel){
			notificationLabel.text = NotificationManager.Instance.NotificationsEnabled ? "NOTIFICATIONS: ON" : "NOTIFICATIONS: OFF";
		}
	}
	
	public void ToggleSettings() {
		// Opening only activates the menu; closing logs the event and goes through
		// OverlayPopup.Dismiss.
		if (!NGUITools.GetActive (settingsMenu)) {
			NGUITools.SetActive (settingsMenu, true);
		} else {
			FlurryManager.Instance.LogEvent ("Title Screen - Settings - Settings Closed");
			OverlayPopup.Dismiss (settingsMenu);
		}
	}
	
	public void ToggleTutorial() {
		FlurryManager.Instance.LogEvent ("Title Screen - Settings - Help Clicked");
		NGUITools.SetActive (tutorialPanel, !NGUITools.GetActive (tutorialPanel));
		// Checked again after the toggle, so page 0 is set only when the panel has just been
		// opened.
		if (NGUITools.GetActive (tutorialPanel)) {
			tutorialPanel.GetComponent<TutorialPanel>().GotoPage(0);	
		}
	}
	
	public void GameCenterClicked() {
		FlurryManager.Instance.LogEvent ("Title Screen - Settings - GameCenter Clicked");
		if (!PlayGameServices.isSignedIn ()) {
			PlayGameServices.authenticate ();	
		} else {
			PlayGameServices.showAchievements ();	
		}
		
	}
	
	public void EnableNotifications () {
		FlurryManager.Instance.LogEvent("Title Screen - Settings - Notifications Toggled",
			new string[] { "Toggle = " + ( !NotificationManager.Instance.NotificationsEnabled ? "Enabled" : "Disabled" ) } );
		NotificationManager.Instance.NotificationsEnabled = !NotificationManager.Instance.NotificationsEnabled;
	}
	
	void ResetGameData(){
		FlurryManager.Instance.LogEvent("Title Screen - Settings - Reset Progress Clicked");
		NGUITools.SetActive(resetProgress, !NGUITools.GetActive(resetProgress));
		ToggleSettings();
	}

	public void UnlockLevels() {
		SaveData.UnlockLevels( PuzzlePackageManager.GetPackageByName( "Master" ), 999 );
		this.ToggleSettings();
	}
	
	public void Restock() {
		SaveData.RestockPowerups();
		this.ToggleSettings();
	}
}

/*
 * Drives the lives popup every frame from saved life state. It refreshes regeneration, shows the
 * countdown only while lives are below the maximum, offers buying lives only at zero and offers
 * asking friends only while Facebook is ready and idle. The button handlers log the click, then
 * send a Facebook request, buy lives, toggle notifications or close the popup.
 */
using UnityEngine;

public class GetMoreLives : MonoBehaviour {
	
	public GameObject[] timerObjects;
	public UILabel titleLabel;
	public UILabel timerLabel;
	public GameObject askFriendsButton;
	public GameObject getMoreLivesButton;
	public GameObject coinBalance;
	public UILabel coinLabel;
	public UISprite notificationToggleSprite;
	void Update(){
		SaveData.UpdateLives();
		foreach(GameObject timerObject in timerObjects){
			NGUITools.SetActive(timerObject, SaveData.Lives < SaveData.LIFE_MAXIMUM);
		}
		
		// Splits RegenCounter into minutes and seconds; for example, 125 gives 02:05.
		timerLabel.text = string.Format("{0:D2}:{1:D2}", SaveData.RegenCounter / 60, SaveData.RegenCounter % 60);
		
		NGUITools.SetActive(askFriendsButton, FacebookManager.Instance.State == FacebookManager.FacebookState.ReadyAndIdle);
		
		// The purchase button and the coin balance appear only when no lives are left.
		NGUITools.SetActive(getMoreLivesButton, SaveData.Lives <= 0);
		NGUITools.SetActive(coinBalance, SaveData.Lives <= 0);
		
		
		if(SaveData.Lives <= 0){
			titleLabel.text = "No More Lives";
		} else if(SaveData.Lives >= SaveData.LIFE_MAXIMUM) {
			titleLabel.text = "Lives Full";
		} else if(SaveData.Lives == 1) {
			titleLabel.text = "1 Life Left";
		} else {
			titleLabel.text = SaveData.Lives.ToString() + " Lives Left";
		}
		
		coinLabel.text = CurrencyManager.EXTRA_LIVES_COST.ToString();
		
		notificationToggleSprite.spriteName = NotificationManager.Instance.NotificationsEnabled ? "icon_bell" : "icon_bell_off";
	}
	
	void AskFriendsClicked(GameObject go){
		FlurryManager.Instance.LogEvent("Lives Popup - Ask Friends Clicked", new string[] { "Lives = " + SaveData.Lives.ToString()});
		// Passes null recipients; the data REQUESTING_LIFE matches the constant
		// FacebookRequestsPopup checks, so a receiver gets a Send row.
		FacebookManager.Instance.SendAppRequest(FacebookManager.Instance.CurrentUser.Name + " is asking you for a life.", null, "REQUESTING_LIFE", "Your friend needs help!");
	}
	
	void GetMoreLivesClicked(GameObject go){
		FlurryManager.Instance.LogEvent("Lives Popup - Buy More Lives Clicked");
		CurrencyManager.Instance.BuyExtraLives();
		OverlayPopup.Dismiss(this.gameObject);
	}
	
	void NotificationClicked(GameObject go){
		// The logged value is the state after the toggle on the next line.
		FlurryManager.Instance.LogEvent("Lives Popup - Notifications Toggled", new string[] { "Toggle = " + (!NotificationManager.Instance.NotificationsEnabled ? "Enabled" : "Disabled") });
		NotificationManager.Instance.NotificationsEnabled = !NotificationManager.Instance.NotificationsEnabled;
	}
	
	void Dismiss(GameObject go){
		OverlayPopup.Dismiss(this.gameObject);
	}
}

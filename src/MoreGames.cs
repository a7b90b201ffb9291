/*
 * Shows the zombie head only while a network connection is reported. On click it logs an analytics
 * event and opens the more-games page in a web view popup.
 */
using UnityEngine;

public class MoreGames : MonoBehaviour {
	
	const string MORE_GAMES_URL = "http://games.example/moregames/android/zpp.html";
	public GameObject zombieHead;

	void Update() {
		NGUITools.SetActive(zombieHead, SingletonMonoBehaviour<WebServiceManager>.Instance.HasValidNetworkConnection(false));
	}

	void MoreGamesClicked()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - More Games Clicked");
		WebViewPopup.Display(MORE_GAMES_URL);
	}
}

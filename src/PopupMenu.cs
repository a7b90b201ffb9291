/*
 * Toggles the settings popup's active state and activates the get-more-lives popup.
 */
using UnityEngine;

public class PopupMenu : MonoBehaviour {

	public GameObject settingsPopup;
	public GetMoreLives getMoreLivesPopup;
	
	public void ToggleSettings(){
		NGUITools.SetActive(settingsPopup, !NGUITools.GetActive(settingsPopup));
	}
	
	public void ShowGetMoreLives(){
		NGUITools.SetActive(getMoreLivesPopup.gameObject, true);
	}
}

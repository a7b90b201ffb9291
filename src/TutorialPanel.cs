/*
 * Shows one page at a time. A GotoPage call past the last page closes the panel and resets to page
 * 0; for example, with 3 pages, NextPage from page 2 tries page 3 and closes.
 */
using UnityEngine;

public class TutorialPanel:MonoBehaviour {
	public GameObject[] pages;
	
	int currentPage;
	
	public void TogglePanel() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Help Screen - Closed");
		
		currentPage = 0;
		OverlayPopup.Dismiss(this.gameObject);
	}
	
	public void ShowPage() {
		for(int i = 0; i < pages.Length; ++i) {
			NGUITools.SetActive(pages[i], i == currentPage);
		}
	}
	
	void NextPage() {
		GotoPage(++currentPage);
	}
	
	public void GotoPage(int page) {
		if(page >= pages.Length) {
			TogglePanel();
		}else{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Help Screen - Page Changed", new string[]{"Page = " + page});
			
			currentPage = page;
			ShowPage();
		}
	}
}

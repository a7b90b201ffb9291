/*
 * Sets up the title screen. Start adds cheat controls in debug builds, logs whether this is the
 * first launch, hides the play button, refreshes resources and checks packages. The play button
 * comes back once the master package is known to be current or has finished downloading. Update
 * shows the Facebook button each frame only in one state. The button handlers log an event before
 * loading the map, toggling settings or logging in.
 */
using UnityEngine;
using System.Collections;

public class TitlePanel:MonoBehaviour {
	bool fbFriendsReady;
	bool fbPictureReady;
	
	public GameObject playButton;
	public GameObject settingsPanel;
	public GameObject facebookButton;
    public UILabel downloadLabel;
	
	public GameObject cheatButtonPrefab;
	public GameObject cheatMenuPrefab;
	
	// Use this for initialization
	void Start () {
		if(Debug.isDebugBuild) {
			// The cheat button and menu are added under this panel's parent, and the button's
			// message target is pointed at the new menu.
			GameObject cheatButton = NGUITools.AddChild(transform.parent.gameObject, cheatButtonPrefab, true);
			GameObject cheatMenu = NGUITools.AddChild(transform.parent.gameObject, cheatMenuPrefab, true);
			cheatButton.GetComponent<UIButtonMessage>().target = cheatMenu;
		}
		
		// GameLaunched stays true afterward, so only the first Start logs a launch; later visits
		// log a return.
		if(!SingletonMonoBehaviour<SceneManager>.Instance.GameLaunched) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Game Launched");
			SingletonMonoBehaviour<SceneManager>.Instance.GameLaunched = true;
		}else{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Returned to Title Screen");
		}

		Debug.Log("TitlePanel Start");

        NoodleBackHandler.SetStateWithDelegate (NoodleBackHandler.State.TITLE_SCREEN, NoodleBackHandler.showExitDialog);
        
		// THIS IS USED FOR DOWNLOADING PACKAGES
		NGUITools.SetActive(playButton, false);
		// Play stays hidden until the update check's callback decides whether a download is
		// needed.
		NGUITools.SetActive(downloadLabel.gameObject, false);
        
		SingletonMonoBehaviour<ResourceManager>.Instance.Refresh();
		
		SingletonMonoBehaviour<PuzzlePackageManager>.Instance.CheckAllPackages();
		
		SingletonMonoBehaviour<PuzzlePackageManager>.Instance.CheckPackageUpdate("Master", delegate(bool updateRequired) {
            
			if(updateRequired) {
				StartCoroutine(DownloadPackage());
			}else{
				NGUITools.SetActive(playButton, true);
			}
		});
	}
	
	void Update() {
		if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotReady || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Authorizing || !SingletonMonoBehaviour<WebServiceManager>.Instance.HasValidNetworkConnection(false)) {
			NGUITools.SetActive(facebookButton, false);
		}else{
			// Outside the excluded states and with a valid connection, the button shows only for
			// NotAuthorized.
			NGUITools.SetActive(facebookButton, SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotAuthorized);
		}
	}
	
	IEnumerator DownloadPackage() {
        
        PackageDownload download = SingletonMonoBehaviour<PuzzlePackageManager>.Instance.DownloadPackage("Master");
		NGUITools.SetActive(downloadLabel.gameObject, true);
		while(!download.IsDone) {
			// Progress is a fraction, so 0.374 becomes 37.4 and is printed as "UPDATING... 37%".
			downloadLabel.text = "UPDATING... " + (download.Progress * 100).ToString("0") + "%";
			yield return new WaitForEndOfFrame();
		}
		downloadLabel.text = "FINISHED!";
		yield return new WaitForSeconds(1.0f);
		NGUITools.SetActive(downloadLabel.gameObject, false);
		NGUITools.SetActive(playButton, true);
        
        // The current package is set here only after a download; the no-update path leaves it
        // unchanged.
        SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage = PuzzlePackageManager.GetPackageByName("Master");
	}
	
	void TransitionToMap() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Play Clicked");
		
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	void ToggleSettings() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings Clicked");
		NGUITools.SetActive(settingsPanel, !NGUITools.GetActive(settingsPanel));
	}
	
	void FacebookConnect() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Facebook Clicked");

	    // Local progress for the master package is sent only from inside the login callback.
	    SingletonMonoBehaviour<FacebookManager>.Instance.Login(delegate() {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Logged Into Facebook");
			
		    SaveData.SendLocalProgress(PuzzlePackageManager.GetPackageByName("Master"));
	    });
	}
}

/*
 * Shows or hides its own object by command code. The show code works only the first time, since
 * mShown is never reset, while the hide code works every time.
 */
using UnityEngine;

public class TutorialPiece : MonoBehaviour {
	public string showCode;
	public string hideCode;
	public bool showImmediately;
	
	bool mShown;
	
	void Awake() {
		if(!showImmediately) {
			Hide();
		}
	}
	
	public void Command(string code) {
		if(code == showCode) {
			if(!mShown) {
				Show ();
				mShown = true;
			}
		}else if(code == hideCode) {
			Hide ();
		}
	}
	
	void Show() {
		NGUITools.SetActive(gameObject, true);
	}
	
	void Hide() {
		NGUITools.SetActive(gameObject, false);
	}
}

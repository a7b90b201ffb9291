/*
 * QuitConfirm dismisses this popup, then fails the current level, passing true.
 */
using UnityEngine;

public class OptionsPanel:MonoBehaviour {

	void QuitConfirm() {
		OverlayPopup.Dismiss(this.gameObject);
		ObjectiveController.Main.FailLevel(true);
	}

}

/*
 * Confirmation panel for wiping saved progress. Reset logs the event, clears the save file and
 * then hides the panel through TogglePanel.
 */
using System;
using UnityEngine;

public class ResetProgress : MonoBehaviour {
	
	public void TogglePanel() {
		NGUITools.SetActive (this.gameObject, !NGUITools.GetActive (this.gameObject));
	}
	
	void Reset () {
		FlurryManager.Instance.LogEvent ("Title Screen - Settings - Progress Reset");
		SaveData.ClearSaveFile ();
		this.TogglePanel ();
	}
}

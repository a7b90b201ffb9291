/*
 * Runs the map screen's drop-down menu. It toggles the menu together with an overlay, flips the
 * sound and music mute flags in save data with matching checkmarks, opens help at its first
 * tutorial page and exits to the title scene. Each action logs an event.
 */
using UnityEngine;

public class MapMenu : MonoBehaviour
{
	public GameObject					dropMenu;
	public GameObject					helpPanel;
	public GameObject					overlay;
	
	public GameObject					soundCheckmark;
	public GameObject					musicCheckmark;
	
	public void ToggleDropMenu()
	{
		// Toggling is refused while an objective controller exists and has MadnessStarted or
		// ActionLock set.
		if (ObjectiveController.Main != null)
		{
			if (ObjectiveController.Main.MadnessStarted || ObjectiveController.Main.ActionLock)
				return;
		}

		FlurryManager.Instance.LogEvent("Drop-down Menu - Toggled",
										new string[] { "Toggle = " + (!NGUITools.GetActive(dropMenu) ? "Show" : "Hide") });
		
		// The overlay is set first from the menu's old state, so both end the same: a hidden menu
		// turns both on.
		NGUITools.SetActive(overlay, !NGUITools.GetActive(dropMenu));
		NGUITools.SetActive(dropMenu, !NGUITools.GetActive(dropMenu));
		
		// Checkmarks refresh only when the menu opens; in SaveData, 1 means muted.
		if (NGUITools.GetActive(dropMenu))
		{
			ToggleSoundCheckmark();
			ToggleMusicCheckmark();
		}
	}
	
	private void ToggleSoundCheckmark()
	{
		NGUITools.SetActive(soundCheckmark, SaveData.SoundMuted == 1);
	}
	
	private void ToggleMusicCheckmark()
	{
		NGUITools.SetActive(musicCheckmark, SaveData.MusicMuted == 1);
	}
	
	private void MuteSound()
	{
		// Any value other than 0 counts as muted and is switched to 0.
		if (SaveData.SoundMuted == 0)
			SaveData.SoundMuted	= 1;
		else
			SaveData.SoundMuted	= 0;

		FlurryManager.Instance.LogEvent("Drop-down Menu - Mute Sound Toggled",
										new string[] { "Toggle = " + (SaveData.SoundMuted == 1 ? "Muted" : "Unmuted") });
        
		ToggleSoundCheckmark();
	}
	
	private void MuteMusic()
	{
		if (SaveData.MusicMuted == 0)
			SaveData.MusicMuted	= 1;
		else
			SaveData.MusicMuted	= 0;

		FlurryManager.Instance.LogEvent("Drop-down Menu - Mute Music Toggled",
										new string[] { "Toggle = " + (SaveData.MusicMuted == 1 ? "Muted" : "Unmuted") });
        
		// Music is muted at once through MusicController; here the sound flag is only stored.
		MusicController.Main.Mute(SaveData.MusicMuted == 1);
		ToggleMusicCheckmark();
	}

	private void ToggleHelp()
	{
		NGUITools.SetActive(helpPanel, !NGUITools.GetActive(helpPanel));
		
		if (NGUITools.GetActive(helpPanel))
		{
			FlurryManager.Instance.LogEvent("Drop-down Menu - Help Clicked");
			helpPanel.GetComponent<TutorialPanel>().GotoPage(0);
		}
		
		// Help and exit both close the drop menu by toggling it again, which also runs the lock
		// check.
		ToggleDropMenu();
	}

	private void ExitToMainMenu()
	{
		FlurryManager.Instance.LogEvent("Drop-down Menu - Exit Clicked");
		
		AdMobManager.Instance.HideBanner();
		SceneManager.Instance.LastLevelPlayed	= -1;
		SceneManager.Instance.LoadLevel("TitleScene");
		ToggleDropMenu();
	}
}

using UnityEngine;

/// <summary>
/// The title scene as Unity would load it: the title panel with Play, settings, Facebook and the
/// download label; the settings menu (help, notifications, Play Games, reset, unlock, restock); the
/// help pages; the reset confirmation; more games. It also holds the managers nothing else starts
/// (ads, session log, notifications); the rest start on their first Instance and, like these,
/// survive scene loads.
/// </summary>
public static class TitleScene
{
	static readonly string[] HELP_PAGES =
	{
		"Swap two neighbours to line up 3 or more.",
		"Lines of 4 or 5 make special pieces.",
		"Clear the level's goals before the moves run out.",
		"Stop the zombies before they reach your survivors!"
	};

	public static void Build()
	{
		Manager<ChartboostManager>();
		Manager<AdMobManager>();
		Manager<LoggingManager>();
		Manager<NotificationManager>();

		GameObject root = SceneKit.Root("UI Root");
		root.AddComponent<UIRoot>();
		SceneKit.Camera(root);

		GameObject title = SceneKit.Child(root, "Title");
		TitlePanel titlePanel = title.AddComponent<TitlePanel>();
		SceneKit.Sprite(title, "Logo", "title_logo", 0f, 250f);

		// Settings menu: opened by the gear (TitlePanel.ToggleSettings), closed through OverlayPopup.
		GameObject settings = SceneKit.Popup(root, "Settings", "settings_bg");
		TitleSettingsMenu settingsMenu = settings.AddComponent<TitleSettingsMenu>();
		SceneKit.Label(settings, "Title", "SETTINGS", 0f, 300f);
		SceneKit.Button(settings, "Help", "btn_settings", settings, "ToggleTutorial", "HELP", 0f, 180f);
		GameObject notifications = SceneKit.Button(settings, "Notifications", "btn_settings", settings, "EnableNotifications", "NOTIFICATIONS: ON", 0f, 90f);
		SceneKit.Button(settings, "Play Games", "btn_play_games", settings, "GameCenterClicked", "ACHIEVEMENTS", 0f, 0f);
		SceneKit.Button(settings, "Reset Progress", "btn_settings", settings, "ResetGameData", "RESET PROGRESS", 0f, -90f);
		SceneKit.Button(settings, "Unlock Levels", "btn_settings", settings, "UnlockLevels", "UNLOCK LEVELS", 0f, -180f);
		SceneKit.Button(settings, "Restock", "btn_settings", settings, "Restock", "RESTOCK POWER-UPS", 0f, -270f);
		SceneKit.Button(settings, "Close", "btn_close", settings, "ToggleSettings", null, 250f, 330f);

		titlePanel.playButton = SceneKit.Button(title, "Play", "btn_play", title, "TransitionToMap", "PLAY", 0f, -100f);
		titlePanel.downloadLabel = SceneKit.Label(title, "Download", "", 0f, -100f);
		titlePanel.facebookButton = SceneKit.Button(title, "Facebook", "btn_facebook", title, "FacebookConnect", "CONNECT", 0f, -250f);
		titlePanel.settingsPanel = settings;
		SceneKit.Button(title, "Settings Button", "btn_gear", title, "ToggleSettings", null, -250f, -400f);
		// The cheat button and menu prefabs are only used by development builds and are not part of
		// this scene.

		// Help pages: the panel restarts at page 1 each time it opens.
		GameObject tutorial = SceneKit.Help(root, "Tutorial", "help_", HELP_PAGES);

		// Reset confirmation.
		GameObject reset = SceneKit.Child(root, "Reset Progress", 0f, 0f, false);
		reset.AddComponent<ResetProgress>();
		SceneKit.Sprite(reset, "Background", "popup_bg");
		SceneKit.Label(reset, "Question", "Reset all progress?", 0f, 80f);
		SceneKit.Button(reset, "Yes", "btn_yes", reset, "Reset", "YES", -120f, -80f);
		SceneKit.Button(reset, "No", "btn_no", reset, "TogglePanel", "NO", 120f, -80f);

		settingsMenu.settingsMenu = settings;
		settingsMenu.tutorialPanel = tutorial;
		settingsMenu.resetProgress = reset;
		settingsMenu.notificationLabel = notifications.transform.Find("Label").GetComponent<UILabel>();

		GameObject moreGames = SceneKit.Button(root, "More Games", "btn_more_games", null, "MoreGamesClicked", null, 250f, -400f);
		moreGames.AddComponent<MoreGames>().zombieHead = SceneKit.Sprite(moreGames, "Zombie Head", "zombie_head").gameObject;

		root.SetActive(true);
	}

	static void Manager<T>() where T : Component
	{
		GameObject go = SceneKit.Root(typeof(T).Name);
		go.AddComponent<T>();
		go.SetActive(true);
	}
}

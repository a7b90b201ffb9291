/*
 * xUnit tests that drive the game through Harness: each test calls Start then Boot, acts by clicks
 * and back presses on UI paths, advances time with Engine.Run or Harness.Until, and asserts on
 * active objects, label text, recorded Play Games calls and PlayerPrefs. Restart followed by Boot
 * relaunches the game, which is how persistence is checked.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Boot, the title's settings and the back key, played through the start.
/// </summary>
public class TitleTests
{
	[Fact]
	public void BootOfflineShowsPlayAndTheManagersSurviveSceneLoads()
	{
		Harness.Start();
		Harness.Boot();
		SceneManager manager = SingletonMonoBehaviour<SceneManager>.Instance;
		Assert.Equal("Master", manager.CurrentPackage.name);

		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		// After the Overworld load the same manager is still the Instance, and the Single checks
		// show the new scene added no duplicate manager or back handler.
		Assert.Same(manager, SingletonMonoBehaviour<SceneManager>.Instance);
		Assert.Single(Object.FindObjectsOfType(typeof(SceneManager)));
		Assert.Single(Object.FindObjectsOfType(typeof(NoodleBackHandler)));
	}

	[Fact]
	public void SettingsHelpNotificationsPlayGamesAndReset()
	{
		Harness.Start();
		Harness.Boot();
		Harness.Do("click UI Root/Title/Settings Button");
		Assert.True(Harness.Active("UI Root/Settings/Help"));

		// Help pages step, and the panel closes past the last one and restarts at page 1.
		Harness.Do("click UI Root/Settings/Help");
		Assert.True(Harness.Active("UI Root/Tutorial/Page 1"));
		Harness.Do("click UI Root/Tutorial/Next");
		Assert.True(Harness.Active("UI Root/Tutorial/Page 2"));
		Assert.False(Harness.Active("UI Root/Tutorial/Page 1"));
		// From page 2, three more Next clicks go past the last page.
		for (int i = 0; i < 3; ++i)
			Harness.Do("click UI Root/Tutorial/Next");
		// Time is advanced before checking that the tutorial panel has closed.
		Engine.Run(1f);
		Assert.False(Harness.Active("UI Root/Tutorial"));
		Harness.Do("click UI Root/Settings/Help");
		Assert.True(Harness.Active("UI Root/Tutorial/Page 1"));
		Harness.Do("click UI Root/Tutorial/Close");
		Engine.Run(1f);

		Harness.Do("click UI Root/Settings/Notifications");
		// One click leaves the label at OFF; the same label is checked again after the restart
		// below.
		Assert.Equal("NOTIFICATIONS: OFF", Harness.Text("UI Root/Settings/Notifications/Label"));

		// Clearing first means only calls from the two clicks are compared: the first click
		// authenticates, the second shows achievements.
		PlayGameServices.Calls.Clear();
		Harness.Do("click UI Root/Settings/Play Games");
		Harness.Do("click UI Root/Settings/Play Games");
		Assert.Equal(new[] { "authenticate", "showAchievements" }, PlayGameServices.Calls.ToArray());

		// A cleared level and the notification setting survive a restart; reset clears the save.
		SaveData.SaveScore(PuzzlePackageManager.GetPackageByName("Master").GetLevelData(1), 900);
		Harness.Restart();
		Harness.Boot();
		Assert.Equal(900, SaveData.GetScore(PuzzlePackageManager.GetPackageByName("Master").GetLevelData(1)));
		Harness.Do("click UI Root/Title/Settings Button");
		Assert.Equal("NOTIFICATIONS: OFF", Harness.Text("UI Root/Settings/Notifications/Label"));
		Harness.Do("click UI Root/Settings/Reset Progress");
		// Reset takes effect only after the Yes confirmation, and the next launch then reads a
		// score of 0.
		Harness.Do("click UI Root/Reset Progress/Yes");
		Harness.Restart();
		Harness.Boot();
		Assert.Equal(0, SaveData.GetScore(PuzzlePackageManager.GetPackageByName("Master").GetLevelData(1)));
	}

	[Fact]
	public void BackOnTheTitleAsksToExitCancelStaysConfirmQuits()
	{
		Harness.Start();
		Harness.Boot();
		// An open popup is dismissed first.
		Harness.Do("click UI Root/Title/Settings Button");
		// The first back only closes Settings and must not open the exit popup.
		Harness.Do("back");
		Engine.Run(1f);
		Assert.False(Harness.Active("UI Root/Settings"));
		Assert.False(Harness.Active("UI Root/GenericPopup"));

		// With nothing open, back brings up the exit confirmation.
		Harness.Do("back");
		Engine.Run(1f);
		Assert.True(Harness.Active("UI Root/GenericPopup/Window/ConfirmButton"));
		Harness.Do("click UI Root/GenericPopup/Window/CancelButton");
		Engine.Run(1f);
		Assert.False(Harness.Active("UI Root/GenericPopup/Window"));
		// Cancel closes the window without requesting a quit.
		Assert.False(Application.quitRequested);

		Harness.Do("back");
		Engine.Run(1f);
		Harness.Do("click UI Root/GenericPopup/Window/ConfirmButton");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void ALaunchLeavesTheSaveAsItWas()
	{
		Harness.Start();
		Harness.Boot();
		Harness.Do("click UI Root/Title/Settings Button");
		Harness.Do("click UI Root/Settings/Restock");
		int[] stock = PlayerPrefsX.GetIntArray("itemQtys");
		// A non-empty stock keeps the later equality check meaningful.
		Assert.NotEmpty(stock);
		// These keys are written directly so the launch can be shown to leave them unchanged.
		PlayerPrefs.SetInt("capacityUpgrades", 2);
		PlayerPrefs.SetInt("totalZombiesKilled", 7);

		Harness.Restart();
		Harness.Boot();
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		Assert.Equal(stock, PlayerPrefsX.GetIntArray("itemQtys"));
		Assert.Equal(new[] { "Master" }, PlayerPrefsX.GetStringArray("savedPackages"));
		Assert.Equal(2, PlayerPrefs.GetInt("capacityUpgrades"));
		Assert.Equal(7, PlayerPrefs.GetInt("totalZombiesKilled"));
	}
}

/*
 * Plays whole sessions through the harness to check the level's end, lives, coins and the store.
 * Each test starts through Start, which resets the harness, fixes the random seed at 3 and usually
 * boots. The helpers click paths under UI Root, wait with Harness.Until, and find moves by reading
 * M3Board.Main.Dump as a letter grid. Results are checked against SaveData, on-screen text and the
 * UpdateProgressData log in PlayerPrefs.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The level's end, lives, coins and the store, played through the start.
public class EconomyTests
{
	const string MAP = "Map/WorldMap/";

	[Fact]
	public void WinRunsTheBonusShowsStarsSavesAndOpensTheNextLevel()
	{
		Start();
		Click("Title/Play");
		Enter("Map 1(Clone)/Board/Nodes/Level 1");
		Assert.Equal(5, SaveData.Lives);
		// At most 20 moves, stopping once Madness starts, so a board that never wins cannot wait
		// forever; a life is held (5 to 4) while the level runs.
		for (int i = 0; i < 20 && !Madness(); i++)
		{
			Move();
			Harness.Until(() => Ready() || Madness());
			Assert.Equal(4, SaveData.Lives);
		}
		Harness.Until(() => On("Results Panel/Success"));
		Assert.True(ObjectiveController.Main.MadnessEnded);
		Engine.Run(2f);
		int score = int.Parse(Text("Results Panel/Score"));
		// Level 1's star goals: a score of 3200 passes 1500 and 3000 but not 4500, so stars 1 and
		// 2 light and 2 stars are saved.
		int[] goals = { 1500, 3000, 4500 };
		for (int i = 0; i < 3; i++)
			Assert.Equal(score >= goals[i], On("Results Panel/Star " + (i + 1)));
		Assert.Equal(score, SaveData.GetScore(Level(1)));
		Assert.Equal(Array.FindAll(goals, g => score >= g).Length, SaveData.GetStars(Level(1)));
		Assert.Equal(5, SaveData.Lives);
		Assert.Contains("\"outcome\":\"won\"", Log());

		Click("Results Panel/Success/Map Button");
		string node = "UI Root/" + MAP + "Map 1(Clone)/Board/Nodes/Level 2";
		Harness.Until(() => Harness.Active(node));
		Engine.Run(0.5f);
		Assert.Equal(MapNode.NodeState.Available, GameObject.Find(node).GetComponent<MapNode>().Node_State);
	}

	[Fact]
	public void OutOfTimeSellsTimeElseFailsAndQuitFailsToo()
	{
		Start();
		Click("Title/Settings Button");
		Click("Settings/Unlock Levels");
		Click("Title/Play");
		Enter("Map 1(Clone)/Board/Nodes/Level 5");
		OutOfTime();
		// No video ad ready: no free time.
		Vungle.SetAdAvailableForTest(false);
		Click("PreResults Panel/Free Moves Button");
		Assert.Equal("SORRY", Text("GenericPopup/Window/Title"));
		Click("GenericPopup/Window/ConfirmButton");

		// No coins: the store opens; a paid pack (the test's own call) buys the time.
		Click("PreResults Panel/Buy Moves Button");
		GoogleIAB.SetPaidForTest(true);
		Click("BuyCoinsPopup/Window/Pack1Button");
		// The pack adds 50 coins; buying time then costs 10 of them and sets the counter to 45,
		// the seconds the button label promises.
		Assert.Equal(50, SaveData.Credits);
		Click("BuyCoinsPopup/Window/CloseButton");
		Click("PreResults Panel/Buy Moves Button");
		Assert.Equal(40, SaveData.Credits);
		Assert.Equal("45", Text("Level HUD/Limit/Limit Count"));
		Assert.False(On("PreResults Panel"));

		Click("Level HUD/Map Menu/Menu Button");
		Click("Level HUD/Map Menu/Drop Menu/Options Button");
		Click("Options Panel/Quit Button");
		Assert.True(On("Results Panel/Fail"));
		Assert.Contains("\"outcome\":\"quit\"", Log());

		Click("Results Panel/Retry Button");
		Harness.Until(() => On("Crisis Panel/Play Button"));
		Click("Crisis Panel/Play Button");
		OutOfTime();
		Click("PreResults Panel/Done Button");
		Assert.True(On("Results Panel/Fail"));
		Assert.Contains("\"outcome\":\"lost\"", Log());

		SaveData.Lives = 0;
		Click("Results Panel/Retry Button");
		Assert.Equal("No More Lives", Text("Get More Lives/Title"));
	}

	[Fact]
	public void OutOfMovesAWatchedAdGivesThreeFreeMoves()
	{
		Start();
		Click("Title/Play");
		// Level 1's turn limit is cut to 1 before entering, so the first move uses it up and
		// brings the pre-results panel.
		SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.GetPuzzle(1).GetComponent<PuzzleCard>().Objective_TurnLimit = 1;
		Enter("Map 1(Clone)/Board/Nodes/Level 1");
		Move();
		Harness.Until(() => On("PreResults Panel"));
		Click("PreResults Panel/Free Moves Button");
		Assert.Equal(new[] { "playAd" }, Vungle.Calls);
		Assert.False(On("PreResults Panel"));
		Assert.Equal("3", Text("Level HUD/Limit/Limit Count"));
		Move();
		Harness.Until(() => Ready());
		Assert.Equal("2", Text("Level HUD/Limit/Limit Count"));
	}

	[Fact]
	public void NoLivesCountdownRefillUpgradeAndRefusedCoinPurchase()
	{
		// The boot waits until these prefs are written, so the first boot reads 50 coins, no lives
		// and a next life 600 seconds ahead.
		Start(false);
		PlayerPrefs.SetInt("credits", 50);
		PlayerPrefs.SetInt("playerLives", 0);
		PlayerPrefs.SetString("nextLife", Stamp(600));
		Harness.Boot();
		Click("Title/Settings Button");
		Click("Settings/Unlock Levels");
		Click("Settings/Restock");
		Click("Title/Play");
		Harness.Until(() => On("Lives"));
		Click("Lives");
		Assert.Equal("No More Lives", Text("Get More Lives/Title"));
		// With the next life 600 seconds ahead, the timer reads 10:00 or, once a second passes,
		// 09:5x.
		Assert.Matches("^(09|10):[0-5][0-9]$", Text("Get More Lives/Timer"));
		Click("Get More Lives/Buy Lives");
		Assert.Equal(5, SaveData.Lives);
		Assert.Equal(40, SaveData.Credits);
		Engine.Run(1f);

		// A sixth sniper shot does not fit: the backpack is upgraded for 30 coins.
		Click(MAP + "Map 2(Clone)/Board/Nodes/Level 12/Node(Clone)");
		Click("LocationPanel/Panel/Power-up 1");
		Click("BuyPowerUpPopup/Window/ActionButton");
		Click("BackpackUpgrade/Window/UpgradeButton");
		// 40 coins less the 10-coin power-up and the 30-coin upgrade leaves 0.
		Assert.Equal(0, SaveData.Credits);
		Assert.Equal("6", Text("LocationPanel/Panel/Power-up 1/Quantity"));

		Click("LocationPanel/Panel/Close");
		Engine.Run(1f);
		Click("Coins");
		Click("BuyCoinsPopup/Window/Pack3Button");
		Assert.Equal("PURCHASE FAILED", Text("GenericPopup/Window/Title"));
		Assert.Equal(0, SaveData.Credits);
	}

	[Fact]
	public void StarsByGoalsSkipShowsOnlyEarnedLootFromLevel14()
	{
		Start();
		// Pairs of score and expected stars on both sides of the 1500 and 4500 goals.
		int[][] cases = { new[] { 1499, 0 }, new[] { 1500, 1 }, new[] { 4499, 2 }, new[] { 4500, 3 } };
		foreach (int[] c in cases)
		{
			Win(1, c[0]);
			Click("Results Panel/Rate Button");
			Engine.Run(2f);
			for (int i = 1; i <= 3; i++)
				Assert.Equal(i <= c[1], On("Results Panel/Star " + i));
			Assert.Equal(c[1], SaveData.GetStars(Level(1)));
		}

		Win(13, 7500);
		Assert.False(On("Results Panel/Loot Panel"));
		Win(14, 5000);
		Assert.True(On("Results Panel/Loot Panel/Available"));
		Win(14, 7500);
		Engine.Run(2.5f);
		Assert.Equal("You found a Sniper Shot", Text("Results Panel/Loot"));
		Assert.Equal(1, SaveData.GetPowerUpInventory("pu_game_hammer"));
	}

	[Fact]
	public void SpendingWithoutCoinsIsRefusedAndRefunded()
	{
		Start();
		CurrencyManager coins = SingletonMonoBehaviour<CurrencyManager>.Instance;
		bool paid = false;
		// 9 coins cannot pay for lives (10 at the Buy Lives step), so neither count changes and
		// the coin store opens.
		SaveData.Credits = 9;
		SaveData.Lives = 2;
		coins.BuyExtraLives();
		Assert.Equal(2, SaveData.Lives);
		Assert.Equal(9, SaveData.Credits);
		Assert.True(On("BuyCoinsPopup/Window"));
		Click("BuyCoinsPopup/Window/CloseButton");
		Engine.Run(1f);

		// A full backpack: the power-up is paid, then refunded when the upgrade can't be paid or
		// the player drops it.
		SaveData.SetPowerUpInventory("pu_game_hammer", 5);
		foreach (string choice in new[] { "UpgradeButton", "DropButton" })
		{
			SaveData.Credits = 35;
			// The 10-coin power-up is charged first (35 to 25); 25 cannot pay the 30-coin upgrade,
			// and dropping also refunds, so the callback never runs and stock and limit stay 5.
			coins.BuyPowerUp(PowerUps.Type.GameHammer, () => paid = true);
			Assert.Equal(25, SaveData.Credits);
			Click("BackpackUpgrade/Window/" + choice);
			Engine.Run(1f);
			Assert.False(paid);
			Assert.Equal(35, SaveData.Credits);
			Assert.Equal(5, SaveData.GetPowerUpInventory("pu_game_hammer"));
			Assert.Equal(5, SaveData.GetPowerUpLimit("pu_game_hammer"));
		}
	}

	[Fact]
	public void LivesRegenerateAcrossARestartUpToTheMaximum()
	{
		// On a device whose dates are day first, with dots.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes dates day first with dots; the stamp must still parse with the invariant
		// culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Start();
			Assert.Equal(5, SaveData.Lives);
			SaveData.Lives = 4;
			// Falling below 5 stamps the next life about 1200 seconds ahead; 1195 allows for time
			// passing during the test.
			Assert.InRange((DateTime.Parse(PlayerPrefs.GetString("nextLife"), CultureInfo.InvariantCulture) - DateTime.Now).TotalSeconds, 1195, 1200);
			SaveData.Lives = 2;
			// At 1200 seconds a life, a stamp 1230 seconds past gives one life at the stamp and
			// one 30 seconds ago: 2 becomes 4, about 1170 seconds left.
			PlayerPrefs.SetString("nextLife", Stamp(-1230));
			Harness.Restart();
			Harness.Boot();
			Assert.Equal(4, SaveData.Lives);
			Assert.InRange(SaveData.RegenCounter, 1160, 1170);

			PlayerPrefs.SetString("nextLife", Stamp(-100000));
			Harness.Restart();
			Harness.Boot();
			Assert.Equal(5, SaveData.Lives);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	static void Click(string path) => Harness.Do("click UI Root/" + path);
	static bool On(string path) => Harness.Active("UI Root/" + path);
	static string Text(string path) => Harness.Text("UI Root/" + path);
	static string Log() => PlayerPrefs.GetString("UpdateProgressData");
	/// <summary>
	/// Invariant MM/dd/yyyy HH:mm:ss, so the stamp reads back the same under any current culture.
	/// </summary>
	static string Stamp(int seconds) => DateTime.Now.AddSeconds(seconds).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
	static bool Madness() => ObjectiveController.Main.MadnessStarted;
	static PuzzleData Level(int n) => SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.GetLevelData(n);

	static void Enter(string node)
	{
		Harness.Until(() => On(MAP + node));
		Engine.Run(0.5f);
		Click(MAP + node + "/Node(Clone)");
		Click("LocationPanel/Panel/Play");
		Harness.Until(() => On("Crisis Panel/Play Button"));
		Click("Crisis Panel/Play Button");
	}

	// The clock starts on the first move.
	static void OutOfTime()
	{
		Move();
		Engine.Run(61f);
		Harness.Until(() => On("PreResults Panel"));
		Assert.Equal("YOU ARE OUT OF TIME!", Text("PreResults Panel/Title"));
		Assert.Equal("BUY 45 MORE SECONDS", Text("PreResults Panel/Buy Moves Button/Label"));
	}

	// The level's end reached with this score.
	static void Win(int level, int score)
	{
		SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData = Level(level);
		Application.LoadLevel("LevelScene");
		Engine.Frame();
		Harness.Until(() => On("Crisis Panel/Play Button"));
		ObjectiveController.Main.ScorePoints(score);
		ObjectiveController.Main.SendMessage("PassLevel");
		Harness.Until(() => On("Results Panel/Success"));
	}

	static bool Ready()
	{
		// The board takes a swipe only when it awaits input, nothing animates, no action lock or
		// NPC wait holds and Madness has not begun.
		return M3Board.Main.WaitingForInput && !M3Board.Main.ShouldWaitForAnimations() && !ObjectiveController.Main.ActionLock && !ObjectiveController.Main.WaitForNPC && !Madness();
	}

	// Once the board is idle, swipes the first pair of basic pieces that lines up three of a kind.
	static void Move()
	{
		string move = null;
		// Assigned inside the wait, so the swipe sent is the one found on the idle board.
		Harness.Until(() => Ready() && (move = FindMove()) != null);
		Harness.Do(move);
	}

	static string FindMove()
	{
		string dump = M3Board.Main.Dump();
		// Width counts the newline: 8 columns make rows of 9, so i / width is the row and i %
		// width the column.
		int width = dump.IndexOf('\n') + 1;
		// Appending overlay makes IndexOf always find it: the grid is the whole dump when no
		// overlay section exists, else the part before it.
		char[] grid = dump.Substring(0, (dump + "overlay").IndexOf("overlay")).ToCharArray();
		for (int i = 0; i < grid.Length; i++)
			foreach (int d in new[] { 1, width })
				if ((d == width || i % width < width - 2) && i + d < grid.Length && Lines(grid, i, i + d, width))
					return "swipe " + i % width + " " + i / width + (d == 1 ? " right" : " down");
		return null;
	}

	static bool Lines(char[] grid, int first, int second, int width)
	{
		char[] swapped = (char[])grid.Clone();
		swapped[first] = grid[second];
		swapped[second] = grid[first];
		// Three equal basic letters in a row, or three a width apart (a column); Singleline lets .
		// cross the newlines.
		return Regex.IsMatch(new string(swapped), "([agowfr])\\1\\1|([agowfr])(.{" + (width - 1) + "}\\2){2}", RegexOptions.Singleline);
	}

	// A fresh launch with a fixed board.
	static void Start(bool boot = true)
	{
		Harness.Start();
		UnityEngine.Random.seed = 3;
		if (boot)
			Harness.Boot();
	}
}

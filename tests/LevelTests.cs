using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static M3Slot;

/// <summary>Objectives, limits, hazards, the tutorial and in-level power-ups.</summary>
public class LevelTests
{
	const string HUD = "UI Root/Level HUD/", POPUP = "UI Root/BuyPowerUpPopup/Window/ActionButton";

	[Fact]
	public void LevelFromTheMapShowsItsMissionAndCountsMovesAndScore()
	{
		Launch();
		FromMap(1, 1);
		Assert.Equal("Score 1500 points!", Harness.Text("UI Root/Crisis Panel/Description"));
		Assert.Equal("20 moves", Harness.Text("UI Root/Crisis Panel/Limit"));
		Click("UI Root/Crisis Panel/Play Button");
		Swap();
		int score = int.Parse(Hud("Score"));
		Assert.Equal(Math.Min(score, 1500) + "/1500", Hud("Objective 1/Progress"));
		Assert.True(score > 0);
		Assert.Equal("19", Left());

		// The back key opens the options, once the board is idle.
		Harness.Until(() => M3Board.Main.WaitingForInput);
		Harness.Do("back");
		Harness.Until(() => Harness.Active("UI Root/Options Panel/Quit Button"));
	}

	[Fact]
	public void PowerUpsFromTheTutorialTheStockAndBoughtWithCoins()
	{
		Launch();
		Click("UI Root/Title/Settings Button");
		Click("UI Root/Settings/Unlock Levels");
		Stock("hammer", 0);
		int shots = SaveData.TotalSniperShotsUsed, grenades = SaveData.TotalGrenadesUsed, guards = SaveData.TotalBodyguardsUsed;
		FromMap(2, 12);
		// The hammer tutorial: no mission panel, free shots, the guy's step blocks every other tile.
		Assert.False(Harness.Active("UI Root/Crisis Panel"));
		Assert.Equal("3", Hud("Power Ups/Hammer/Owned/Qty"));
		Assert.StartsWith("Tap the sniper button", Hud("Tutorial Guy/Speech"));
		Swap();
		Assert.Equal("0", Hud("Score"));
		Click(HUD + "Power Ups/Hammer");
		Harness.Do("swipe 2 1 up");
		Idle();
		Assert.Equal(2, Stock("hammer"));
		Assert.Equal("1/3", Hud("Objective 1/Progress"));
		Assert.Equal("20", Left());
		Assert.Equal(shots + 1, SaveData.TotalSniperShotsUsed);

		Open(16);
		Stock("hammer", 0);
		SaveData.Credits = 15;
		Click(HUD + "Power Ups/Hammer");
		Assert.Equal("BUY", Harness.Text(POPUP + "/Label"));
		Click(POPUP);
		Assert.Equal(1, Stock("hammer"));
		Assert.Equal(5, SaveData.Credits);
		Harness.Do("swipe 3 3 up");
		Idle();
		Assert.Equal(0, Stock("hammer"));

		int supers = M3Board.Main.Dump().Split('S').Length;
		Stock("grenade", 1);
		Click(HUD + "Power Ups/Grenade");
		Assert.Equal("USE", Harness.Text(POPUP + "/Label"));
		Click(POPUP);
		Idle();
		Assert.Equal(supers + 1, M3Board.Main.Dump().Split('S').Length);
		Assert.Equal(0, Stock("grenade"));
		Assert.Equal(grenades + 1, SaveData.TotalGrenadesUsed);

		// Master hides the bodyguard button before level 18: its message goes to the HUD.
		Stock("reinforce", 1);
		Harness.Do("send UI Root/Level HUD BodyguardClicked");
		Harness.Do("swipe 0 7 up");
		Idle();
		Assert.Equal(0, Stock("reinforce"));
		Assert.Equal(guards + 1, SaveData.TotalBodyguardsUsed);
		Assert.Equal('T', M3Board.LegendChar(M3Board.Main.GetSlot(0, 7)));
	}

	[Fact]
	public void ConflictObjectivesCountTheirClearsAndTheBossWins()
	{
		Launch();
		// Level, slot shot, shots to clear: a brick, a crate, a vault, the boss.
		foreach (int[] c in new[] { new[] { 4, 0, 3, 1 }, new[] { 11, 1, 3, 3 }, new[] { 14, 1, 2, 3 }, new[] { 16, 3, 3, 5 } })
		{
			Open(c[0]);
			string cell = c[0] == 14 ? "Objective 2/Progress" : "Objective 1/Progress";
			for (int i = 1; i <= c[3]; i++)
			{
				Assert.StartsWith("0/", Hud(cell));
				Stock("hammer", 5);
				Harness.Do("send UI Root/Level HUD HammerClicked");
				Harness.Do("swipe " + c[1] + " " + c[2] + " up");
				Idle();
			}
			Assert.StartsWith("1/", Hud(cell));
		}
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Success"));
	}

	[Fact]
	public void StarGoalsOfThePackageAreTheCardsAndTheScoreEarnsStars()
	{
		Launch();
		PuzzlePackage package = SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage;
		for (int level = 1; level <= 16; level++)
			Assert.Equal(package.GetPuzzle(level).Card.starGoals, package.GetLevelData(level).StarGoals);
		Open(2);
		ObjectiveController.Main.ScorePoints(2500);
		ObjectiveController.Main.SendMessage("PassLevel");
		Assert.Equal(2, SaveData.GetStars(package.GetLevelData(2)));
	}

	[Fact]
	public void TurnAndTimeLimitsCountDownToTheOutOfMovesPanel()
	{
		Launch();
		Open(4);
		for (int moves = 24; moves >= 0; moves--)
		{
			Swap();
			Assert.Equal(moves.ToString(), Left());
		}
		Assert.Equal("YOU ARE OUT OF MOVES!", Harness.Text("UI Root/PreResults Panel/Title"));

		// The clock waits for the first touch (a swipe off the board), then runs.
		Open(5);
		Engine.Run(3f);
		Assert.Equal("60", Left());
		Harness.Do("swipe 0 0 up");
		// Back opens the options and stops the clock; back again lets it run on.
		Harness.Do("back");
		Harness.Until(() => Harness.Active("UI Root/Options Panel/Quit Button"));
		Harness.Do("back");
		Engine.Run(1f);
		int left = int.Parse(Left());
		Engine.Run(10f);
		Assert.Equal((left - 10).ToString(), Left());
		Engine.Run(51f);
		Assert.Equal("YOU ARE OUT OF TIME!", Harness.Text("UI Root/PreResults Panel/Title"));
	}

	[Fact]
	public void NoMoveLeftFailsTheLevelOrOffersToClearTheFire()
	{
		// Level, what fills the board, Fail or the Pre-results (fire) panel.
		foreach (string c in new[] { "1#F", "9^F", "1^P" })
		{
			Launch();
			Open(c[0] - '0', p => { for (int i = 0; i < 8; i++) p.layout[i] = new string(c[1], 8); });
			Engine.Run(2f);
			Assert.Equal(c[2] == 'F', Harness.Active("UI Root/Results Panel/Fail"));
			Assert.Equal(c[2] == 'P', Harness.Active("UI Root/PreResults Panel"));
		}
	}

	[Fact]
	public void ZombiesWalkHordesSpawnFireSpreadsAndASlainSurvivorFails()
	{
		Launch();
		Open(13);
		Assert.Equal("_z_lz_l_", Regex.Replace(M3Board.Main.Dump().Substring(0, 8), "[^zl]", "_"));
		Swap();
		Assert.DoesNotContain("z", M3Board.Main.Dump().Substring(0, 8));

		// No water on the board to douse it: the fire takes the wood beside it.
		Open(9, p => { p.layout[7] = "...^o..."; p.availableTypes = new[] { BasicSlotType.Ammo, BasicSlotType.Food, BasicSlotType.Armor, BasicSlotType.Gas }; });
		int fires = M3Board.Main.GetNumFireTiles();
		Swap();
		Assert.True(M3Board.Main.GetNumFireTiles() > fires);

		Open(10, p => p.layout[7] = "..zV....");
		Swap();
		Assert.Equal("11 turns to go", Hud("Objective 1/Progress"));
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Fail"));
	}

	[Fact]
	public void UnclearedBloodSpreadsWoundsBleedAndABleedCardOpensWounds()
	{
		Launch();
		Open(10, p => { p.layout[7] = "....!..."; p.Card.Cycles = 40; p.Card.Type = CrisisCard.CardType.Bleed; p.Card.SpawnRate = 1; });
		Func<char, int> count = c => M3Board.Main.Dump().Split(c).Length - 1;
		// The bleed takes its three neighbours, the two wounds bleed, a new wound opens.
		Swap();
		Assert.Equal(6, count('!'));
		Assert.Equal(1, count('+'));
		// Blood shot this turn: nothing spreads and the wound waits; another wound opens.
		Stock("hammer", 5);
		Harness.Do("send UI Root/Level HUD HammerClicked");
		Harness.Do("swipe 4 7 up");
		Idle();
		Assert.Equal(5, count('!'));
		Assert.Equal(2, count('+'));

		// The blood takes every gem: no slot is left for the new wound and the level fails.
		Open(10, p => { for (int i = 0; i < 7; i++) p.layout[i] = "!!!!!!!!"; p.layout[7] = "aabafgwo"; p.Card.Cycles = 5000; p.Card.Type = CrisisCard.CardType.Bleed; p.Card.SpawnRate = 1; });
		Swap();
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Fail"));
	}

	static void Launch()
	{
		Harness.Start();
		Harness.Boot();
		SaveData.Lives = 5;
	}

	static string Hud(string path) { return Harness.Text(HUD + path); }

	static string Left() { return Hud("Limit/Limit Count"); }

	static void Click(string path) { Harness.Do("click " + path); }

	static int Stock(string item, int set = -1)
	{
		if (set >= 0)
			SaveData.SetPowerUpInventory("pu_game_" + item, set);
		return SaveData.GetPowerUpInventory("pu_game_" + item);
	}

	static void FromMap(int page, int level)
	{
		Click("UI Root/Title/Play");
		string node = "UI Root/Map/WorldMap/Map " + page + "(Clone)/Board/Nodes/Level " + level;
		// Taps are ignored while the map moves: tap until the level's panel opens.
		Harness.Until(() => Harness.Active(node) && Program.Execute("send " + node + " OnTapLocation") && Harness.Active("UI Root/LocationPanel/Panel/Play"));
		Click("UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => M3Board.Main != null && ObjectiveController.Main != null);
		Engine.Run(0.5f);
	}

	// Straight into the level (its puzzle edited first, if asked), past its mission.
	static void Open(int level, Action<Puzzle> edit = null)
	{
		SceneManager scenes = SingletonMonoBehaviour<SceneManager>.Instance;
		scenes.CurrentLevelData = scenes.CurrentPackage.GetLevelData(level);
		edit?.Invoke(scenes.CurrentPackage.GetPuzzle(level));
		scenes.LoadLevel("LevelScene");
		Harness.Until(() => M3Board.Main != null && ObjectiveController.Main != null && Application.loadedLevelName == "LevelScene");
		Engine.Run(0.5f);
		if (Harness.Active("UI Root/Crisis Panel"))
			Click("UI Root/Crisis Panel/Play Button");
	}

	static void Idle()
	{
		for (int i = 0; i < 2; i++)
		{
			Harness.Until(() => !M3Board.Main.ShouldWaitForAnimations() && !ObjectiveController.Main.WaitForNPC);
			Engine.Run(0.5f);
		}
	}

	// Swipes the first two neighbours whose swap makes a line of three or fires a special.
	static void Swap()
	{
		M3Board board = M3Board.Main;
		for (int y = 0; y < 8; y++)
			for (int x = 0; x < 8; x++)
				for (int d = 0; d < 2; d++)
				{
					M3Slot slot = board.GetSlot(x, y), neighbour = board.GetSlot(x + 1 - d, y + d);
					Func<M3Slot, bool> gem = q => q != null && (board.DoSlotsMatch(q, q) || Fires(q));
					if (!gem(slot) || !gem(neighbour) || !board.CheckForValidSwap(slot, neighbour))
						continue;
					Func<int, int, M3Slot> at = (i, j) => { M3Slot q = board.GetSlot(i, j); return q == slot ? neighbour : q == neighbour ? slot : q; };
					if (!Fires(slot) && !Fires(neighbour) && !Lines(board, at, x, y) && !Lines(board, at, x + 1 - d, y + d))
						continue;
					Harness.Do("swipe " + x + " " + y + (d == 0 ? " right" : " down"));
					Idle();
					return;
				}
		Assert.Fail("no move");
	}

	// Supers, Platinums and Ammos go off when swapped with any gem.
	static bool Fires(M3Slot slot) { return "SPM".IndexOf(M3Board.LegendChar(slot)) >= 0; }

	static bool Lines(M3Board board, Func<int, int, M3Slot> at, int x, int y)
	{
		Func<int, int, int> run = (dx, dy) =>
		{
			int n = 0;
			while (n < 2 && at(x + dx * (n + 1), y + dy * (n + 1)) is M3Slot other && board.DoSlotsMatch(at(x, y), other))
				n++;
			return n;
		};
		return run(1, 0) + run(-1, 0) >= 2 || run(0, 1) + run(0, -1) >= 2;
	}
}

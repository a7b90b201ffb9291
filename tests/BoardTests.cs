using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Match-3 play on the level's board, from the map and on boards laid out through
/// Puzzle.Main (Dump rows are the board's rows; see Puzzle for the letters).
/// </summary>
public class BoardTests
{
	const string NODE = "UI Root/Map/WorldMap/Map 1(Clone)/Board/Nodes/Level 1/Node(Clone)";

	[Fact]
	public void APlayerFollowsTheIdleHintAndTheMatchClearsScoresAndRefills()
	{
		Harness.Start();
		Random.seed = 3;
		Harness.Boot();
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active(NODE));
		Harness.Do("tap " + NODE);
		Harness.Do("click UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		M3Board board = M3Board.Main;
		Assert.Equal(8, board.Dump().Split('\n').Count(row => row.Length == 8));
		Assert.DoesNotContain("hint", board.Dump());

		Engine.Run(M3Board.HINT_DELAY + 1f);
		Move(Follow(board.Dump().Split('\n').Single(line => line.StartsWith("hint:"))));
		Assert.Equal("19", Harness.Text("UI Root/Level HUD/Limit/Limit Count"));
		Assert.True(int.Parse(Harness.Text("UI Root/Level HUD/Score")) >= 90);
		Assert.DoesNotContain("-", board.Dump());
		Assert.DoesNotContain("hint", board.Dump());
	}

	[Fact]
	public void MatchFindingJoinsLinesAndPicksTheSpecials()
	{
		M3Board board = Level("aaagrgro", "grgrgrgo", "fffffgro", "grgrgrgo", "wgrgrgrg", "wrooogrg", "wwwogrgr", "rgrogrgr");
		string found = string.Join(" ", board.CheckForMatches(null, null).ToArray().Select(m =>
			m.slots.size + ":" + (m.specialSlot == null ? "-" : m.specialType + "@" + m.specialSlot.column + "," + m.specialSlot.row)));
		// a line of 3: nothing; of 5: Super; L and T: Ghost at the crossing; of 4: the line special.
		Assert.Equal("3:- 5:Super@2,2 5:Ghost@3,5 5:Ghost@0,6 4:None@7,2", found);
		// A swapped slot in the match takes the special.
		MatchInfo lShape = board.CheckForMatches(board.GetSlot(2, 6), null).ToArray().Single(m => m.slots.Contains(board.GetSlot(2, 6)));
		Assert.Same(board.GetSlot(2, 6), lShape.specialSlot);
	}

	[Fact]
	public void AMissSwapsBackAndAThreeClearsScoresAndFallsPastAHole()
	{
		M3Board board = Level("afgwoa", "_woafg", "aafgwo", "fgaoaf", "woafgw", "afgwoa");
		// A back tile under each playable slot: their lines draw the outline, around the hole too.
		string tile = "M3Board/Back Tiles/Back Tile ";
		Assert.True(Harness.Active(tile + "0,0/Line Bottom") && Harness.Active(tile + "0,0/Corner Top Left") && Harness.Active(tile + "1,1/Line Left"));
		Assert.False(Harness.Active(tile + "0,1") || Harness.Active(tile + "1,1/Line Top") || Harness.Active(tile + "0,0/Corner Bottom Right"));
		string before = board.Dump();
		Move("swipe 4 4 left");
		Assert.Equal(before, board.Dump());
		Assert.Equal("20", Harness.Text("UI Root/Level HUD/Limit/Limit Count"));

		M3Slot top = board.GetSlot(0, 0), above = board.GetSlot(1, 1);
		Move("swipe 2 3 up");
		Assert.Equal("90", Harness.Text("UI Root/Level HUD/Score"));
		Assert.Equal("19", Harness.Text("UI Root/Level HUD/Limit/Limit Count"));
		Assert.Same(top, board.GetSlot(0, 2));
		Assert.Same(above, board.GetSlot(1, 2));
		Assert.Equal('_', board.Dump().Split('\n')[1][0]);
		Assert.DoesNotContain("-", board.Dump());
		Assert.Equal(0, board.CheckForMatches(null, null).size);
	}

	[Fact]
	public void AFourMakesALineSpecialThatClearsItsLineWhenMatched()
	{
		M3Board board = Level("afgwoa", "gwoafg", "aafawo", "fgaoaf", "woafgw", "afgwoa");
		Move("swipe 2 3 up");
		Assert.Equal('G', M3Board.LegendChar(board.GetSlot(2, 2)));
		Assert.Equal("120", Harness.Text("UI Root/Level HUD/Score"));

		Move("swipe 4 3 up", Cleared(board, 2, 0, 2, 5));
		// The special scores its line bonus on top of the column it clears.
		Assert.True(int.Parse(Harness.Text("UI Root/Level HUD/Score")) >= 120 + 500 + 7 * 30);
		Assert.DoesNotContain("-", board.Dump());
	}

	[Fact]
	public void AFiveMakesASuperThatPurgesAColourAndAnLAGhostThatBlasts3x3()
	{
		M3Board board = Level("afgwoa", "gwoafg", "oafgwo", "aafaaf", "woafgw", "afgwoa");
		Move("swipe 2 4 up");
		Assert.Equal('S', M3Board.LegendChar(board.GetSlot(2, 3)));
		M3Slot[] foods = board.Slots.Where(s => s.Active && s.Type == M3Slot.SlotType.Basic && s.BasicType == M3Slot.BasicSlotType.Food).ToArray();
		Move("swipe 2 3 down", () => foods.All(s => !s.Active));

		board = Level("afgwoa", "gwaafg", "aafgwo", "fgaoaf", "woaagw", "afgwoa");
		Move("swipe 2 1 down");
		Assert.Equal('H', M3Board.LegendChar(board.GetSlot(2, 4)));
		Move("swipe 4 3 down", Cleared(board, 1, 3, 3, 5));
	}

	[Fact]
	public void ABoardWithNoMoveIsReshuffledAndThenHinted()
	{
		string[] stuck = { "afgwoa", "gwoafg", "oafgwo", "fgwoaf", "woafgw", "afgwoa" };
		M3Board board = Level(stuck);
		Engine.Run(1f);
		Assert.True(Harness.Active("UI Root/Level HUD/No Moves Popup/Message"));
		Assert.NotEqual(string.Join("\n", stuck) + "\n", board.Dump());
		Assert.Equal(0, board.CheckForMatches(null, null).size);
		Engine.Run(M3Board.HINT_DELAY + 1f);
		Move(Follow(board.Dump().Split('\n').Single(line => line.StartsWith("hint:"))));
		Assert.Equal("19", Harness.Text("UI Root/Level HUD/Limit/Limit Count"));
	}

	[Fact]
	public void AKilledFireZombieShootsShrapnelThatSetsTheWoodBesideItOnFire()
	{
		M3Board board = Level("afgwoa", "gwoxog", "aafgwo", "fgHoaf", "woafgw", "afgwoa");
		board.GetSlot(2, 3).BasicType = M3Slot.BasicSlotType.Ammo;
		// The Ghost's 3x3 blast kills the fire zombie at 3,1; shrapnel flies to the wood at 4,1.
		Move("swipe 2 3 up", () => Object.FindObjectsOfType<BoardAnimation>().Any(a => a.Prefix == "shrapnel"));
		Assert.Equal('^', M3Board.LegendChar(board.GetSlot(4, 1)));
		Assert.Equal(0, board.GetNumZombies());
	}

	/// <summary>
	/// Level 1 entered as the map's Play does, its board laid out anew from the rows (its score
	/// goal raised so that it does not end), and its mission panel closed.
	/// </summary>
	static M3Board Level(params string[] layout)
	{
		Harness.Start();
		Harness.Boot();
		Random.seed = 1;
		SceneManager scenes = SingletonMonoBehaviour<SceneManager>.Instance;
		scenes.CurrentLevelData = scenes.CurrentPackage.GetLevelData(1);
		scenes.LoadLevel("LevelScene");
		Engine.Frame();
		Puzzle.Main.layout = layout;
		Puzzle.Main.Card.objectives[0].goal = 100000;
		M3Board.Main.Layout(Puzzle.Main);
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		return M3Board.Main;
	}

	/// <summary>
	/// A swipe, waiting until the condition was seen (if any) and the board takes input again.
	/// </summary>
	static void Move(string swipe, System.Func<bool> seen = null)
	{
		M3Board board = M3Board.Main;
		Harness.Do(swipe);
		if (seen != null)
			Harness.Until(seen);
		Harness.Until(() => board.WaitingForInput && !board.ShouldWaitForAnimations() && !ObjectiveController.Main.WaitForNPC);
	}

	/// <summary>
	/// True when every cell from (x0, y0) to (x1, y1) is cleared at once.
	/// </summary>
	static System.Func<bool> Cleared(M3Board board, int x0, int y0, int x1, int y1)
	{
		return () => Enumerable.Range(x0, x1 - x0 + 1).All(x => Enumerable.Range(y0, y1 - y0 + 1).All(y => !board.GetSlot(x, y).Active));
	}

	/// <summary>
	/// The swipe that moves the hint's first piece into line with the other two.
	/// </summary>
	static string Follow(string hint)
	{
		int[][] pieces = hint.Substring(5).Trim().Split(' ').Select(c => c.Split(',').Select(int.Parse).ToArray()).ToArray();
		string[] names = { "right", "left", "down", "up" };
		int[] dx = { 1, -1, 0, 0 }, dy = { 0, 0, 1, -1 };
		for (int d = 0; d < 4; d++)
		{
			int[] xs = { pieces[0][0] + dx[d], pieces[1][0], pieces[2][0] }, ys = { pieces[0][1] + dy[d], pieces[1][1], pieces[2][1] };
			if ((xs.Distinct().Count() == 1 && ys.Max() - ys.Min() == 2 && ys.Distinct().Count() == 3) ||
				(ys.Distinct().Count() == 1 && xs.Max() - xs.Min() == 2 && xs.Distinct().Count() == 3))
				return "swipe " + pieces[0][0] + " " + pieces[0][1] + " " + names[d];
		}
		return hint;
	}
}

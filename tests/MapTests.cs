/*
 * Tests that play the world map end to end. Each test starts a fresh launch, either through ToMap
 * or through Harness.Start and Boot, and writes scores, stars, credits or lives straight into
 * SaveData. It then gives typed commands (tap, click, drag, send, swipe) and runs frames with
 * Engine.Run before it checks node states, panel texts, the marker's position and saved values.
 * Master fetches a level's data from the package named "Master". Both the saved stars and the
 * expected goal texts come from it, so the checks follow whatever goals that package holds.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The world map, its menu, and a level's panel and start, played through the start.
/// </summary>
public class MapTests
{
	/// <summary>
	/// Node paths on the first and second map pages. Level 12, Level 16 and the End node are
	/// reached through PAGE2.
	/// </summary>
	const string NODES = "UI Root/Map/WorldMap/Map 1(Clone)/Board/Nodes/";
	const string PAGE2 = "UI Root/Map/WorldMap/Map 2(Clone)/Board/Nodes/";
	const string PANEL = "UI Root/LocationPanel/Panel";

	[Fact]
	public void NodesShowTheSaveTheMarkerStandsAtTheNextLevelAndTheMapPagesWithDrags()
	{
		// ToMap(2) clears levels 1 and 2, giving level 2 two stars. Level 3 is therefore next, and
		// level 4 stays behind it: Cleared, Available, Locked.
		ToMap(2);
		Assert.Equal(MapNode.NodeState.Cleared, Node(NODES + "Level 2").Node_State);
		Assert.Equal(MapNode.NodeState.Available, Node(NODES + "Level 3").Node_State);
		Assert.Equal(MapNode.NodeState.Locked, Node(NODES + "Level 4").Node_State);
		Assert.True(Harness.Active(NODES + "Level 2/Rating(Clone)/2 Star"));
		Assert.False(Harness.Active(NODES + "Level 3/Rating(Clone)/1 Star"));
		// The precision argument counts decimal places, so the marker's x must match level 3's x
		// to two places.
		Assert.Equal(Node(NODES + "Level 3").transform.position.x, GameObject.Find("UI Root/Map/WorldMap/PlayerMarker").transform.position.x, 2);

		// Locked nodes open nothing, nor does the locked end node.
		Tap(NODES + "Level 4");
		Tap(PAGE2 + "End");
		Engine.Run(1f);
		Assert.False(Harness.Active(PANEL));
		Assert.False(Harness.Active("UI Root/ToBeContinuedPopup"));

		// A long drag left overshoots, springs back to the second page and leaves the first behind.
		Transform world = GameObject.Find("UI Root/Map/WorldMap").transform;
		// The drag of -700 goes past the -640 rest point of the second page. After two seconds the
		// map has settled back at -640 and the first page's board is inactive.
		Harness.Do("drag -700 0");
		Engine.Run(2f);
		Assert.Equal(-640f, world.localPosition.x, 1);
		Assert.False(Harness.Active("UI Root/Map/WorldMap/Map 0(Clone)/Board"));
		// A drag of 900 to the right brings the map back to 0, which turns the first page's board
		// on again.
		Harness.Do("drag 900 0");
		Engine.Run(2f);
		Assert.Equal(0f, world.localPosition.x, 1);
		Assert.True(Harness.Active("UI Root/Map/WorldMap/Map 0(Clone)/Board"));
		// No exception was recorded while the frames ran during the taps and drags.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ANewlyOpenedLevelAnimatesOpenAndOpensItsPanel()
	{
		ToMap(2);
		Tap(NODES + "Level 3");
		Harness.Do("click " + PANEL + "/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		// Scoring exactly level 3's first star goal and then sending PassLevel is enough to bring
		// up the success results.
		GameObject.Find("UI Root/Level HUD").GetComponent<ObjectiveController>().ScorePoints(Master(3).StarGoals[0]);
		Harness.Do("send UI Root/Level HUD PassLevel");
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Success/Map Button"));
		Harness.Do("click UI Root/Results Panel/Success/Map Button");
		Harness.Until(() => Harness.Active(NODES + "Level 4"));

		// Touch is off while the newly opened level 4 plays its opening. After 1.1 s its animator
		// is in Node_BlackRed and no panel is open yet. One more second opens level 4's panel,
		// turns touch back on and moves the marker onto that node.
		Assert.True(MapBoardInput.TouchPanel.DisableTouch);
		Engine.Run(1.1f);
		Assert.True(Node(NODES + "Level 4").animator.GetCurrentAnimatorStateInfo(0).IsName("Node_BlackRed"));
		Assert.False(Harness.Active(PANEL));
		Engine.Run(1f);
		Assert.Equal("Level 4", Harness.Text(PANEL + "/Level"));
		Assert.False(MapBoardInput.TouchPanel.DisableTouch);
		Assert.Equal(Node(NODES + "Level 4").transform.position.x, GameObject.Find("UI Root/Map/WorldMap/PlayerMarker").transform.position.x, 1);
	}

	[Fact]
	public void TheMenuMutesSoundAndMusicForGoodShowsHelpAndExits()
	{
		// ToMap(0) clears no level; this test only needs the map's menu.
		ToMap(0);
		Harness.Do("click UI Root/Menu/Menu Button");
		Harness.Do("click UI Root/Menu/Drop Menu/Sound");
		Harness.Do("click UI Root/Menu/Drop Menu/Music");
		Assert.True(Harness.Active("UI Root/Menu/Drop Menu/Sound/Checkmark"));
		Assert.True(Harness.Active("UI Root/Menu/Drop Menu/Music/Checkmark"));
		Assert.True(MusicController.Main.Muted);

		// Restart saves PlayerPrefs and keeps the test's prefs folder, so the mute set before the
		// relaunch must still hold afterwards.
		Harness.Restart();
		Harness.Boot();
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active("UI Root/Menu/Menu Button"));
		Assert.True(MusicController.Main.Muted);
		Harness.Do("click UI Root/Menu/Menu Button");
		Assert.True(Harness.Active("UI Root/Menu/Drop Menu/Sound/Checkmark"));
		Harness.Do("click UI Root/Menu/Drop Menu/Help");
		Assert.True(Harness.Active("UI Root/Help/Page 1"));
		Assert.False(Harness.Active("UI Root/Menu/Drop Menu"));
		Harness.Do("click UI Root/Help/Close");
		Engine.Run(1f);
		Harness.Do("click UI Root/Menu/Menu Button");
		Harness.Do("click UI Root/Menu/Drop Menu/Exit");
		Harness.Until(() => Harness.Active("UI Root/Title/Play"));
		// Exit leaves the last "Drop-down Menu - Toggled" analytics event with a Toggle value of
		// "Hide".
		Assert.Equal("Hide", FlurryAgent.Events.FindLast(e => e.Key == "Drop-down Menu - Toggled").Value["Toggle"]);
	}

	[Fact]
	public void APanelStartsItsLevelAndTheFirstMovePaysALife()
	{
		ToMap(2);
		Tap(NODES + "Level 3");
		// Level 3 is not yet cleared, so the panel shows its first star goal with no star and no
		// first power-up slot.
		Assert.Equal(Master(3).StarGoals[0].ToString(), Harness.Text(PANEL + "/Star Target/Value"));
		Assert.False(Harness.Active(PANEL + "/Star 1"));
		Assert.False(Harness.Active(PANEL + "/Power-up 1"));
		Harness.Do("click " + PANEL + "/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Assert.Equal("Level 3", Harness.Text("UI Root/Level HUD/Level Title"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		Assert.Equal(5, SaveData.Lives);
		// The index i walks every slot in both directions: x is i / 2 % 8, y is i / 16, and even i
		// swipes right while odd i swipes down. For example, i = 19 swipes slot (1, 1) down. The
		// loop stops as soon as a life is spent, and 1.5 s per swipe lets the board settle.
		for (int i = 0; i < 128 && SaveData.Lives == 5; ++i)
		{
			Harness.Do("swipe " + i / 2 % 8 + " " + i / 16 + (i % 2 == 0 ? " right" : " down"));
			Engine.Run(1.5f);
		}
		// The first move costs exactly one of the five lives.
		Assert.Equal(4, SaveData.Lives);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PowerUpsShowByLevelAreBoughtWithCoinsAndPlayNeedsALifeAndTheEndNodeSaysToBeContinued()
	{
		Harness.Start();
		Harness.Boot();
		// The test starts with 25 credits. The purchase further down must leave 15, so one
		// power-up costs 10.
		SaveData.Credits = 25;
		Harness.Do("click UI Root/Title/Settings Button");
		Harness.Do("click UI Root/Settings/Unlock Levels");
		// With every level unlocked and level 16 at three stars, the marker stands at the End
		// node, which lies on the second page.
		SaveData.SaveStars(Master(16), 3);
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active(PAGE2 + "End"));

		// The marker at the end node puts the map on its last page.
		Engine.Run(2f);
		Assert.Equal(-640f, GameObject.Find("UI Root/Map/WorldMap").transform.localPosition.x, 1);
		Tap(PAGE2 + "End");
		Assert.True(Harness.Active("UI Root/ToBeContinuedPopup/Window"));

		// Three stars show the best score and two power-ups; one star the next goal and one.
		Tap(PAGE2 + "Level 16");
		Assert.Equal("1337", Harness.Text(PANEL + "/Star Target/Value"));
		Assert.True(Harness.Active(PANEL + "/Star 3"));
		Assert.True(Harness.Active(PANEL + "/Power-up 2"));
		Assert.False(Harness.Active(PANEL + "/Power-up 3"));
		Tap(PAGE2 + "Level 12");
		// Level 12's panel shows its second star goal and only one power-up slot.
		Assert.Equal(Master(12).StarGoals[1].ToString(), Harness.Text(PANEL + "/Star Target/Value"));
		Assert.False(Harness.Active(PANEL + "/Power-up 2"));

		Harness.Do("click " + PANEL + "/Power-up 1");
		Harness.Do("click UI Root/BuyPowerUpPopup/Window/ActionButton");
		Assert.Equal(15, SaveData.Credits);
		Assert.Equal("1", Harness.Text(PANEL + "/Power-up 1/Quantity"));

		// No lives: the lives popup opens instead of the level, and refills them for coins.
		SaveData.Lives = 0;
		Harness.Do("click " + PANEL + "/Play");
		Engine.Run(1f);
		Assert.Equal("No More Lives", Harness.Text("UI Root/Get More Lives/Title"));
		Assert.False(Harness.Active(PANEL));
		Harness.Do("click UI Root/Get More Lives/Buy Lives");
		Assert.Equal(5, SaveData.Lives);

		Tap(PAGE2 + "Level 12");
		Harness.Do("click " + PANEL + "/Play");
		Harness.Until(() => Harness.Active("UI Root/Level HUD/Power Ups/Hammer/Owned/Qty"));
		Assert.Equal("Level 12", Harness.Text("UI Root/Level HUD/Level Title"));
		// Entering level 12 gives the one bought hammer plus TutorialInfo.Main.FreeItems, and the
		// HUD count shows that same total.
		Assert.Equal(1 + TutorialInfo.Main.FreeItems, SaveData.GetPowerUpInventory("pu_game_hammer"));
		Assert.Equal(SaveData.GetPowerUpInventory("pu_game_hammer").ToString(), Harness.Text("UI Root/Level HUD/Power Ups/Hammer/Owned/Qty"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ANodeOpensWhenAnyPrerequisiteIsClearedOrMissingAndTapsEndingADragAreIgnored()
	{
		ToMap(2);
		// At this point only levels 1 and 2 are cleared. Level 5 opens because level 99 does not
		// exist. Level 6 opens because level 1 is cleared. Level 7 stays locked because levels 5
		// and 6 are neither cleared nor missing. Level 8 opens because level 0 does not exist.
		Reconfigure("Level 5", 4, 99);
		Reconfigure("Level 6", 5, 1);
		Reconfigure("Level 7", 5, 6);
		Reconfigure("Level 8", 0);
		// One frame lets the nodes act on their configure flag before the states are read.
		Engine.Frame();
		Assert.Equal(MapNode.NodeState.Available, Node(NODES + "Level 5").Node_State);
		Assert.Equal(MapNode.NodeState.Available, Node(NODES + "Level 6").Node_State);
		Assert.Equal(MapNode.NodeState.Locked, Node(NODES + "Level 7").Node_State);
		Assert.Equal(MapNode.NodeState.Available, Node(NODES + "Level 8").Node_State);

		// A drag distance equal to the threshold makes the click on level 3, which is available,
		// open no panel.
		MapBoardInput.TouchPanel.MapDragDistance = MapBoardInput.NODE_DRAG_THRESHOLD;
		Harness.Do("click " + NODES + "Level 3/Node(Clone)");
		Assert.False(Harness.Active(PANEL));
	}

	/// <summary>
	/// A launch with levels 1..cleared cleared (level n with n stars, at most 3), then Play.
	/// </summary>
	static void ToMap(int cleared)
	{
		// Each cleared level n gets a score of 2000 + n and min(n, 3) stars before Play is
		// clicked.
		Harness.Start();
		Harness.Boot();
		for (int level = 1; level <= cleared; ++level)
		{
			SaveData.SaveScore(Master(level), 2000 + level);
			SaveData.SaveStars(Master(level), Mathf.Min(level, 3));
		}
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active(NODES + "Level 1"));
		Engine.Run(0.5f);
	}

	static void Tap(string node)
	{
		// The node's tap is sent to its "Node(Clone)" child.
		Harness.Do("tap " + node + "/Node(Clone)");
	}

	static MapNode Node(string path)
	{
		return GameObject.Find(path).GetComponent<MapNode>();
	}

	static void Reconfigure(string name, params int[] prerequisites)
	{
		// Setting configure asks the node to apply the new prerequisites; the next frame shows the
		// result.
		MapNode node = Node(NODES + name);
		node.levelPrerequisites = prerequisites;
		node.configure = true;
	}

	static PuzzleData Master(int level)
	{
		return PuzzlePackageManager.GetPackageByName("Master").GetLevelData(level);
	}
}

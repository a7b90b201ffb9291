/*
 * Tests the game's package downloads, progress sync and play log against a GameServer running
 * inside the test process. Serve starts that server under the test's prefs folder and points
 * GAME_SERVER_URL at its address. Publish writes package files into the server's packages folder,
 * built from the bundled Master JSON, with a chosen name, expiration, level-1 goals and
 * modification time. The tests then boot or restart through Harness and check which package is
 * current, which downloads are cached in temporaryCachePath, and whether plays and sessions stay
 * in prefs or reach the server's progress folder. Dispose stops the server after each test.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Package updates, save and sync, event packages and the play log, against
/// the server stand-in started in-process.
/// </summary>
public class ServerTests : IDisposable
{
	const string NODE = "UI Root/Map/WorldMap/Map 1(Clone)/Board/Nodes/Level 1";
	/// <summary>
	/// The server is set only by Serve; tests that never call it leave it null, which Dispose
	/// checks.
	/// </summary>
	GameServer server;

	[Fact]
	public void TitleDownloadsANewerMasterAndTheMapUsesIt()
	{
		Harness.Start();
		Serve();
		// This Master is newer than the built-in one, and 8 << 20 = 8,388,608 spaces of padding
		// make the file large. The test then waits to see the "UPDATING... " progress text before
		// "FINISHED!".
		Publish("Master", "", DateTime.UtcNow.AddHours(-1), 1000, 8 << 20);
		Program.Boot();
		Harness.Until(() => Harness.Active("UI Root/Title/Download") && Harness.Text("UI Root/Title/Download").StartsWith("UPDATING... "));
		Harness.Until(() => Harness.Text("UI Root/Title/Download") == "FINISHED!");
		Harness.Until(() => Harness.Active("UI Root/Title/Play"));
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		PuzzlePackage package = GameObject.Find(NODE).GetComponentInParent<MapPage>().package;
		Assert.True(package.isAssetBundle);
		// A first goal of 1000 rather than the default 1500 shows that the map reads the
		// downloaded package.
		Assert.Equal(1000, package.GetLevelData(1).StarGoals[0]);

		// Relaunched, online and then offline: no new download, the downloaded package stays.
		string cached = Path.Combine(Application.temporaryCachePath, "Master.unity3d");
		DateTime written = File.GetLastWriteTimeUtc(cached);
		// The first relaunch has the server reachable and the second does not. Both must keep the
		// downloaded goal without writing the cached file again, which the unchanged write time
		// below confirms.
		foreach (string url in new[] { server.Url, "http://127.0.0.1:9/" })
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
			Harness.Restart();
			Harness.Boot();
			Assert.Equal(1000, SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.GetLevelData(1).StarGoals[0]);
		}
		Assert.Equal(written, File.GetLastWriteTimeUtc(cached));
	}

	[Fact]
	public void AWonLevelIsSentAndFetchedBackAfterAReset()
	{
		Harness.Start();
		Serve();
		// Event1 expires ten days from now and was modified an hour ago.
		Publish("Event1", Day(10), DateTime.UtcNow.AddHours(-1));
		Harness.Boot();
		int score = Win();
		// Once the play log in prefs is empty, the win has been sent.
		Harness.Until(() => UpdateProgressData.LoadFromPrefs().plays.Count == 0);
		// A win of the event's level 1, as another device would log it.
		LoggingManager.Instance.StartPlay(EventLevel1());
		LoggingManager.Instance.EndPlay(700, 1, UpdateProgressData.PlayOutcome.Won, 5, 0);
		LoggingManager.Instance.SendLogData();
		Harness.Until(() => UpdateProgressData.LoadFromPrefs().plays.Count == 0);

		// After the relaunch the score is still read from the save. Reset Progress zeroes it, and
		// the Facebook button fetches both the master and the event results back from the server.
		Harness.Restart();
		Harness.Boot();
		Assert.Equal(score, SaveData.GetScore(Level1()));
		Harness.Do("click UI Root/Title/Settings Button");
		Harness.Do("click UI Root/Settings/Reset Progress");
		Harness.Do("click UI Root/Reset Progress/Yes");
		Assert.Equal(0, SaveData.GetScore(Level1()));
		Harness.Do("click UI Root/Title/Facebook");
		Harness.Until(() => SaveData.GetScore(Level1()) == score);
		Assert.Equal(3, SaveData.GetStars(Level1()));
		Assert.Equal(700, SaveData.GetScore(EventLevel1()));
	}

	[Fact]
	public void ThePlayLogIsKeptOfflineThenSentAndCleared()
	{
		Harness.Start();
		Harness.Boot();
		Win();
		// No Serve has been called here, so the won play stays in the prefs log along with its
		// combos.
		Assert.Equal("won", UpdateProgressData.LoadFromPrefs().plays.Single().outcome);
		Assert.NotEmpty(UpdateProgressData.LoadFromPrefs().plays.Single().combos);
		// A play quit before any move is logged with no combos.
		Harness.Do("tap " + NODE + "/Node(Clone)");
		Harness.Do("click UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		Harness.Do("click UI Root/Level HUD/Map Menu/Menu Button");
		Harness.Do("click UI Root/Level HUD/Map Menu/Drop Menu/Options Button");
		Harness.Do("click UI Root/Options Panel/Quit Button");
		Assert.Empty(UpdateProgressData.LoadFromPrefs().plays[1].combos);
		Harness.Do("click UI Root/Results Panel/Fail/Map Button");
		Harness.Until(() => Application.loadedLevelName == "Overworld");

		// Back with the server up: the previous session is logged, and the map sends it all.
		Serve();
		Harness.Restart();
		Harness.Boot();
		// The relaunch logs the previous session: two boards played (the win and the quit) and one
		// completed.
		UpdateProgressData.SessionData session = UpdateProgressData.LoadFromPrefs().sessions.Single();
		Assert.Equal(2, session.boardsPlayed);
		Assert.Equal(1, session.levelsCompleted);
		Harness.Do("click UI Root/Title/Play");
		// Clicking Play on the title sends the log. The sessions then empty, and the server stores
		// a single file holding both plays in order and one session.
		Harness.Until(() => UpdateProgressData.LoadFromPrefs().sessions.Count == 0);
		JObject stored = JObject.Parse(File.ReadAllText(Directory.GetFiles(server.ProgressFolder).Single()));
		Assert.Equal(new[] { "won", "quit" }, stored["plays"].Select(play => (string)play["outcome"]));
		Assert.Single(stored["sessions"]);

		// That session, with no play, is logged with none.
		Harness.Restart();
		Harness.Boot();
		// The session between the last two launches had no play, so it is logged with zero boards.
		Assert.Equal(0, UpdateProgressData.LoadFromPrefs().sessions.Single().boardsPlayed);
	}

	[Fact]
	public void AnEventPackageIsCurrentWhileUnexpired()
	{
		Harness.Start();
		// Before Boot there is no event package.
		Assert.Null(PuzzlePackageManager.Instance.CurrentEventPackage);
		Serve();
		Publish("Event1", Day(10), DateTime.UtcNow.AddHours(-1));
		Publish("Event3", Day(30), DateTime.UtcNow.AddHours(-1));
		Program.Boot();
		// A second check while the list is on its way is not run twice.
		PuzzlePackageManager.Instance.CheckAllPackages();
		PuzzlePackage current = null;
		Harness.Until(() => (current = PuzzlePackageManager.Instance.CurrentEventPackage) != null);
		// Event1, which expires in ten days, is current rather than Event3, which expires in
		// thirty.
		Assert.Equal("Event1", current.name);
		Assert.True(current.isAssetBundle);

		// A newer version says it has expired: the other event is current.
		Publish("Event1", Day(-1), DateTime.UtcNow.AddDays(1));
		Publish("Event2", Day(20), DateTime.UtcNow.AddHours(-1));
		Harness.Restart();
		Harness.Boot();
		Harness.Until(() => (current = PuzzlePackageManager.Instance.CurrentEventPackage) != null);
		Assert.Equal("Event2", current.name);

		// Then one that the game has no manifest of, only its download.
		Publish("Event2", Day(-1), DateTime.UtcNow.AddDays(1));
		Harness.Restart();
		Harness.Boot();
		Harness.Until(() => (current = PuzzlePackageManager.Instance.CurrentEventPackage) != null);
		Assert.Equal("Event3", current.name);
	}

	[Fact]
	public void SoonestEventWinsAndOlderServerFilesAreNotDownloaded()
	{
		Harness.Start();
		Serve();
		// The server's Master is older than the game's own, so it is never downloaded: the current
		// package is not an asset bundle and no Master.unity3d is cached.
		Publish("Master", "", new DateTime(2013, 1, 1, 0, 0, 0, DateTimeKind.Utc), 1000);
		Publish("Event1", "", DateTime.UtcNow.AddHours(-1));
		Publish("Event2", Day(1), DateTime.UtcNow.AddHours(-1));
		Harness.Boot();
		Assert.False(SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.isAssetBundle);
		PuzzlePackage current = null;
		Harness.Until(() => (current = PuzzlePackageManager.Instance.CurrentEventPackage) != null);
		Assert.Equal("Event2", current.name);
		Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "Master.unity3d")));

		// Relaunched: the downloads are newer than the server's files, so none is fetched again.
		string cached = Path.Combine(Application.temporaryCachePath, "Event1.unity3d");
		// Event1's download is newer than the server's file, so its write time must not change
		// across the relaunch.
		DateTime written = File.GetLastWriteTimeUtc(cached);
		Harness.Restart();
		Harness.Boot();
		Harness.Until(() => PuzzlePackageManager.Instance.CurrentEventPackage != null);
		Assert.Equal(written, File.GetLastWriteTimeUtc(cached));
	}

	[Fact]
	public void AFailedRequestKeepsTheLogAndLeavesTheTitlePlayable()
	{
		Harness.Start();
		Serve();
		// Requests go to a path under the server that it does not serve, so sending fails.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url + "missing/");
		Harness.Boot();
		LoggingManager.Instance.StartPlay(Level1());
		LoggingManager.Instance.EndPlay(100, 0, UpdateProgressData.PlayOutcome.Lost, 5, 0);
		// The value stays null until SendLogData reports back through the callback. False means
		// the send failed; the lost play must then remain in prefs and the server must hold no
		// progress file.
		bool? sent = null;
		LoggingManager.Instance.SendLogData(success => sent = success);
		Harness.Until(() => sent != null);
		Assert.False(sent.Value);
		Assert.Equal("lost", UpdateProgressData.LoadFromPrefs().plays.Single().outcome);
		Assert.Empty(Directory.GetFiles(server.ProgressFolder));
	}

	public void Dispose()
	{
		if (server != null)
			server.Stop();
	}

	// ---- helpers ----

	void Serve()
	{
		server = new GameServer();
		server.Start(0, Path.Combine(Harness.PrefsDir, "server"));
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
	}

	static string Day(int days)
	{
		// Builds a UTC time some days from now in the expiration format; a negative count gives a
		// time that has already passed.
		return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-ddTHH:mm:ssZ");
	}

	static PuzzleData Level1()
	{
		return PuzzlePackageManager.GetPackageByName("Master").GetLevelData(1);
	}

	static PuzzleData EventLevel1()
	{
		Harness.Until(() => PuzzlePackageManager.Instance.CurrentEventPackage != null);
		return PuzzlePackageManager.Instance.CurrentEventPackage.GetLevelData(1);
	}

	// <name>.unity3d on the server: Master's pages and levels under that name, modified then.
	void Publish(string name, string expiration, DateTime modified, int goal = 1500, int padding = 0)
	{
		Resources.Load("Master/Master");
		string root = Path.Combine(Resources.Root, "Master");
		JObject assets = new JObject();
		JObject package = JObject.Parse(File.ReadAllText(Path.Combine(root, "Master.json")));
		package["name"] = name;
		package["components"][0]["fields"]["expiration"] = expiration;
		package["components"][0]["fields"]["PuzzleDataList"][0]["StarGoals"] = new JArray(goal, goal * 2, goal * 3);
		// The renamed package is stored under its new name. Every other JSON file is added under
		// its file name, with its "@Master/Master" references rewritten to point at the new name.
		assets[name] = package;
		foreach (string file in Directory.GetFiles(root, "*.json", SearchOption.AllDirectories).Where(f => !f.EndsWith("Master.json")))
			assets[Path.GetFileNameWithoutExtension(file)] = JObject.Parse(File.ReadAllText(file).Replace("\"@Master/Master\"", "\"@" + name + "\""));
		string path = Path.Combine(server.PackagesFolder, name + ".unity3d");
		// The file holds JSON with mainAsset, mainType and assets, followed by the padding. Its
		// write time is then set to the given modification time, which the tests compare against.
		File.WriteAllText(path, new JObject { ["mainAsset"] = name, ["mainType"] = "PuzzlePackage", ["assets"] = assets }.ToString() + new string(' ', padding));
		File.SetLastWriteTimeUtc(path, modified);
	}

	// From the title: level 1 from the map, lines of three until the results, back to the map.
	static int Win()
	{
		// Plays level 1 with at most 40 moves of 1.5 s each until the results show. It reads the
		// score and leaves through the success panel, so it relies on the level being won.
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active(NODE));
		Harness.Do("tap " + NODE + "/Node(Clone)");
		Harness.Do("click UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		for (int i = 0; i < 40 && !Harness.Active("UI Root/Results Panel"); ++i)
		{
			Move();
			Engine.Run(1.5f);
		}
		int score = int.Parse(Harness.Text("UI Root/Results Panel/Score"));
		Harness.Do("click UI Root/Results Panel/Success/Map Button");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		return score;
	}

	static void Move()
	{
		// Reads the board from its text dump and takes the board's size from the first row's
		// length. It scans from the bottom row up and tries a right and a down swap at each slot,
		// then swipes the first swap that makes a line at either cell. If no swap qualifies,
		// nothing is swiped.
		string[] rows = M3Board.Main.Dump().Split('\n');
		int size = rows[0].Length;
		for (int y = size - 1; y >= 0; --y)
			for (int x = 0; x < size; ++x)
				for (int d = 0; d < 2; ++d)
				{
					int x2 = x + 1 - d, y2 = y + d;
					if (x2 >= size || y2 >= size)
						continue;
					// Each try swaps in a fresh copy of the rows, so earlier trial swaps never
					// pile up.
					char[][] grid = rows.Take(size).Select(r => r.ToCharArray()).ToArray();
					(grid[y][x], grid[y2][x2]) = (grid[y2][x2], grid[y][x]);
					if (Line(grid, x, y) || Line(grid, x2, y2))
					{
						Harness.Do("swipe " + x + " " + y + (d == 0 ? " right" : " down"));
						return;
					}
				}
	}

	/// <summary>
	/// Counts equal pieces outward from the cell in each direction. For example, a piece with one
	/// match to its left and one to its right gives 1 + 1 = 2, which is a line of three. Bounds are
	/// checked against the row count, so the grid must be square.
	/// </summary>
	static bool Line(char[][] grid, int x, int y)
	{
		char piece = grid[y][x];
		Func<int, int, int> run = (dx, dy) =>
		{
			int n = 1;
			while (x + n * dx >= 0 && y + n * dy >= 0 && x + n * dx < grid.Length && y + n * dy < grid.Length && grid[y + n * dy][x + n * dx] == piece)
				++n;
			return n - 1;
		};
		// Only pieces listed in "afgorw" can make a line.
		return "afgorw".IndexOf(piece) >= 0 && (run(1, 0) + run(-1, 0) >= 2 || run(0, 1) + run(0, -1) >= 2);
	}
}

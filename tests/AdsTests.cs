using System;
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>
/// Ads, the lives-full notification, analytics events and the session log, and the review
/// prompt, through their stand-ins.
/// </summary>
public class AdsTests
{
	[Fact]
	public void AdsWaitForTheThirdLaunchWhichBothManagersCount()
	{
		Start();
		Harness.Boot();
		Assert.Equal(new[] { "LoadAd Bottom", "LoadAd Top" }, Take(BannerView.Calls));
		Assert.Equal(new[] { "requestInterstital" }, Take(AdMob.Calls));
		Assert.Equal(new[] { "cacheInterstitial WorldMap" }, CBExternal.Calls);
		Assert.Equal(DateTime.Today.ToString("MM/dd/yyyy"), PlayerPrefs.GetString("Chartboost_InstallDate"));
		Assert.Equal(2, PlayerPrefs.GetInt("Chartboost_LaunchCount"));

		// Install day, launch count 2: the bottom banner only; full lives, so no notification.
		ToMap();
		Assert.Equal(new[] { "Show Bottom", "Hide Top" }, Take(BannerView.Calls));
		Assert.Empty(AdMob.Calls);
		Assert.Empty(EtceteraAndroid.Scheduled);
		ToTitle();
		Assert.Equal(new[] { "Hide Bottom", "Hide Top" }, Take(BannerView.Calls));
		ToMap();
		Assert.Empty(AdMob.Calls);
		Assert.Equal(2, PlayerPrefs.GetInt("Chartboost_LaunchCount"));

		// The second launch counts 4: each map visit shows the interstitial and requests the next.
		Harness.Restart();
		Harness.Boot();
		Take(AdMob.Calls);
		ToMap();
		Assert.Equal(4, PlayerPrefs.GetInt("Chartboost_LaunchCount"));
		Assert.Equal(new[] { "displayInterstital", "requestInterstital" }, Take(AdMob.Calls));
	}

	[Fact]
	public void ADayAfterInstallAdsShowAtOnceUntilAPurchase()
	{
		Start();
		PlayerPrefs.SetString("Chartboost_InstallDate", DateTime.Today.AddDays(-1).ToString("MM/dd/yyyy"));
		PlayerPrefs.Save();
		Harness.Boot();
		ToMap();
		Assert.Equal(new[] { "requestInterstital", "displayInterstital", "requestInterstital" }, Take(AdMob.Calls));

		// An unpaid purchase leaves the ads on; a paid one stops the banner and interstitial.
		Buy();
		ToTitle();
		ToMap();
		Assert.Equal(new[] { "displayInterstital", "requestInterstital" }, Take(AdMob.Calls));
		GoogleIAB.SetPaidForTest(true);
		Buy();
		ToTitle();
		Take(BannerView.Calls);
		ToMap();
		Assert.Empty(AdMob.Calls);
		Assert.Equal(new[] { "Hide Top" }, BannerView.Calls);
	}

	[Fact]
	public void LivesFullNotificationIsScheduledOnTheMapReplacedAndCancelledWhenTurnedOff()
	{
		Start();
		PlayerPrefs.SetInt("playerLives", 3);
		PlayerPrefs.SetString("nextLife", DateTime.Now.AddMinutes(10).ToString("MM/dd/yyyy HH:mm:ss"));
		PlayerPrefs.Save();
		Harness.Boot();
		ToMap();
		EtceteraAndroid.Notification first = Assert.Single(EtceteraAndroid.Scheduled);
		Assert.Equal(2 * 1200, first.secondsFromNow);
		Assert.Equal("Your Lives are full again!", first.subtitle);

		// After a relaunch the pending one is cancelled by its saved id and a new one takes its place.
		Harness.Restart();
		Harness.Boot();
		ToMap();
		Assert.NotEqual(first.id, Assert.Single(EtceteraAndroid.Scheduled).id);

		// Off in the title's settings cancels it, and the map schedules none.
		ToTitle();
		Harness.Do("click UI Root/Title/Settings Button");
		Harness.Do("click UI Root/Settings/Notifications");
		Assert.Empty(EtceteraAndroid.Scheduled);
		Harness.Do("click UI Root/Settings/Close");
		ToMap();
		Assert.Empty(EtceteraAndroid.Scheduled);

		// On again from the lives popup's bell: the next map visit schedules it.
		Harness.Do("click UI Root/Lives");
		Harness.Do("click UI Root/Get More Lives/Notifications");
		Engine.Frame();
		Assert.Equal("icon_bell", GameObject.Find("UI Root/Get More Lives/Notifications").GetComponent<UISprite>().spriteName);
		Harness.Do("click UI Root/Get More Lives/Close");
		ToTitle();
		ToMap();
		Assert.Single(EtceteraAndroid.Scheduled);
	}

	[Fact]
	public void EventsAreReportedAndThePreviousSessionIsLoggedAndKeptWhileTheServerIsAway()
	{
		Start();
		PlayerPrefs.SetString("LastSessionStartTime", "2024-01-01 10:00:00");
		PlayerPrefs.SetString("LastSessionEndTime", "2024-01-01 10:03:20");
		PlayerPrefs.Save();
		Harness.Boot();
		UpdateProgressData.SessionData session = Assert.Single(UpdateProgressData.LoadFromPrefs().sessions);
		Assert.Equal("2024-01-01 10:00:00", session.start);
		Assert.Equal(200, session.duration);
		Assert.NotEqual("2024-01-01 10:00:00", PlayerPrefs.GetString("LastSessionStartTime"));

		Harness.Do("click UI Root/Title/Settings Button");
		Harness.Do("click UI Root/Settings/Notifications");
		Harness.Do("click UI Root/Settings/Close");
		ToMap();
		Assert.Single(UpdateProgressData.LoadFromPrefs().sessions);
		Assert.Equal(new[] { "Title Screen - Game Launched", "Title Screen - Settings Clicked", "Title Screen - Settings - Notifications Toggled",
			"Title Screen - Settings - Settings Closed", "Title Screen - Play Clicked" }, FlurryAgent.Events.Select(e => e.Key));
		Assert.Equal("Disabled", FlurryAgent.Events[2].Value["Toggle"]);
	}

	[Fact]
	public void TheTenthThreeStarWinAsksForAReviewOnTheWayToTheMapOncePerVersion()
	{
		Start();
		PlayerPrefs.SetInt("ThreeStarWinCount" + GameInfo.Version, 8);
		int[] goals = { 1000, 2000, 3000 };
		SaveData.CheckAndCountVictory(2999, goals);
		SaveData.CheckAndCountVictory(3000, goals);
		SaveData.CheckAndAskForReview();
		Assert.Empty(EtceteraAndroid.ReviewRequests);
		Assert.Equal(9, PlayerPrefs.GetInt("ThreeStarWinCount" + GameInfo.Version));

		// The player wins level 1 (its bonus cascade makes three stars): the way back asks.
		Harness.Boot();
		ToMap();
		Harness.Do("click UI Root/Map/WorldMap/Map 1(Clone)/Board/Nodes/Level 1/Node(Clone)");
		Harness.Do("click UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Assert.Equal("Hide Top", BannerView.Calls.Last());
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Success") || Move(), 120f);
		Assert.Equal(new[] { "Show Bottom", "Hide Top" }, BannerView.Calls.Skip(BannerView.Calls.Count - 2));
		Harness.Do("click UI Root/Results Panel/Success/Map Button");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		Assert.Single(EtceteraAndroid.ReviewRequests);

		// Asked once for this version; the count stops at 10.
		SaveData.CheckAndCountVictory(3000, goals);
		SaveData.CheckAndAskForReview();
		Assert.Single(EtceteraAndroid.ReviewRequests);
		Assert.Equal(10, PlayerPrefs.GetInt("ThreeStarWinCount" + GameInfo.Version));
	}

	/// <summary>
	/// Harness.Start, and the lives a new process holds (none before the save is read): a test
	/// after one with full lives would otherwise boot a fresh install with none.
	/// </summary>
	static void Start()
	{
		Harness.Start();
		typeof(SaveData).GetField("mLives", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
	}

	static string[] Take(List<string> calls)
	{
		string[] taken = calls.ToArray();
		calls.Clear();
		return taken;
	}

	static void ToMap()
	{
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		Engine.Run(0.5f);
	}

	static void ToTitle()
	{
		Harness.Do("click UI Root/Menu/Menu Button");
		Harness.Do("click UI Root/Menu/Drop Menu/Exit");
		Harness.Until(() => Harness.Active("UI Root/Title/Play"));
	}

	static void Buy()
	{
		Harness.Do("click UI Root/Coins");
		Harness.Do("click UI Root/BuyCoinsPopup/Window/Pack1Button");
		Harness.Do("click UI Root/BuyCoinsPopup/Window/CloseButton");
	}

	/// <summary>
	/// A player's move: swaps the first two neighbours that line up three, if any, and lets a
	/// second of play pass; false, so the wait goes on.
	/// </summary>
	static bool Move()
	{
		string[] rows = M3Board.Main.Dump().Split('\n');
		for (int y = 0; y < 8; ++y)
			for (int x = 0; x < 8; ++x)
				for (int d = 0; d < 2; ++d)
				{
					int x2 = x + 1 - d, y2 = y + d;
					if (y2 > 7 || x2 > 7 || !char.IsLower(rows[y][x]) || !char.IsLower(rows[y2][x2]))
						continue;
					char[][] grid = rows.Take(8).Select(r => r.ToCharArray()).ToArray();
					grid[y][x] = rows[y2][x2];
					grid[y2][x2] = rows[y][x];
					if (Line(grid, x, y) || Line(grid, x2, y2))
					{
						Harness.Do("swipe " + x + " " + y + (d == 0 ? " right" : " down"));
						Engine.Run(1f);
						return false;
					}
				}
		Engine.Run(1f);
		return false;
	}

	static bool Line(char[][] grid, int x, int y)
	{
		Func<int, int, int> run = (dx, dy) =>
		{
			int n = 0;
			for (int xx = x + dx, yy = y + dy; xx >= 0 && yy >= 0 && xx < 8 && yy < 8 && grid[yy][xx] == grid[y][x]; xx += dx, yy += dy)
				n++;
			return n;
		};
		return run(1, 0) + run(-1, 0) >= 2 || run(0, 1) + run(0, -1) >= 2;
	}
}

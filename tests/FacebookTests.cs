using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Facebook;
using UnityEngine;
using Xunit;
using State = FacebookManager.FacebookState;

/// <summary>
/// Facebook through the stand-in, with the shipped example settings (two friends with
/// level 1 scores, a gift of a life from Alex and an ask for one from Jo).
/// </summary>
public class FacebookTests
{
	const string CELL_BUTTON = "UI Root/FacebookRequestsPopup/List/Grid/FacebookRequestCell(Clone)/Button";
	const string LEVEL_1 = "UI Root/Map/WorldMap/Map 1(Clone)/Board/Nodes/Level 1/Node(Clone)";
	const string GIFT_BUTTON = "UI Root/LeaderboardPanel(Clone)/Panel/Grid/LeaderboardCell(Clone)/GiftButton";

	static FacebookManager Facebook { get { return FacebookManager.Instance; } }
	static PuzzleData Level1 { get { return PuzzlePackageManager.GetPackageByName("Master").GetLevelData(1); } }

	[Fact]
	public void ConnectAcceptAGiftSendOneBackRefreshAskAndShare()
	{
		Start();
		SaveData.SaveScore(Level1, 900);
		SaveData.Lives = 4;

		// Connecting hides the button and sends the local progress.
		Harness.Do("click UI Root/Title/Facebook");
		Harness.Until(() => Facebook.State == State.ReadyAndIdle);
		Engine.Frame();
		Assert.False(Harness.Active("UI Root/Title/Facebook"));
		Assert.Contains(UpdateProgressData.LoadFromPrefs().plays, p => p.level == 1 && p.score == 900);

		// On the map: the player's picture, and the new requests open the popup by themselves.
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Harness.Active("UI Root/Facebook Requests/Count") && Harness.Active("UI Root/Map/WorldMap/PlayerMarker/Picture"));
		Assert.Equal("2", Harness.Text("UI Root/Facebook Requests/Count"));
		Harness.Do("click " + CELL_BUTTON);
		Harness.Until(() => SaveData.Lives == 5);
		Assert.Equal("Send", Harness.Text(CELL_BUTTON + "/Label"));
		Harness.Do("click " + CELL_BUTTON);
		Harness.Until(() => FB.SentRequests.Count == 1);
		Assert.Equal(new[] { "1000003" }, FB.SentRequests[0].To);
		Assert.Equal("RECEIVED_LIFE", FB.SentRequests[0].Data);
		Harness.Do("click UI Root/FacebookRequestsPopup/CloseButton");

		// A refresh spins until the answers come; the answered requests stay gone.
		Harness.Do("click UI Root/Facebook Refresh/Background");
		Assert.Equal(State.Syncing, Facebook.State);
		Harness.Until(() => Facebook.State == State.ReadyAndIdle);
		Engine.Frame();
		Assert.Empty(Facebook.AppRequests);
		Assert.False(Harness.Active("UI Root/Facebook Requests/Count"));

		Harness.Do("click UI Root/Lives");
		Harness.Do("click UI Root/Get More Lives/Ask Friends");
		Harness.Until(() => FB.SentRequests.Count == 2);
		Assert.Equal(new[] { "1000002", "1000003", "1000004" }, FB.SentRequests[1].To);
		Assert.Equal("REQUESTING_LIFE", FB.SentRequests[1].Data);
		Harness.Do("click UI Root/Get More Lives/Close");

		// A three-star best score offers the share.
		OpenLevel1();
		Harness.Do("click UI Root/LocationPanel/Panel/Play");
		Harness.Until(() => Harness.Active("UI Root/Crisis Panel/Play Button"));
		Harness.Do("click UI Root/Crisis Panel/Play Button");
		GameObject.Find("UI Root/Level HUD").GetComponent<ObjectiveController>().ScorePoints(5000);
		Harness.Do("send UI Root/Level HUD PassLevel");
		Harness.Until(() => Harness.Active("UI Root/Results Panel/Share Button"));
		Harness.Do("click UI Root/Results Panel/Share Button");
		Harness.Until(() => FB.Shares.Count == 1);
		Assert.Equal("I just scored 5000 on level 1!", FB.Shares[0]);
	}

	[Fact]
	public void ALeaderboardGiftGoesOncePerDayToEachFriend()
	{
		Start();
		// A gift to Jo two days ago does not count.
		PlayerPrefs.SetString("LeaderboardGiftUser_1000003", System.DateTime.Now.AddDays(-2).ToString());
		SaveData.SaveScore(Level1, 6000);
		ConnectAndOpenTheMap();
		Harness.Do("click UI Root/FacebookRequestsPopup/CloseButton");

		// Rows by score; the player's own row has no gift button.
		OpenLevel1();
		Assert.Equal(new[] { "Jo Friend", "Sam Player", "Alex Friend" }, Rows().Select(c => c.nameLabel.text));
		Assert.Equal(new[] { true, false, true }, Rows().Select(c => c.giftButton.activeSelf));
		Harness.Do("click " + GIFT_BUTTON);
		Harness.Until(() => FB.SentRequests.Count == 1);
		Assert.Equal(new[] { "1000003" }, FB.SentRequests[0].To);
		Assert.Equal("RECEIVED_LIFE", FB.SentRequests[0].Data);
		Assert.False(Rows()[0].giftButton.activeSelf);

		// Reopened, and after a restart, Jo gets no second gift today; Alex still can.
		Harness.Do("click UI Root/LocationPanel/Panel/Close");
		OpenLevel1();
		Assert.Equal(new[] { false, false, true }, Rows().Select(c => c.giftButton.activeSelf));
		Relaunch();
		OpenLevel1();
		Assert.Equal(new[] { false, false, true }, Rows().Select(c => c.giftButton.activeSelf));
	}

	[Fact]
	public void WithoutASettingsFileOrAPlayerOrANetworkThereIsNoFacebook()
	{
		// No readable settings: nothing Facebook shows.
		Start("");
		Assert.Equal(State.FacebookDisabled, Facebook.State);
		Assert.False(Harness.Active("UI Root/Title/Facebook"));
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Application.loadedLevelName == "Overworld");
		Harness.Do("click UI Root/Lives");
		Assert.False(Harness.Active("UI Root/Facebook Refresh/Background"));
		Assert.False(Harness.Active("UI Root/Facebook Requests/Button"));
		Assert.False(Harness.Active("UI Root/Get More Lives/Ask Friends"));

		// A failed login leaves the button for another try and sends no progress.
		Start("{}");
		SaveData.SaveScore(Level1, 900);
		Harness.Do("click UI Root/Title/Facebook");
		Harness.Until(() => Harness.Active("UI Root/Title/Facebook"));
		Assert.Equal(State.NotAuthorized, Facebook.State);
		Assert.Empty((UpdateProgressData.LoadFromPrefs() ?? new UpdateProgressData()).plays);

		// Offline the button hides.
		Application.internetReachability = NetworkReachability.NotReachable;
		Engine.Frame();
		Assert.False(Harness.Active("UI Root/Title/Facebook"));
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		System.Environment.SetEnvironmentVariable("GAME_FACEBOOK_FILE", null);
	}

	[Fact]
	public void RequestsOpenByThemselvesOncePerNewBatchAndAGoneGiftGivesNoLife()
	{
		Start(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "facebook.json")));
		SaveData.Lives = 4;
		ConnectAndOpenTheMap();
		Harness.Until(() => Harness.Active(CELL_BUTTON));
		Harness.Do("click UI Root/FacebookRequestsPopup/CloseButton");
		Relaunch();
		Engine.Frame();
		Assert.False(Harness.Active(CELL_BUTTON));

		// A newer request opens it again.
		string file = Path.Combine(Harness.PrefsDir, "facebook.json");
		JObject settings = JObject.Parse(File.ReadAllText(file));
		((JArray)settings["appRequests"]).Add(new JObject { { "id", "2000003" }, { "from", "1000004" }, { "data", "RECEIVED_LIFE" }, { "createdTime", "2014-06-01T08:00:00+0000" } });
		File.WriteAllText(file, settings.ToString());
		Relaunch();
		Harness.Until(() => Harness.Active(CELL_BUTTON));

		// A gift already taken elsewhere cannot be deleted: no life, the button stays.
		PlayerPrefs.SetString("FacebookSDK_DeletedRequests", "2000001");
		Harness.Do("click " + CELL_BUTTON);
		Engine.Run(0.5f);
		Assert.Equal(4, SaveData.Lives);
		Assert.Equal("Accept", Harness.Text(CELL_BUTTON + "/Label"));
		Assert.Equal(3, Facebook.AppRequests.Count);
	}

	static void ConnectAndOpenTheMap()
	{
		if (Harness.Active("UI Root/Title/Facebook"))
			Harness.Do("click UI Root/Title/Facebook");
		Harness.Until(() => Facebook.State == State.ReadyAndIdle);
		Harness.Do("click UI Root/Title/Play");
		Harness.Until(() => Facebook.State == State.ReadyAndIdle && Application.loadedLevelName == "Overworld");
	}

	static void Relaunch()
	{
		Harness.Restart();
		Start(restart: true);
		ConnectAndOpenTheMap();
	}

	static void OpenLevel1()
	{
		// Taps are ignored while the map still moves.
		Harness.Until(() => Program.Execute("tap " + LEVEL_1) && Harness.Active("UI Root/LocationPanel/Panel/Play"));
		Harness.Until(() => Rows().Length > 0);
	}

	static LeaderboardCell[] Rows()
	{
		return GameObject.Find("UI Root/LeaderboardPanel(Clone)/Panel/Grid").GetComponentsInChildren<LeaderboardCell>();
	}

	/// <summary>
	/// Boots with the shipped settings, or these written to a file ("" for none); a restart keeps
	/// them.
	/// </summary>
	static void Start(string settings = null, bool restart = false)
	{
		if (!restart)
		{
			Harness.Start();
			string file = settings == null ? null : Path.Combine(Harness.PrefsDir, "facebook.json");
			if (!string.IsNullOrEmpty(settings))
				File.WriteAllText(file, settings);
			System.Environment.SetEnvironmentVariable("GAME_FACEBOOK_FILE", file);
		}
		Harness.Boot();
		Harness.Until(() => Facebook.State != State.NotReady);
		Engine.Frame();
	}
}

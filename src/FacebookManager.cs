using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's side of Facebook. Starts the SDK, logs in, and syncs the player's profile, friends
/// (with their level scores) and pending app requests; the UI polls State.
/// </summary>
public class FacebookManager : SingletonMonoBehaviour<FacebookManager>
{
	public enum FacebookState
	{
		NotReady,
		NotAuthorized,
		Authorizing,
		Syncing,
		ReadyAndIdle,
		FacebookDisabled
	}

	public FacebookState State { get; private set; }
	public FacebookUser CurrentUser { get; private set; }
	public List<FacebookUser> Friends { get; private set; }
	public List<FacebookAppRequest> AppRequests { get; private set; }

	/// <summary>
	/// Logged in with a known profile; a sync may be running.
	/// </summary>
	public bool Connected
	{
		get { return CurrentUser != null && (State == FacebookState.ReadyAndIdle || State == FacebookState.Syncing); }
	}

	private Dictionary<string, FacebookUser> users = new Dictionary<string, FacebookUser>();
	private Dictionary<string, JObject> friendScores = new Dictionary<string, JObject>();
	private Action loginCallback;

	protected override void Init()
	{
		State = FacebookState.NotReady;
		Friends = new List<FacebookUser>();
		AppRequests = new List<FacebookAppRequest>();
		FB.Init(OnInitComplete);
	}

	void OnInitComplete()
	{
		if (!FB.IsInitialized)
			State = FacebookState.FacebookDisabled;
		else if (FB.IsLoggedIn)
			StartSync();
		else
			State = FacebookState.NotAuthorized;
	}

	/// <summary>
	/// The callback runs once the login succeeded and the first sync finished; on failure the state
	/// returns to NotAuthorized and it never runs.
	/// </summary>
	public void Login(Action callback)
	{
		if (State != FacebookState.NotAuthorized)
			return;
		State = FacebookState.Authorizing;
		loginCallback = callback;
		FB.Login("public_profile,user_friends", OnLogin);
	}

	void OnLogin(FBResult result)
	{
		if (result.Error != null || !FB.IsLoggedIn)
		{
			Debug.Log("Facebook login failed: " + result.Error);
			loginCallback = null;
			State = FacebookState.NotAuthorized;
			return;
		}
		StartSync();
	}

	/// <summary>
	/// Refreshes profile, friends and requests; ignored unless ready and idle.
	/// </summary>
	public void Sync()
	{
		if (State == FacebookState.ReadyAndIdle)
			StartSync();
	}

	void StartSync()
	{
		State = FacebookState.Syncing;
		FB.API("/me", HttpMethod.GET, OnMe);
	}

	void OnMe(FBResult result)
	{
		if (SyncFailed(result))
			return;
		JObject me = Parse(result.Text);
		CurrentUser = GetUser((string)me["id"], (string)me["name"]);
		FB.API("/me/friends", HttpMethod.GET, OnFriends);
	}

	void OnFriends(FBResult result)
	{
		if (SyncFailed(result))
			return;
		List<FacebookUser> friends = new List<FacebookUser>();
		friendScores.Clear();
		foreach (JObject entry in Parse(result.Text)["data"].Children<JObject>())
		{
			FacebookUser friend = GetUser((string)entry["id"], (string)entry["name"]);
			friends.Add(friend);
			if (entry["scores"] is JObject)
				friendScores[friend.Id] = (JObject)entry["scores"];
		}
		Friends = friends;
		FB.API("/me/apprequests", HttpMethod.GET, OnAppRequests);
	}

	void OnAppRequests(FBResult result)
	{
		if (SyncFailed(result))
			return;
		List<FacebookAppRequest> requests = new List<FacebookAppRequest>();
		foreach (JObject entry in Parse(result.Text)["data"].Children<JObject>())
		{
			requests.Add(new FacebookAppRequest((string)entry["id"],
												GetUser((string)entry["from"]["id"], (string)entry["from"]["name"]),
												(string)entry["message"],
												(string)entry["data"],
												DateTimeOffset.Parse((string)entry["created_time"], CultureInfo.InvariantCulture).LocalDateTime));
		}
		AppRequests = requests;
		State = FacebookState.ReadyAndIdle;

		if (loginCallback != null)
		{
			Action callback = loginCallback;
			loginCallback = null;
			callback();
		}
		// New life gifts or asks open the requests popup by themselves on the map.
		if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == "Overworld")
			FacebookRequestsPopup.ShowConditionally();
	}

	bool SyncFailed(FBResult result)
	{
		if (result.Error == null)
			return false;
		Debug.Log("Facebook sync failed: " + result.Error);
		loginCallback = null;
		State = FB.IsLoggedIn && CurrentUser != null ? FacebookState.ReadyAndIdle : FacebookState.NotAuthorized;
		return true;
	}

	/// <summary>
	/// A null 'to' lets the player pick the friends.
	/// </summary>
	public void SendAppRequest(string message, FacebookUser[] to, string data, string title)
	{
		string[] ids = null;
		if (to != null)
		{
			ids = new string[to.Length];
			for (int i = 0; i < to.Length; i++)
				ids[i] = to[i].Id;
		}
		FB.AppRequest(message, ids, data, title, delegate(FBResult result) {
			if (result.Error != null)
				Debug.Log("Facebook app request failed: " + result.Error);
		});
	}

	/// <summary>
	/// On success the request also leaves AppRequests.
	/// </summary>
	public void DeleteAppRequest(FacebookAppRequest request, Action<bool> callback)
	{
		FB.API("/" + request.Id, HttpMethod.DELETE, delegate(FBResult result) {
			bool success = result.Error == null;
			if (success)
				AppRequests.Remove(request);
			else
				Debug.Log("Facebook delete request failed: " + result.Error);
			callback(success);
		});
	}

	public void Share(string message)
	{
		FB.Feed(message, delegate(FBResult result) {
			if (result.Error != null)
				Debug.Log("Facebook share failed: " + result.Error);
		});
	}

	/// <summary>
	/// A friend's best score on a level from the last sync, 0 when none.
	/// </summary>
	public int GetFriendScore(FacebookUser friend, PuzzleData levelData)
	{
		JObject scores;
		if (!friendScores.TryGetValue(friend.Id, out scores))
			return 0;
		JObject packageScores = scores[levelData.Package.name] as JObject;
		JToken score = packageScores == null ? null : packageScores[levelData.Level.ToString()];
		return score == null ? 0 : (int)score;
	}

	FacebookUser GetUser(string id, string name)
	{
		FacebookUser user;
		if (!users.TryGetValue(id, out user))
		{
			user = new FacebookUser(id, name);
			users.Add(id, user);
		}
		else if (!string.IsNullOrEmpty(name))
		{
			user.Name = name;
		}
		return user;
	}

	static JObject Parse(string text)
	{
		return JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
	}
}

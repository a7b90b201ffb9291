// Stand-in for the Facebook SDK's FB class: a local player, friends, scores and app requests read from a JSON settings file; sent requests and shares are only recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook
{
	/// <summary>
	/// Imitates the Facebook SDK from a local JSON settings file: Init loads the file, and every
	/// call queues its answer through Later onto a hidden Dispatcher, which runs it one frame
	/// later. Login and Answer read the player, friends and app requests from the loaded settings.
	/// The session and deleted request ids persist in PlayerPrefs, so a later Init restores the
	/// login and keeps deleted requests hidden. Sent requests and feed posts are only recorded in
	/// SentRequests and Shares.
	/// </summary>
	public enum HttpMethod { GET, POST, DELETE }

	public delegate void FacebookDelegate(FBResult result);

	/// <summary>
	/// Every call answers on a later frame through a hidden object, as the SDK's dialogs and web
	/// requests do. The session and deleted requests are kept in PlayerPrefs, as the service would
	/// keep them.
	/// </summary>
	public static class FB
	{
		const string SESSION_KEY = "FacebookSDK_Session";
		const string DELETED_KEY = "FacebookSDK_DeletedRequests";

		static JObject settings;
		static Dispatcher dispatcher;
		static int nextId = 1;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }

		/// <summary>App requests sent since Init, in order.</summary>
		public static readonly List<FBSentRequest> SentRequests = new List<FBSentRequest>();
		/// <summary>Feed posts made since Init, in order.</summary>
		public static readonly List<string> Shares = new List<string>();

		/// <summary>env GAME_FACEBOOK_FILE, else facebook.json beside the program.</summary>
		public static string SettingsPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_FACEBOOK_FILE");
				return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "facebook.json") : path;
			}
		}

		/// <summary>
		/// Reads the settings file; without a readable file the service stays uninitialized.
		/// </summary>
		public static void Init(Action onInitComplete)
		{
			IsInitialized = false;
			IsLoggedIn = false;
			SentRequests.Clear();
			Shares.Clear();
			settings = null;
			try
			{
				settings = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(SettingsPath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
			}
			catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
			{
				Debug.Log("Facebook: cannot read " + SettingsPath + ": " + e.Message);
			}
			Later(delegate
			{
				IsInitialized = settings != null;
				IsLoggedIn = IsInitialized && PlayerId != null && PlayerPrefs.GetString(SESSION_KEY) == PlayerId;
				onInitComplete();
			});
		}

		/// <summary>
		/// The scope argument is ignored: no permission dialog appears, and login succeeds whenever
		/// the settings name a player.
		/// </summary>
		public static void Login(string scope, FacebookDelegate callback)
		{
			Later(delegate
			{
				if (!IsInitialized || PlayerId == null)
				{
					callback(new FBResult(null, "Login failed: no player in the settings file"));
					return;
				}
				IsLoggedIn = true;
				PlayerPrefs.SetString(SESSION_KEY, PlayerId);
				PlayerPrefs.Save();
				callback(new FBResult(new JObject { { "user_id", PlayerId } }.ToString(Formatting.None), null));
			});
		}

		/// <summary>
		/// Graph calls: GET /me, /me/friends (with their scores), /me/apprequests, /{user}/picture;
		/// DELETE /{request}.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate callback)
		{
			Later(delegate { callback(Answer(query, method)); });
		}

		/// <summary>
		/// A null 'to' stands for the friend selector: every friend is chosen.
		/// </summary>
		public static void AppRequest(string message, string[] to, string data, string title, FacebookDelegate callback)
		{
			Later(delegate
			{
				if (!IsLoggedIn)
				{
					callback(new FBResult(null, "Not logged in"));
					return;
				}
				string[] recipients = to ?? Friends.Select(f => (string)f["id"]).ToArray();
				string id = "sent" + nextId++;
				SentRequests.Add(new FBSentRequest { Id = id, Message = message, To = recipients, Data = data, Title = title });
				callback(new FBResult(new JObject { { "request", id }, { "to", new JArray(recipients) } }.ToString(Formatting.None), null));
			});
		}

		public static void Feed(string linkDescription, FacebookDelegate callback)
		{
			Later(delegate
			{
				if (!IsLoggedIn)
				{
					callback(new FBResult(null, "Not logged in"));
					return;
				}
				Shares.Add(linkDescription);
				callback(new FBResult(new JObject { { "id", "post" + nextId++ } }.ToString(Formatting.None), null));
			});
		}

		static string PlayerId
		{
			get { return settings["player"] == null ? null : (string)settings["player"]["id"]; }
		}

		static IEnumerable<JObject> Friends
		{
			get { return settings["friends"] == null ? Enumerable.Empty<JObject>() : settings["friends"].Children<JObject>(); }
		}

		static List<string> DeletedRequests
		{
			get { return PlayerPrefs.GetString(DELETED_KEY).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
		}

		static IEnumerable<JObject> PendingRequests
		{
			get
			{
				List<string> deleted = DeletedRequests;
				IEnumerable<JObject> all = settings["appRequests"] == null ? Enumerable.Empty<JObject>() : settings["appRequests"].Children<JObject>();
				return all.Where(r => !deleted.Contains((string)r["id"]));
			}
		}

		static FBResult Answer(string query, HttpMethod method)
		{
			if (!IsLoggedIn)
				return new FBResult(null, "Not logged in");

			string[] parts = query.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (method == HttpMethod.GET && parts.Length == 1 && parts[0] == "me")
			{
				JObject player = (JObject)settings["player"];
				return new FBResult(new JObject { { "id", player["id"] }, { "name", player["name"] } }.ToString(Formatting.None), null);
			}
			if (method == HttpMethod.GET && parts.Length == 2 && parts[0] == "me" && parts[1] == "friends")
			{
				return new FBResult(new JObject { { "data", new JArray(Friends) } }.ToString(Formatting.None), null);
			}
			if (method == HttpMethod.GET && parts.Length == 2 && parts[0] == "me" && parts[1] == "apprequests")
			{
				JArray data = new JArray();
				foreach (JObject request in PendingRequests)
				{
					string from = (string)request["from"];
					JObject sender = Friends.FirstOrDefault(f => (string)f["id"] == from);
					data.Add(new JObject
					{
						{ "id", request["id"] },
						{ "from", new JObject { { "id", from }, { "name", sender == null ? "" : sender["name"] } } },
						{ "message", request["message"] },
						{ "data", request["data"] },
						{ "created_time", request["createdTime"] }
					});
				}
				return new FBResult(new JObject { { "data", data } }.ToString(Formatting.None), null);
			}
			if (method == HttpMethod.GET && parts.Length == 2 && parts[1] == "picture")
			{
				// A blank texture named after the user id is returned instead of a downloaded
				// profile picture.
				Texture2D picture = new Texture2D(50, 50);
				picture.name = "Facebook picture " + parts[0];
				return new FBResult("", null, picture);
			}
			if (method == HttpMethod.DELETE && parts.Length == 1)
			{
				if (!PendingRequests.Any(r => (string)r["id"] == parts[0]))
					return new FBResult(null, "Unknown request " + parts[0]);
				List<string> deleted = DeletedRequests;
				deleted.Add(parts[0]);
				PlayerPrefs.SetString(DELETED_KEY, string.Join(",", deleted));
				PlayerPrefs.Save();
				return new FBResult("true", null);
			}
			return new FBResult(null, "Unsupported request: " + method + " " + query);
		}

		static void Later(Action answer)
		{
			if (dispatcher == null)
			{
				GameObject go = new GameObject("FacebookSDK");
				UnityEngine.Object.DontDestroyOnLoad(go);
				dispatcher = go.AddComponent<Dispatcher>();
			}
			dispatcher.StartCoroutine(dispatcher.NextFrame(answer));
		}

		/// <summary>Runs each answer on the frame after the call.</summary>
		internal sealed class Dispatcher : MonoBehaviour
		{
			public IEnumerator NextFrame(Action answer)
			{
				yield return null;
				answer();
			}
		}
	}
}

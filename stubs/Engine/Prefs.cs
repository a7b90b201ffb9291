// Stand-in for Unity's PlayerPrefs: keys kept in $GAME_PREFS_DIR/playerprefs.json (default ~/.game-prefs).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> sValues;

		internal static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-prefs");
				return dir;
			}
		}

		static string FilePath { get { return Path.Combine(Folder, "playerprefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (sValues == null) Reload();
				return sValues;
			}
		}

		/// <summary>Host call: forgets the keys in memory and reads the file again, as a restart does.</summary>
		public static void Reload()
		{
			sValues = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return;
			JObject data = JObject.Parse(File.ReadAllText(FilePath));
			foreach (KeyValuePair<string, JToken> p in data)
			{
				if (p.Value.Type == JTokenType.Integer) sValues[p.Key] = p.Value.Value<int>();
				else sValues[p.Key] = p.Value.Value<string>();
			}
		}

		internal static void Forget() { sValues = null; }

		public static void Save()
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
	}
}

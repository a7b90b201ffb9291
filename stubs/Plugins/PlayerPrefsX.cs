// Stand-in for the PlayerPrefsX script: arrays kept in UnityEngine.PlayerPrefs as JSON strings.
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsX
{
	public static bool SetBoolArray(string key, bool[] value) { return Set(key, value); }
	public static bool SetIntArray(string key, int[] value) { return Set(key, value); }
	public static bool SetStringArray(string key, string[] value) { return Set(key, value); }

	/// <summary>An empty array when the key is missing.</summary>
	public static bool[] GetBoolArray(string key) { return Get<bool>(key); }
	public static int[] GetIntArray(string key) { return Get<int>(key); }
	public static string[] GetStringArray(string key) { return Get<string>(key); }

	static bool Set<T>(string key, T[] value)
	{
		PlayerPrefs.SetString(key, JsonConvert.SerializeObject(value ?? new T[0]));
		return true;
	}

	static T[] Get<T>(string key)
	{
		if (!PlayerPrefs.HasKey(key))
			return new T[0];
		return JsonConvert.DeserializeObject<T[]>(PlayerPrefs.GetString(key)) ?? new T[0];
	}
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test as a fresh launch: its own PlayerPrefs folder, a reset engine, quiet logs.
/// </summary>
public static class Harness
{
	public static string PrefsDir;

	public static void Start()
	{
		PrefsDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(PrefsDir);
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", PrefsDir);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
		Engine.Reset();
		Debug.muted = true;
	}

	/// <summary>
	/// A restart: every object goes, the prefs are read again from their file.
	/// </summary>
	public static void Restart()
	{
		PlayerPrefs.Save();
		Engine.Reset();
		Debug.muted = true;
	}

	public static void Press(KeyCode key)
	{
		Input.PressKey(key);
		Engine.Frame();
	}
}

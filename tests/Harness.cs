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
		Engine.Reset();
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", PrefsDir);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
		PlayerPrefs.Reload();
		Debug.muted = true;
		ForgetSave();
		ForgetPlugins();
	}

	/// <summary>
	/// The plug-in stand-ins keep what they were asked and their flags (signed in, paid) in
	/// statics: a new process starts with none.
	/// </summary>
	static void ForgetPlugins()
	{
		foreach (Type type in typeof(PlayGameServices).Assembly.GetTypes())
			foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (field.GetValue(null) is System.Collections.IList list)
					list.Clear();
				else if (field.FieldType == typeof(bool) && !field.IsLiteral && !field.IsInitOnly)
					field.SetValue(null, false);
			}
	}

	/// <summary>
	/// What a new process would not hold: the save read into memory.
	/// </summary>
	static void ForgetSave()
	{
		foreach (System.Reflection.FieldInfo field in typeof(SaveData).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			if (!field.IsLiteral && !field.IsInitOnly)
				field.SetValue(null, field.FieldType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(field.FieldType) : null);
	}

	/// <summary>
	/// Launches the game as the start does and waits for the title's Play button.
	/// </summary>
	public static void Boot()
	{
		Program.Boot();
		Until(() => Active("UI Root/Title/Play"));
	}

	public static bool Active(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null && go.activeInHierarchy;
	}

	public static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// A typed command, as a player gives it to the start.
	/// </summary>
	public static void Do(string command)
	{
		Assert.NotNull(command);
		Program.Execute(command);
	}

	/// <summary>
	/// Runs frames (paced a little, so the server's answers arrive) until the condition holds.
	/// </summary>
	public static void Until(Func<bool> condition, float seconds = 20f)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
			Engine.Frame();
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>
	/// A restart: every object goes, the prefs are read again from their file.
	/// </summary>
	public static void Restart()
	{
		PlayerPrefs.Save();
		Engine.Reset();
		Debug.muted = true;
		ForgetSave();
	}

	public static void Press(KeyCode key)
	{
		Input.PressKey(key);
		Engine.Frame();
	}
}

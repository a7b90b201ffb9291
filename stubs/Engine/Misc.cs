// Stand-in for Unity's small services: Time, Debug, Random, Input, Application, Screen, SystemInfo and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Game time at the start of this frame; advances only by frames.</summary>
		public static float time { get { return (float)Engine.sTime; } }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)Engine.sTime; } }
	}

	public static class Debug
	{
		public static bool isDebugBuild = false;
		/// <summary>Host switch: when true nothing is written.</summary>
		public static bool muted = false;

		static void Write(string kind, object message)
		{
			if (!muted) Console.Error.WriteLine(kind + message);
		}

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}

	public static class Random
	{
		static System.Random sRandom = new System.Random();
		static int sSeed;

		public static int seed
		{
			get { return sSeed; }
			set { sSeed = value; sRandom = new System.Random(value); }
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value { get { return (float)(sRandom.Next(0x1000001) / (double)0x1000000); } }

		/// <summary>An int in [min, max); min when max is not above min.</summary>
		public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		static readonly HashSet<KeyCode> sPending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sPressed = new HashSet<KeyCode>();

		/// <summary>Host call: the key goes down and up during the next frame.</summary>
		public static void PressKey(KeyCode key) { sPending.Add(key); }

		public static bool GetKeyDown(KeyCode key) { return sPressed.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return sPressed.Contains(key); }

		internal static void BeginFrame()
		{
			sPressed.Clear();
			sPressed.UnionWith(sPending);
			sPending.Clear();
		}

		internal static void EndFrame() { sPressed.Clear(); }

		internal static void Reset()
		{
			sPending.Clear();
			sPressed.Clear();
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>Set by Quit; the host ends the run when it sees it.</summary>
		public static bool quitRequested;

		public static void LoadLevel(string name) { Engine.LoadLevel(name); }

		public static void Quit() { quitRequested = true; }

		/// <summary>A "cache" folder next to the PlayerPrefs file.</summary>
		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(PlayerPrefs.Folder, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 960;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}

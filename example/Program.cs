using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: does Unity's part and no more. It registers the scenes, loads the title, and then
/// reads one command a line from standard input, running frames of Engine.FrameStep paced to the
/// clock:
///   wait &lt;seconds&gt;, click &lt;path&gt;, send &lt;path&gt; &lt;method&gt; [arg], swipe &lt;x&gt; &lt;y&gt; &lt;up|down|left|right&gt;,
///   drag &lt;dx&gt; &lt;dy&gt;, tap &lt;path&gt;, back, show, quit.
/// Paths name active objects, e.g. "UI Root/Title/Play".
/// </summary>
public static class Program
{
	/// <summary>
	/// Frames run after each command so its effects apply.
	/// </summary>
	const int FRAMES_PER_COMMAND = 2;

	public static int Main(string[] args)
	{
		Boot();

		bool echo = Console.IsInputRedirected;
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			if (echo)
				Console.WriteLine("> " + line);
			if (!Execute(line))
				break;
		}
		if (Application.quitRequested)
			Console.WriteLine("The game quit.");
		// Unity writes the prefs to disk when the player exits.
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>
	/// Registers the scenes and loads the title, as the player does at launch.
	/// </summary>
	public static void Boot()
	{
		Engine.RegisterScene("TitleScene", TitleScene.Build);
		Engine.RegisterScene("Overworld", OverworldScene.Build);
		Engine.RegisterScene("LevelScene", LevelScene.Build);
		// The title loads at the end of the first frame and starts in the next.
		Application.LoadLevel("TitleScene");
		RunFrames(2);
	}

	/// <summary>
	/// Runs one command; false on quit.
	/// </summary>
	public static bool Execute(string line)
	{
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string command = words[0].ToLowerInvariant();
		string rest = line.Substring(words[0].Length).Trim();
		switch (command)
		{
			case "quit":
				return false;
			case "show":
				Show();
				return true;
			case "wait":
				float seconds;
				if (words.Length != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					return Usage("wait <seconds>");
				RunFrames((int)Math.Ceiling(seconds / Engine.FrameStep - 1e-4));
				return true;
			case "click":
				Click(rest);
				break;
			case "send":
				Send(words);
				break;
			case "back":
				Input.PressKey(KeyCode.Escape);
				break;
			case "swipe":
				Swipe(words);
				break;
			case "drag":
				Drag(words);
				break;
			case "tap":
				Tap(rest);
				break;
			default:
				return Usage("wait <seconds> | click <path> | send <path> <method> [arg] | swipe <x> <y> <up|down|left|right> | drag <dx> <dy> | tap <path> | back | show | quit");
		}
		RunFrames(FRAMES_PER_COMMAND);
		return true;
	}

	/// <summary>
	/// Runs frames paced to the clock, as a device would, so that what happens in real time (the
	/// game server's answers) keeps up with game time.
	/// </summary>
	static void RunFrames(int count)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (int i = 1; i <= count && !Application.quitRequested; ++i)
		{
			Engine.Frame();
			int ahead = (int)(i * Engine.FrameStep * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
	}

	static bool Usage(string usage)
	{
		Console.WriteLine("usage: " + usage);
		return true;
	}

	static GameObject Find(string path)
	{
		GameObject go = path.Length > 0 ? GameObject.Find(path) : null;
		if (go == null)
			Console.WriteLine("No active object at \"" + path + "\".");
		return go;
	}

	/// <summary>
	/// NGUI's click: the object's UIButtonMessages send their message, and any script of its own
	/// with OnClick gets it.
	/// </summary>
	static void Click(string path)
	{
		GameObject go = Find(path);
		if (go == null)
			return;
		bool any = false;
		foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
			any |= script.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null;
		if (!any)
			Console.WriteLine("\"" + path + "\" does not react to clicks.");
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// send &lt;path&gt; &lt;method&gt; [arg]: the path may hold spaces, so the longest leading words that
	/// name an active object are the path. The argument is sent as an int, float, bool or string.
	/// </summary>
	static void Send(string[] words)
	{
		for (int split = words.Length - 1; split >= 2; --split)
		{
			GameObject go = GameObject.Find(string.Join(" ", words, 1, split - 1));
			if (go == null)
				continue;
			string method = words[split];
			object arg = null;
			if (split + 1 < words.Length)
				arg = ParseArgument(string.Join(" ", words, split + 1, words.Length - split - 1));
			go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
			return;
		}
		Usage("send <path> <method> [arg] (the path must name an active object)");
	}

	static object ParseArgument(string text)
	{
		int i;
		float f;
		bool b;
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			return i;
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			return f;
		if (bool.TryParse(text, out b))
			return b;
		return text;
	}

	/// <summary>
	/// A finger on the board: slot (x, y) swiped one way.
	/// </summary>
	static void Swipe(string[] words)
	{
		int x, y;
		if (words.Length != 4 || !int.TryParse(words[1], out x) || !int.TryParse(words[2], out y))
		{
			Usage("swipe <x> <y> <up|down|left|right>");
			return;
		}
		if (!M3Input.Swipe(x, y, words[3]))
			Console.WriteLine("No board slot at " + x + "," + y + " or no direction \"" + words[3] + "\".");
	}

	/// <summary>
	/// A finger put down mid-screen and dragged by (dx, dy) screen pixels over a few frames.
	/// </summary>
	static void Drag(string[] words)
	{
		float dx, dy;
		if (words.Length != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dx) || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
		{
			Usage("drag <dx> <dy>");
			return;
		}
		Vector2 from = new Vector2(Screen.width / 2f, Screen.height / 2f);
		FingerGestures.Drag(from, from + new Vector2(dx, dy));
	}

	/// <summary>
	/// A finger tapping the object at path: FingerGestures sees the finger go down and up there,
	/// then NGUI clicks the object.
	/// </summary>
	static void Tap(string path)
	{
		GameObject go = Find(path);
		if (go == null)
			return;
		Camera camera = Camera.main;
		Vector3 point = camera != null ? camera.WorldToScreenPoint(go.transform.position) : new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		FingerGestures.Tap(new Vector2(point.x, point.y));
		if (go.activeInHierarchy)
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// The renderer's stand-in: every active object as an indented path with what it shows (label
	/// text, sprite name, a map node's state), and the board as a grid of letters.
	/// </summary>
	static void Show()
	{
		Console.WriteLine("scene: " + Application.loadedLevelName);
		StringBuilder text = new StringBuilder();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
		{
			Transform t = (Transform)o;
			if (t.parent == null)
				ShowObject(t, t.name, 0, text);
		}
		Console.Write(text.ToString());
	}

	static void ShowObject(Transform t, string path, int depth, StringBuilder text)
	{
		if (!t.gameObject.activeInHierarchy)
			return;
		text.Append(' ', depth * 2).Append(path);
		UILabel label = t.GetComponent<UILabel>();
		if (label != null)
			text.Append("  \"").Append(label.text).Append('"');
		UISprite sprite = t.GetComponent<UISprite>();
		if (sprite != null)
			text.Append("  [").Append(sprite.spriteName).Append(']');
		// A map node's look comes from its animation; the stand-in animator does not keep it.
		MapNode node = t.GetComponent<MapNode>();
		if (node != null)
			text.Append("  (").Append(node.Node_State).Append(')');
		text.Append('\n');
		// The board is drawn as its grid of letters in place of its slots.
		M3Board board = t.GetComponent<M3Board>();
		if (board != null)
		{
			foreach (string row in board.Dump().TrimEnd('\n').Split('\n'))
				text.Append(' ', depth * 2 + 2).Append(row).Append('\n');
		}
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (board == null || child.GetComponent<M3Slot>() == null)
				ShowObject(child, path + "/" + child.name, depth + 1, text);
		}
	}
}

// Stand-in for the FingerGestures plug-in: finger events reach every active object as the messages OnFingerDown, OnFingerMove, OnFingerUp and OnTap.
// Host entry (one frame per step, like a real finger): FingerGestures.Drag(from, to, moveFrames) puts a finger down at `from`,
// moves it to `to` over moveFrames frames and lifts it; FingerGestures.Tap(position) puts it down, then lifts it with a tap.
// Positions are screen pixels.
using System.Collections.Generic;
using UnityEngine;

public static class FingerGestures
{
	public class Finger
	{
		public Vector2 StartPosition { get; internal set; }
		public Vector2 Position { get; internal set; }
		/// <summary>How far the finger moved during the current frame.</summary>
		public Vector2 DeltaPosition { get; internal set; }
	}

	public static void Drag(Vector2 from, Vector2 to, int moveFrames = 5)
	{
		Finger finger = Down(from);
		for (int i = 1; i <= moveFrames; i++)
		{
			Vector2 next = from + (to - from) * ((float)i / moveFrames);
			finger.DeltaPosition = next - finger.Position;
			finger.Position = next;
			Send("OnFingerMove", new FingerMotionEvent { Finger = finger });
			Engine.Frame();
		}
		Up(finger);
	}

	public static void Tap(Vector2 position)
	{
		Up(Down(position), new TapGesture { Position = position });
	}

	static Finger Down(Vector2 position)
	{
		Finger finger = new Finger { StartPosition = position, Position = position };
		Send("OnFingerDown", new FingerDownEvent { Finger = finger });
		Engine.Frame();
		return finger;
	}

	static void Up(Finger finger, TapGesture tap = null)
	{
		finger.DeltaPosition = Vector2.zero;
		Send("OnFingerUp", new FingerUpEvent { Finger = finger });
		if (tap != null)
			Send("OnTap", tap);
		Engine.Frame();
	}

	static void Send(string message, object e)
	{
		HashSet<GameObject> done = new HashSet<GameObject>();
		foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
			if (mb != null && mb.gameObject.activeInHierarchy && done.Add(mb.gameObject))
				mb.gameObject.SendMessage(message, e, SendMessageOptions.DontRequireReceiver);
	}
}

public class FingerDownEvent
{
	public FingerGestures.Finger Finger { get; internal set; }
}

public class FingerMotionEvent
{
	public FingerGestures.Finger Finger { get; internal set; }
}

public class FingerUpEvent
{
	public FingerGestures.Finger Finger { get; internal set; }
}

public class TapGesture
{
	public Vector2 Position { get; internal set; }
}

// Stand-in for the Vungle video-ad plug-in: an ad is always ready unless a test called SetAdAvailableForTest(false); playing one is only recorded and reports it watched to the end at once.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs : EventArgs
{
	public bool IsCompletedView { get; set; }
}

public static class Vungle
{
	/// <summary>Raised when an ad closes; IsCompletedView says it was watched to the end.</summary>
	public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

	/// <summary>Every ad played, in order.</summary>
	public static readonly List<string> Calls = new List<string>();

	static bool sNoAd;

	/// <summary>For tests only: whether an ad is ready (true) or not (false).</summary>
	public static void SetAdAvailableForTest(bool available) { sNoAd = !available; }

	public static bool isAdvertAvailable() { return !sNoAd; }

	public static void playAd()
	{
		Calls.Add("playAd");
		if (onAdFinishedEvent != null)
			onAdFinishedEvent(new AdFinishedEventArgs { IsCompletedView = !sNoAd });
	}
}

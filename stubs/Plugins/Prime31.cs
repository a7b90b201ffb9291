// Stand-in for the prime31 plug-ins (AdMob, Etcetera for Android, Play Game Services): each records what it is asked in a public static list and shows nothing.
using System;
using System.Collections.Generic;

public static class AdMob
{
	/// <summary>Every call in order: "requestInterstital", "displayInterstital".</summary>
	public static readonly List<string> Calls = new List<string>();

	static bool sReady;

	/// <summary>The requested interstitial is ready at once.</summary>
	public static void requestInterstital(string androidAdUnitId, string iosAdUnitId)
	{
		Calls.Add("requestInterstital");
		sReady = true;
	}

	public static bool isInterstitalReady() { return sReady; }

	public static void displayInterstital()
	{
		Calls.Add("displayInterstital");
		sReady = false;
	}
}

public static class EtceteraAndroid
{
	public class Notification
	{
		public int id;
		public long secondsFromNow;
		public string title, subtitle, tickerText, extraData;
	}

	/// <summary>Notifications scheduled and not cancelled.</summary>
	public static readonly List<Notification> Scheduled = new List<Notification>();
	/// <summary>Each review prompt asked for, as its title.</summary>
	public static readonly List<string> ReviewRequests = new List<string>();

	static int sNextId = 1;

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		Notification n = new Notification { id = sNextId++, secondsFromNow = secondsFromNow, title = title, subtitle = subtitle, tickerText = tickerText, extraData = extraData };
		Scheduled.Add(n);
		return n.id;
	}

	public static void cancelNotification(int notificationId)
	{
		Scheduled.RemoveAll(n => n.id == notificationId);
	}

	public static void cancelAllNotifications()
	{
		Scheduled.Clear();
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		ReviewRequests.Add(title);
	}
}

#pragma warning disable 0067 // never raised: nothing opens notifications here
public static class EtceteraAndroidManager
{
	/// <summary>Raised with a notification's extra data when the player opens it (never, here).</summary>
	public static event Action<string> notificationReceivedEvent;
}

public static class PlayGameServices
{
	/// <summary>Every call in order, e.g. "authenticate", "showAchievements", "submitScore id 42", "unlockAchievement id".</summary>
	public static readonly List<string> Calls = new List<string>();

	static bool sSignedIn;

	/// <summary>Sign-in always succeeds.</summary>
	public static void authenticate()
	{
		Calls.Add("authenticate");
		sSignedIn = true;
	}

	public static bool isSignedIn() { return sSignedIn; }

	public static void showAchievements() { Calls.Add("showAchievements"); }

	public static void submitScore(string leaderboardId, long score) { Calls.Add("submitScore " + leaderboardId + " " + score); }

	public static void unlockAchievement(string achievementId) { Calls.Add("unlockAchievement " + achievementId); }
}

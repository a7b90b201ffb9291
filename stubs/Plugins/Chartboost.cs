// Stand-in for the Chartboost SDK: interstitials are cached and "shown" only as records (CBExternal.Calls); a show raises didDisplay then didDismiss at once.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	public class CBLocation
	{
		readonly string mName;

		CBLocation(string name) { mName = name; }

		public static CBLocation locationFromName(string name) { return new CBLocation(name); }

		public override string ToString() { return mName; }
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didDisplayInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;

		internal static void Shown(CBLocation location)
		{
			if (didDisplayInterstitial != null)
				didDisplayInterstitial(location);
			if (didDismissInterstitial != null)
				didDismissInterstitial(location);
		}
	}

	public static class CBExternal
	{
		/// <summary>Every call in order, e.g. "cacheInterstitial WorldMap", "showInterstitial WorldMap".</summary>
		public static readonly List<string> Calls = new List<string>();

		static readonly HashSet<string> sCached = new HashSet<string>();

		public static void cacheInterstitial(CBLocation location)
		{
			Calls.Add("cacheInterstitial " + location);
			sCached.Add(location.ToString());
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return sCached.Contains(location.ToString());
		}

		/// <summary>Uses up the cached ad of that location; the player "closes" it at once.</summary>
		public static void showInterstitial(CBLocation location)
		{
			Calls.Add("showInterstitial " + location);
			if (sCached.Remove(location.ToString()))
				Chartboost.Shown(location);
		}
	}
}

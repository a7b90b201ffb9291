// Stand-in for the Google Mobile Ads plug-in: banners only record what they are asked (BannerView.Calls) and never show anything.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView
	{
		/// <summary>Every call in order, e.g. "LoadAd Bottom", "Show Top", "Hide Bottom".</summary>
		public static readonly List<string> Calls = new List<string>();

		readonly AdPosition mPosition;

		/// <summary>Whether the game last asked this banner to show.</summary>
		public bool IsVisible { get; private set; }

		public BannerView(string adUnitId, AdSize size, AdPosition position)
		{
			mPosition = position;
		}

		public void LoadAd(AdRequest request) { Calls.Add("LoadAd " + mPosition); }

		public void Show()
		{
			IsVisible = true;
			Calls.Add("Show " + mPosition);
		}

		public void Hide()
		{
			IsVisible = false;
			Calls.Add("Hide " + mPosition);
		}
	}
}

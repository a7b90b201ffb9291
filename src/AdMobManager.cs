/*
 * Loads AdMob top and bottom banners and an interstitial when the singleton initialises, and keeps
 * an install date and launch count in PlayerPrefs. Callers then use ShowBanner or HideBanner to
 * choose which banner is visible, and ShowInterstial to display the interstitial. Ads are withheld
 * once StoreManager reports a purchase. The interstitial gate reads the PlayerPrefs keys that Init
 * writes, so Init must run before ShowInterstial.
 */
using GoogleMobileAds.Api;
using UnityEngine;

public class AdMobManager : SingletonMonoBehaviour<AdMobManager> {
    const string AD_UNIT_ID="ca-app-pub-0000000000000000/0000000000";
    const string ANDROID_INTERSTITIAL_ID="ca-app-pub-0000000000000000/1111111111";
    const string IOS_INTERSTITIAL_ID="ca-app-pub-0000000000000000/2222222222";
    const int MINIMUM_DAYS_SINCE_INSTALL=1;
    const int MINIMUM_LAUNCH_COUNT=3;
    const float MINIMUM_SECONDS_BETWEEN_INTERSTITIALS=180;
    const string CHARTBOOST_INSTALL_DATE="Chartboost_InstallDate";
    const string CHARTBOOST_LAUNCH_COUNT="Chartboost_LaunchCount";
    const string AD_LOCATION="WorldMap";
    const string DATE_FORMAT="MM/dd/yyyy";
    private BannerView bottomBannerView;
    private BannerView topBannerView;

    protected override void Init() {
        // Create banners at the bottom and top of the screen.
        this.bottomBannerView=new BannerView(AD_UNIT_ID,AdSize.Banner,AdPosition.Bottom);
        this.topBannerView=new BannerView(AD_UNIT_ID,AdSize.Banner,AdPosition.Top);

        // Create an empty ad request.
        if(bottomBannerView!=null) bottomBannerView.LoadAd(new AdRequest.Builder().Build());
        if(topBannerView!=null) topBannerView.LoadAd(new AdRequest.Builder().Build());

        // The date is written only when the key is absent, so it keeps the first day seen. Without
        // it, the InstallDate getter would try to parse an empty string and throw.
        if(FreshInstall) {
            InstallDate=System.DateTime.Today;
        }

        // Adds one each time Init runs. ChartboostManager uses the same key, so if both
        // initialise, the count rises by two.
        LaunchCount++;

        AdMob.requestInterstital(ANDROID_INTERSTITIAL_ID,IOS_INTERSTITIAL_ID);
    }

    /// <summary>
    /// Show the interstitial ad. Only after enough launches or enough days since install.
    /// Only shown if user hasn't made in-app purchases.
    /// </summary>
    public void ShowInterstial() {
        // Returns early only when both gates fail. For example, installed today with LaunchCount 2
        // returns, while LaunchCount 3, or any day after install, lets it through.
        if(LaunchCount<MINIMUM_LAUNCH_COUNT&&InstallDate.AddDays(MINIMUM_DAYS_SINCE_INSTALL)>System.DateTime.Today) return;
        if(SingletonMonoBehaviour<StoreManager>.Instance.HasPurchased) return;

        if(AdMob.isInterstitalReady()) {
            AdMob.displayInterstital();
        }
        // Requests the next interstitial whether or not one was just shown, so a later call may
        // find one ready.
        AdMob.requestInterstital(ANDROID_INTERSTITIAL_ID,IOS_INTERSTITIAL_ID);
    }

    /// <summary>
    /// Shows the banner at the given position and hides the other one.
    /// </summary>
    public void ShowBanner(AdPosition position=AdPosition.Bottom) {
        // Any position other than Bottom is treated as the top. After a purchase, the requested
        // banner is not shown, but the other one is still hidden.
        if(position==AdPosition.Bottom) {
            if(bottomBannerView!=null&&!SingletonMonoBehaviour<StoreManager>.Instance.HasPurchased) bottomBannerView.Show();
            if(topBannerView!=null) topBannerView.Hide();
        }
        else {
            if(bottomBannerView!=null) bottomBannerView.Hide();
            if(topBannerView!=null&&!SingletonMonoBehaviour<StoreManager>.Instance.HasPurchased) topBannerView.Show();
        }
    }

    public void HideBanner() {
        if(bottomBannerView!=null) bottomBannerView.Hide();
        if(topBannerView!=null) topBannerView.Hide();
    }

    private System.DateTime InstallDate {
        get {
            // Stored at whole-day precision in DATE_FORMAT. The null provider makes parsing use
            // the current culture.
            return System.DateTime.ParseExact(PlayerPrefs.GetString(CHARTBOOST_INSTALL_DATE),DATE_FORMAT,null);
        }
        set {
            PlayerPrefs.SetString(CHARTBOOST_INSTALL_DATE,value.ToString(DATE_FORMAT));
            PlayerPrefs.Save();
        }
    }

    private int LaunchCount {
        get {
            if(PlayerPrefs.HasKey(CHARTBOOST_LAUNCH_COUNT)) {
                return PlayerPrefs.GetInt(CHARTBOOST_LAUNCH_COUNT);
            }
            // Zero when the key has never been written, so the first Init stores 1.
            return 0;
        }
        set {
            PlayerPrefs.SetInt(CHARTBOOST_LAUNCH_COUNT,value);
            PlayerPrefs.Save();
        }
    }

    private bool FreshInstall {
        get {
            return !PlayerPrefs.HasKey(CHARTBOOST_INSTALL_DATE);
        }
    }
}

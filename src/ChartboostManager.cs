using System;
using System.Collections;
using ChartboostSDK;
using UnityEngine;
/// <summary>
/// Uses the same PlayerPrefs keys and thresholds as AdMobManager, so both read and increment one
/// shared launch count.
/// </summary>
public class ChartboostManager : SingletonMonoBehaviour<ChartboostManager> {
    const string CHARTBOOST_INSTALL_DATE = "Chartboost_InstallDate";
    const string CHARTBOOST_LAUNCH_COUNT = "Chartboost_LaunchCount";
    const string AD_LOCATION = "WorldMap";
    const string DATE_FORMAT = "MM/dd/yyyy";

    const int MINIMUM_DAYS_SINCE_INSTALL = 1;
    const int MINIMUM_LAUNCH_COUNT = 3;
    const float MINIMUM_SECONDS_BETWEEN_INTERSTITIALS=180f;

    private bool displayingInterstitial=false;
    private DateTime interstitialLastShown=DateTime.MinValue;
    /// <summary>
    /// Built when the field initialises, before Init, and reused for every cache and show call.
    /// </summary>
    private CBLocation adLocation=CBLocation.locationFromName(AD_LOCATION);

    protected override void Init() {
        if(FreshInstall) {
            InstallDate=DateTime.Today;
        }

        LaunchCount++;

        Chartboost.didDisplayInterstitial+=DidDisplayInterstitial;
        Chartboost.didDismissInterstitial+=DidDismissInterstitial;
        // Caching starts at launch so an ad can be ready by the first ShowInterstitial.
        StartCoroutine(CacheInterstitialWhenReady());
    }

    /// <summary>
    /// Shows the Chartboost interstitial ad if it's ready and there have been enough launches or a day since install. Then caches the next one once no interstitial is displaying.
    /// </summary>
    public void ShowInterstitial() {
        Debug.Log("ChartboostManager - showInterstitial");
        if(Debug.isDebugBuild) {
            Debug.Log("Chartboost Info: LaunchCount = "+LaunchCount+", InstallDate = "+InstallDate);
        }

        // Same gate as AdMobManager with the inverse test: the third launch or one full day since
        // install is enough.
        if(LaunchCount>=MINIMUM_LAUNCH_COUNT||InstallDate.AddDays(MINIMUM_DAYS_SINCE_INSTALL)<=DateTime.Today) {
            // Paying players return before any show or re-cache.
            if (SingletonMonoBehaviour<StoreManager>.Instance.HasPurchased) return;

            Debug.Log("ChartboostManager - showInterstitial - longEnough");
            if(Debug.isDebugBuild) Debug.Log("Chartboost Interstitial");

            if(CBExternal.hasInterstitial(adLocation)) {
                // Ads are at least 180 seconds apart; DateTime.MinValue as the starting value lets
                // the first ready ad show at once.
                if((DateTime.Now-interstitialLastShown).TotalSeconds>MINIMUM_SECONDS_BETWEEN_INTERSTITIALS) {
                    Debug.Log("ChartboostManager - showInterstitial - longEnough - showInterstitial");
                    CBExternal.showInterstitial(adLocation);
                    interstitialLastShown=DateTime.Now;
                }
            }

            // Re-caches even when nothing was shown, because the coroutine waits out any ad still
            // on screen.
            StartCoroutine(CacheInterstitialWhenReady());
        }
    }

    /// <summary>
    /// Waits for any displaying interstitial to close, then starts caching a new one.
    /// </summary>
    /// <returns>The coroutine enumerator.</returns>
    private IEnumerator CacheInterstitialWhenReady() {
        // Polls every 0.1 seconds; if the dismiss callback never fires, this waits forever and
        // nothing new is cached.
        while(displayingInterstitial) {
            yield return new WaitForSeconds(0.1f);
        }

        CBExternal.cacheInterstitial(adLocation);
    }

    /// <summary>
    /// Callback for when an interstitial ad is displayed.
    /// </summary>
    /// <param name="location">The ad location.</param>
    private void DidDisplayInterstitial(CBLocation location) {
        // Set and cleared only by the SDK callbacks subscribed in Init.
        displayingInterstitial=true;
    }

    /// <summary>
    /// Callback for when an interstitial ad is dismissed.
    /// </summary>
    /// <param name="location">The ad location.</param>
    private void DidDismissInterstitial(CBLocation location) {
        displayingInterstitial=false;
    }

    //------------------------------------------------------------------
    // Calculated properties
    //------------------------------------------------------------------

    /// <summary>
    /// Gets a value indicating whether this is a fresh install.
    /// </summary>
    /// <value><c>true</c> if fresh install; otherwise, <c>false</c>.</value>
    private bool FreshInstall {
        get {
            return !PlayerPrefs.HasKey(CHARTBOOST_INSTALL_DATE);
        }
    }

    private DateTime InstallDate {
        get {
            return DateTime.ParseExact(PlayerPrefs.GetString(CHARTBOOST_INSTALL_DATE),DATE_FORMAT,null);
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
            return 0;           
        }
        set {
            PlayerPrefs.SetInt(CHARTBOOST_LAUNCH_COUNT,value);
            PlayerPrefs.Save();
        }
    }
}

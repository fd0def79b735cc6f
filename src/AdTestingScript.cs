/*
 * Exposes parameterless public methods that each make one call on the Adverts singleton to load,
 * query or show a rewarded, interstitial or banner ad, and initializes the mobile ads SDK when the
 * component wakes. The constants below are the ad unit IDs that those calls pass.
 */
using Galnovia.Ads;
using Galnovia.Helpers;
using UnityEngine;

public class AdTestingScript : MonoBehaviour
{
    public const string ID_VIDEO_AD = "YOUR_REWARDED_AD_UNIT_ID";
    public const string ID_INTERSTITIAL_AD = "YOUR_INTERSTITIAL_AD_UNIT_ID";
    public const string ID_BANNER_AD = "YOUR_BANNER_AD_UNIT_ID";

    private void Awake()
    {
        GoogleMobileAds.Api.MobileAds.Initialize("YOUR_ADMOB_APP_ID");
    }

    public void TestPreload_RewardVideo()
    {
        Adverts.instance.PreloadRewarded(ID_VIDEO_AD);
    }

    public void TestPreload_Interstitial()
    {
        Adverts.instance.IsInterstitialAvailable(ID_INTERSTITIAL_AD);
    }

    public void TestPreload_Banner()
    {
        Adverts.instance.LoadBanner(ID_BANNER_AD);
    }

    public void TestCall_RewardVideo()
    {
        // Passes four callbacks and then null as the last argument. Each callback only logs a
        // message, and the messages read complete, closed, failed and loaded.
        Adverts.instance.ShowRewarded(ID_VIDEO_AD, () => { DDebug.LogError("Rewarded complete"); }, () => { DDebug.LogError("Rewarded closed"); }, () => { DDebug.LogError("Rewarded failed"); }, () => { DDebug.LogError("Rewarded loaded"); }, null);
    }

    public void TestCall_Interstitial()
    {
        Adverts.instance.ShowInterstitial(ID_INTERSTITIAL_AD, () => { DDebug.LogError("Interstitial finished"); }, () => { DDebug.LogError("Interstitial failed"); }, () => { DDebug.LogError("Interstitial opened"); });
    }

    public void TestCall_Banner()
    {
        Adverts.instance.ShowBannerAdvert(ID_BANNER_AD);
    }
}

// Stand-in for the AdMob plug-in (AdMobPlugin): shows no ads; records each banner and interstitial request for a run to read.
using System.Collections.Generic;

public static class AdMobPlugin
{
    public static bool debugMode;
    public static bool showAds = true;

    public static readonly List<string> Calls = new List<string>();
    public static string BannerId { get; private set; }
    public static string InterstitialId { get; private set; }
    public static int BannerCreateCount { get; private set; }
    public static int BannerRequestCount { get; private set; }
    public static int BannerShowCount { get; private set; }
    public static int BannerHideCount { get; private set; }
    public static int InterstitialCreateCount { get; private set; }
    public static int InterstitialShowCount { get; private set; }
    public static bool BannerShown { get; private set; }

    // A banner would be on screen: created, last asked to show, and ads allowed.
    public static bool BannerVisible { get { return BannerId != null && BannerShown && showAds; } }

    public static void CreateBannerView(string adUnitId)
    {
        BannerId = adUnitId;
        BannerCreateCount++;
        Calls.Add("CreateBannerView " + adUnitId);
    }

    public static void RequestBannerAd(bool isTesting)
    {
        BannerRequestCount++;
        Calls.Add("RequestBannerAd " + isTesting);
    }

    public static void ShowBannerView()
    {
        BannerShown = true;
        BannerShowCount++;
        Calls.Add("ShowBannerView");
    }

    public static void HideBannerView()
    {
        BannerShown = false;
        BannerHideCount++;
        Calls.Add("HideBannerView");
    }

    public static void CreateInterstitial(string adUnitId)
    {
        InterstitialId = adUnitId;
        InterstitialCreateCount++;
        Calls.Add("CreateInterstitial " + adUnitId);
    }

    public static void ShowInterstitialView()
    {
        InterstitialShowCount++;
        Calls.Add("ShowInterstitialView");
    }
}

using UnityEngine;

public class BannerTester : MonoBehaviour
{
    /// <summary>
    /// Forces banner and interstitial on at startup.
    /// </summary>
    private void Start()
    {
        AdMobPlugin.showAds = true;
        AdMobPlugin.ShowBannerView();
        AdmobInterstital.allowAds = true;
        AdmobInterstital.Create();
        AdMobPluginDemoScript.CreateAd();
        AdMobPlugin.ShowInterstitialView();
    }

    private void Update()
    {
        // Reapplied every frame, so anything that turns ads off is overridden.
        AdMobPlugin.showAds = true;
        AdMobPluginDemoScript.EnabledAd();
    }
}

/*
 * Drives the boot scene and the two ad components through the host. Scenes are registered as
 * builder delegates, and Application.LoadLevel and Run advance frames. The call counters on
 * AdMobPlugin and the full-screen ads listed by Adunion4Unity are then read back. Every count is
 * asserted from zero, so each test expects the static ad state to start clear. The unlock flag is
 * written to JEDataAccess before scene 0 loads.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    static JEStartFirst BuildBoot()
    {
        var boot = new GameObject("Start");
        var slider = new GameObject("LoadingSlider").AddComponent<UISlider>();
        boot.AddComponent<AdMobPluginDemoScript>();
        boot.AddComponent<AdmobInterstital>();
        var start = boot.AddComponent<JEStartFirst>();
        start.loadingSlider = slider;
        return start;
    }

    /// <summary>
    /// Level 1 is only an empty named object, so finding "Level 1" and losing "Start" shows that
    /// the scene switch happened.
    /// </summary>
    void RegisterScenes()
    {
        UnityHost.RegisterScene(0, "Start", () => BuildBoot());
        UnityHost.RegisterScene(1, "Level1", () => new GameObject("Level 1"));
    }

    [Fact]
    public void BootShowsAdsAndLoadsLevelOne()
    {
        RegisterScenes();
        Application.LoadLevel(0);
        // Three frames in, loading is expected to be under way but unfinished: the slider sits
        // strictly between 0 and 1, and the orientation is limited to the two landscape ones.
        Run(3);
        var slider = Object.FindObjectOfType<UISlider>();
        Assert.True(slider.value > 0f && slider.value < 1f);
        Assert.False(Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
        Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight);
        Assert.Equal(new[] { "13" }, Adunion4Unity.Instance.FullScreenAdsShown);
        Assert.True(AdmobInterstital.allowAds);
        Assert.Equal(1, AdMobPlugin.InterstitialCreateCount);
        Assert.Equal(1, AdMobPlugin.BannerCreateCount);
        Assert.Equal(1, AdMobPlugin.BannerShowCount);
        // Up to 50 more frames are allowed for the switch to level 1, which replaces the boot
        // scene.
        Assert.True(UnityHost.RunUntil(() => Application.loadedLevel == 1, 50));
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.NotNull(GameObject.Find("Level 1"));
        Assert.Null(GameObject.Find("Start"));
    }

    [Fact]
    public void FullGameUnlockedKeepsAdsOff()
    {
        // Stored before scene 0 loads, so the boot starts with the game unlocked and no ad is
        // expected to be created or shown.
        Assets.Scripts.System.Security.JEDataAccess.SetBool("fullGameUnlocked", true);
        RegisterScenes();
        Application.LoadLevel(0);
        Run(3);
        Assert.False(AdmobInterstital.allowAds);
        Assert.False(AdMobPlugin.showAds);
        Assert.Equal(0, AdMobPlugin.InterstitialCreateCount);
        Assert.Equal(0, AdMobPlugin.BannerCreateCount);
        Assert.Equal(0, AdMobPlugin.BannerShowCount);
    }

    [Fact]
    public void BannerIsCreatedOnceAfterStartAndFlipsState()
    {
        // With no AdMobPluginDemoScript in the scene yet, CreateAd is expected to do nothing.
        AdMobPluginDemoScript.CreateAd();
        Assert.Equal(0, AdMobPlugin.BannerCreateCount);
        var banner = new GameObject("Banner").AddComponent<AdMobPluginDemoScript>();
        banner.bannerId = "banner-id";
        // One frame lets the new component start; after it, two CreateAd calls give one banner and
        // one request, carrying the bannerId set here.
        Run(1);
        AdMobPluginDemoScript.CreateAd();
        AdMobPluginDemoScript.CreateAd();
        Assert.Equal(1, AdMobPlugin.BannerCreateCount);
        Assert.Equal("banner-id", AdMobPlugin.BannerId);
        Assert.Equal(1, AdMobPlugin.BannerRequestCount);
        // Show and hide count only changes of state: hiding a banner that was never shown does
        // nothing, and of two enables and two disables only the first of each counts.
        AdMobPluginDemoScript.DisableAd();
        Assert.Equal(0, AdMobPlugin.BannerHideCount);
        AdMobPluginDemoScript.EnabledAd();
        AdMobPluginDemoScript.EnabledAd();
        AdMobPluginDemoScript.DisableAd();
        AdMobPluginDemoScript.DisableAd();
        Assert.Equal(1, AdMobPlugin.BannerShowCount);
        Assert.Equal(1, AdMobPlugin.BannerHideCount);
    }

    [Fact]
    public void InterstitialShowsOnEveryThirdEnableAfterCreation()
    {
        var ad = new GameObject("Interstitial").AddComponent<AdmobInterstital>();
        AdmobInterstital.allowAds = false;
        AdmobInterstital.Create();
        AdmobInterstital.allowAds = true;
        // The expected 0 after this call means adCreated already holds true; clearing it lets the
        // next call create the one interstitial.
        AdmobInterstital.Create();
        Assert.Equal(0, AdMobPlugin.InterstitialCreateCount);

        AdmobInterstital.adCreated = false;
        AdmobInterstital.Create();
        Assert.Equal(1, AdMobPlugin.InterstitialCreateCount);
        // Six disable/enable cycles make six enables, and a show on every third gives the 3rd and
        // the 6th, so 2 shows.
        for (int i = 0; i < 6; i++)
        {
            ad.enabled = false;
            ad.enabled = true;
        }
        Assert.Equal(2, AdMobPlugin.InterstitialShowCount);
    }

    [Fact]
    public void BannerTesterForcesAdsOnEveryFrame()
    {
        new GameObject("Banner").AddComponent<AdMobPluginDemoScript>();
        new GameObject("Tester").AddComponent<BannerTester>();
        Run(1);
        Assert.Equal(1, AdMobPlugin.InterstitialShowCount);
        // After ads are switched off and the banner hidden, one frame of BannerTester is expected
        // to turn both back on without making a second interstitial.
        AdMobPlugin.showAds = false;
        AdMobPluginDemoScript.DisableAd();
        Run(1);
        Assert.True(AdMobPlugin.showAds);
        Assert.True(AdMobPlugin.BannerVisible);
        Assert.Equal(1, AdMobPlugin.InterstitialCreateCount);
    }
}

/*
 * Static banner-ad controller. Start copies the inspector banner id into shared static state and,
 * if startAdsOnStart is set, creates and shows the banner. Other scripts call the static CreateAd,
 * EnabledAd and DisableAd. Static flags make creation happen once per process and make show or
 * hide calls reach the plugin only when the enabled state changes.
 */
using System;
using UnityEngine;

public class AdMobPluginDemoScript : MonoBehaviour
{
	public static bool adCreated;
	public static bool adsEnabled;
	public static string bannerStaticId;
	public bool startAdsOnStart;
	public string bannerId = "ca-app-pub-0000000000000000/1111111111";
	public string iosBannerId = "ca-app-pub-0000000000000000/1111111111";
	public static bool bannerLoaded;
	/// <summary>
	/// Empty until some instance's Start stores an id, because the static constructor clears it, so
	/// it gates CreateAd.
	/// </summary>
	[NonSerialized]
	private static string createdBanner;

	static AdMobPluginDemoScript()
	{
		AdMobPluginDemoScript.adCreated = false;
		AdMobPluginDemoScript.adsEnabled = false;
		AdMobPluginDemoScript.bannerStaticId = "ca-app-pub-0000000000000000/1111111111";
		AdMobPluginDemoScript.bannerLoaded = false;
		AdMobPluginDemoScript.createdBanner = string.Empty;
	}
	public static bool CheckBannerStatus()
	{
		return false;
	}

	public static void CreateAd()
	{
		// When no Start has stored an id yet, creation is skipped without setting adCreated, so a
		// later call can still create the banner.
		if (string.IsNullOrEmpty(AdMobPluginDemoScript.createdBanner))
		{
			return;
		}
		MonoBehaviour.print("Started");
		// adCreated is static, so at most one banner view is created, however many instances or
		// callers there are.
		if (AdMobPluginDemoScript.adCreated)
		{
			return;
		}
		AdMobPluginDemoScript.adCreated = true;
		AdMobPluginDemoScript.createdBanner = AdMobPluginDemoScript.bannerStaticId;
		AdMobPlugin.CreateBannerView(AdMobPluginDemoScript.bannerStaticId);
		MonoBehaviour.print("Created Banner View");
		AdMobPlugin.RequestBannerAd(false);
		MonoBehaviour.print("Requested Banner Ad");
	}

	private void Start()
	{
		AdMobPluginDemoScript.bannerStaticId = this.bannerId;
		AdMobPluginDemoScript.createdBanner = AdMobPluginDemoScript.bannerStaticId;
		if (this.startAdsOnStart)
		{
			AdMobPluginDemoScript.CreateAd();
			AdMobPluginDemoScript.EnabledAd();
		}
	}

	public static void DisableAd()
	{
		// DisableAd and EnabledAd call the plugin only when adsEnabled flips, so repeated calls,
		// such as from Update each frame, hide or show once.
		if (!AdMobPluginDemoScript.adsEnabled)
		{
			return;
		}
		AdMobPluginDemoScript.adsEnabled = false;
		AdMobPlugin.HideBannerView();
	}

	public static void EnabledAd()
	{
		if (AdMobPluginDemoScript.adsEnabled)
		{
			return;
		}
		AdMobPluginDemoScript.adsEnabled = true;
		AdMobPlugin.ShowBannerView();
	}
}

/*
 * Interstitial-ad gate: Create builds the interstitial once, and each enable of this component
 * counts up and shows it periodically after creation.
 */
using UnityEngine;

public class AdmobInterstital : MonoBehaviour
{
	public static bool adCreated;

	public static int counter;

	public string bannerId = "ca-app-pub-0000000000000000/2222222222";

	public string iosBannerId = "ca-app-pub-0000000000000000/1111111111";

	private void Awake()
	{
		AdmobInterstital.bannerStaticId = this.bannerId;
	}

	public static void Create()
	{
		if (AdmobInterstital.adCreated)
		{
			return;
		}
		// Marked created before the allowAds check, so a call made while ads are off is not
		// retried later.
		AdmobInterstital.adCreated = true;
		if (!AdMobPlugin.debugMode && !AdmobInterstital.allowAds)
		{
			return;
		}
		AdMobPlugin.CreateInterstitial(AdmobInterstital.bannerStaticId);
	}

	private void OnEnable()
	{
		if (AdmobInterstital.adCreated)
		{
			// The counter grows after the check, so it goes from 0 to 1, 2, 3 and the fourth
			// enable shows and resets it. After that every third enable shows.
			if (AdmobInterstital.counter > 2)
			{
				if (AdMobPlugin.debugMode || AdmobInterstital.allowAds)
				{
					AdMobPlugin.ShowInterstitialView();
				}
				AdmobInterstital.counter = 0;
			}
		}
		AdmobInterstital.counter++;
	}

	public static bool allowAds = true;
	public static string bannerStaticId = "ca-app-pub-0000000000000000/2222222222";
}

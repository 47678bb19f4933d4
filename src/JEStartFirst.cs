/*
 * Locks rotation to landscape, shows a full-screen ad, loads scene loadnbr in the background, and
 * turns ads on or off from a stored unlock flag; each frame it re-enables the ad if allowed and
 * shows load progress.
 */
using UnityEngine;
public class JEStartFirst : MonoBehaviour {

public UISlider loadingSlider;
public int loadnbr =1;
private AsyncOperation aop;
private bool showAds=false;
    void Start () {
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;


   

        Adunion4Unity.Instance.ShowFullScreenAd("13");
        // With activation allowed, the loaded scene replaces this one as soon as loading
        // completes.
        aop= Application.LoadLevelAsync(loadnbr);
        aop.allowSceneActivation =true;
		



         // Ads go off only outside debug mode with the full game unlocked; debug mode always keeps
         // them on.
         if(!AdMobPlugin.debugMode && Assets.Scripts.System.Security.JEDataAccess.GetBool("fullGameUnlocked", false)){
	   	AdmobInterstital.allowAds=false;
	      		AdMobPlugin.showAds=false;
			print("Unregistering for AdMob Events - JEStartFirst");
	       		AdMobPluginDemoScript.DisableAd();
			showAds=false;
	   }else{
		AdmobInterstital.allowAds=true;
	   	AdmobInterstital.Create();
	   	AdMobPluginDemoScript.CreateAd();
		showAds=true;
   	   }
	}
	
	// Update is called once per frame
	void Update () {
        	if(showAds){		
			AdMobPluginDemoScript.EnabledAd();
        	}
		if(loadingSlider!=null)
		{
			// aop is set in Start, which Unity runs before the first Update.
			loadingSlider.sliderValue=aop.progress;
		}
	}
}

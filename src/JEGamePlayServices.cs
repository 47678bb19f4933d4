/*
 * Lets the player sign in and out of the social platform with two buttons, keeping a static flag
 * and a stored "signedIn" value in step with the result. A successful sign-in loads achievements
 * and then reports full progress on a configured achievement. Each frame, Update shows the sign-in
 * or the sign-out graphics to match.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Assets.Scripts.System.Security;
using GooglePlayGames;

public class JEGamePlayServices : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		// Handlers are subscribed here, so both button fields must be assigned before Start runs.
		signInButton.OnFullButtonClick += SignIn;
		signOutButton.OnFullButtonClick += SignOut;
	}

	public GameObject signInButtonGraphics;
	public ButtonClicked signInButton;

	public GameObject signOutButtonGraphics;
	public ButtonClicked signOutButton;

	void SignOut(ButtonClicked sender, bool Clicked){
		PlayGamesPlatform.Instance.SignOut();
		JEDataAccess.SetBool("signedIn", false);
		hasSignedIn = false;
	}

	public void SignIn(ButtonClicked sender, bool Clicked)
	{
		Social.localUser.Authenticate(OnAuthenticated);
	}

	// Callback method for authentication of GooglePlayGames. This method is passed into GooglePlayGames Authenticate call.
	public void OnAuthenticated(bool result)
	{	
		Debug.Log("GPGUI: Got Login Response: " + result.ToString());
		// The flag and the stored value both take the result, so a failed attempt also clears
		// them.
		hasSignedIn = result;
		JEDataAccess.SetBool("signedIn", result);
		if(result){
			Social.LoadAchievements(OnAchievementsLoaded);
		}
	}

	public void OnUnlockAchievement(bool result)
	{	
		Debug.Log("JELevelData: OnUnlockAchievement " + result.ToString());
	}

	public void OnAchievementsLoaded(IAchievement[] achievements)
	{	
		Debug.Log("GPGUI: Loaded Achievements: " + achievements.Length);
		
		// A progress of 100 marks the achievement as unlocked; the loaded list is only logged.
		Social.ReportProgress(loggedInAchievementId, 100.0f, OnUnlockAchievement);
	}

	// Update is called once per frame
	void Update () {
		if(signInButtonGraphics == null || signOutButtonGraphics == null){
			return;
		}
		
		// Either the static flag or the platform's own authenticated state is enough to show the
		// sign-out graphics.
		if(hasSignedIn || (Social.localUser != null && Social.localUser.authenticated)){
			signInButtonGraphics.SetActive(false);
			signOutButtonGraphics.SetActive(true);
			return;
		}
		
		//If the user is not authenticated, show the SignIn button
		signOutButtonGraphics.SetActive(false);
		signInButtonGraphics.SetActive(true);
	}
	
	/// <summary>
	/// Static, so it is shared by every instance.
	/// </summary>
	public static bool hasSignedIn = false;
	
	public string loggedInAchievementId = "YOUR_ACHIEVEMENT_ID";
	public string iosloggedInAchievementId = "";
}

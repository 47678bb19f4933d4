using UnityEngine;

public class JEOpenWebLink : MonoBehaviour 
{
	public ButtonClicked activationButton;
	public string link = "www.studio.example";
	public string iosLink = "www.studio.example";
	public string wpLink = "www.studio.example";
	// Use this for initialization
	void Start () {
		activationButton.OnFullButtonClick += NotificationStatus;
	}

    public void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
#if UNITY_IPHONE
        Application.OpenURL(iosLink);
#elif UNITY_WP8
        Application.OpenURL(wpLink);
#else
        Application.OpenURL(link);
#endif
    }
}

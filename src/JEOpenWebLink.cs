using UnityEngine;

public class JEOpenWebLink : MonoBehaviour 
{
	public ButtonClicked activationButton;
	public string link = "www.studio.example";
	public string iosLink = "www.studio.example";
	public string wpLink = "www.studio.example";
	// Use this for initialization
	void Start () {
		// The handler is empty, so the button has no effect.
		activationButton.OnFullButtonClick += NotificationStatus;
	}

    public void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
    }
}

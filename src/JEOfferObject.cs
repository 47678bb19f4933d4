/*
 * Fires offerActive or offerInactive at Start according to whether offerTrigger is the running
 * offer, then polls each frame and fires again only when that state flips; while active it also
 * shows the time left in an optional label.
 */
using UnityEngine;

public class JEOfferObject : MonoBehaviour {

	public JEOfferManager.Offers offerTrigger;
	public OnTriggerInteraction offerActive;
	public OnTriggerInteraction offerInactive;


	public UILabel offerTimeLeft;

	bool offerWasActive = false;
	void Start()
	{		
		offerWasActive = (JEOfferManager.GetActiveOffer() == offerTrigger);
		Debug.Log(this.gameObject.name + " triggering on offer " + offerTrigger + " is active " + offerWasActive); 
		if (offerWasActive)
		{
			offerActive.Trigger();
		}
		else
		{
			offerInactive.Trigger();
		}
	}
	

	void Update ()
	{
		if (offerWasActive && offerTimeLeft != null)
			offerTimeLeft.text = Globals.TimeLeftToString(JEOfferManager.GetOfferTimeLeftSeconds());

		bool isActive = (JEOfferManager.GetActiveOffer() == offerTrigger);
		if (offerWasActive != isActive)
		{
			offerWasActive = isActive;
			if (offerWasActive)
			{
				offerActive.Trigger();
			}
			else
			{
				offerInactive.Trigger();
			}
		}
	}
}

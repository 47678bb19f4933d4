/*
 * On each enable, queues offer without duplicates so JEOfferManager's Start starts it regardless
 * of the roll.
 */
using UnityEngine;

public class JEOfferRequest : MonoBehaviour {
	
	public JEOfferManager.Offers offer;
	void OnEnable()
	{
		if (!JEOfferManager.requestedOffers.Contains(offer))
			JEOfferManager.requestedOffers.Add(offer);
	}
}

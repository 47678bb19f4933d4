/*
 * Runs timed sale offers whose state is kept in storage through JEDataAccess. On Start the
 * component starts at most one eligible offer, filtered by player level, a per-offer check,
 * spacing limits and a random roll or pending request, and stores its end time, length and id.
 * Static GetActiveOffer and GetOfferTimeLeftSeconds load that stored state once, then answer from
 * static fields that price helpers and other components poll. Update notices the active offer
 * expiring and fires its end interaction.
 */
using UnityEngine;
using System;
using Assets.Scripts.System.Security;

public class JEOfferManager : MonoBehaviour {

	
	public bool debugRemoveOldOffersOnStartup = false;

	public enum Offers
	{
		None,
		CoinOffer1,
		CoinOffer2,
		WeaponRifleUpgrade,
		ItemSale,
		StarSale,
		HuntingRifleSale,
		AssualtRifleSale,
		RevolverSale,
		UziSale,
		FireAxeSale,
		ShurikenSale,
		BatSale,
		ColtSale,
		M16Sale,
		KnifeSale,
		CoachgunSale,
		ShotgunSale,
		M99Sale,
		M60Sale,
		KAC_PDWSale,
	};

	[System.Serializable]
	public class CoinOffer
	{
		public JEOfferManager.Offers offer;
		public float factor;		
	}

	[System.Serializable]
	public class OfferFrequency
	{
		public JEOfferManager.Offers offer;
		public int requiredPlayerLevel;
		public int offerLengthSeconds = 2*60;
		public System.DayOfWeek[] triggerDays;
		public float dayFreqLimit = 1;
		[Range(0,100)]
		public float probability = 1;

		public OnTriggerInteraction onStarted;
		public OnTriggerInteraction onEnded;

		/// <summary>
		/// A listed trigger day matching today's local day returns 100, which always beats Start's
		/// roll because that roll is at most 99.9; with no days the plain probability is used.
		/// </summary>
		public float probabilityCalculated
		{
			get
			{
				if (triggerDays == null || triggerDays.Length == 0)
					return probability;

				foreach(System.DayOfWeek a in triggerDays)
				{
					if (System.DateTime.Now.DayOfWeek == a)
						return 100;
				}

				return probability;
			}
		}
		public virtual bool IsOfferOk()
		{
			return true;
		}
	}

	[System.Serializable]
	public class WeaponOffer : OfferFrequency
	{		
		public GlobalStatistics.JEWeapon.Weapons[] weaponNotPurchased;
	
		/// <summary>
		/// Passes when any listed weapon is still unbought; a null list passes, while an empty
		/// array fails.
		/// </summary>
		public override bool IsOfferOk()
		{
			if (weaponNotPurchased == null)
				return true;

			foreach(GlobalStatistics.JEWeapon.Weapons a in weaponNotPurchased)
			{
				if (!JEWeaponMenuManager.WeaponBought(a))
					return true;
			}

			return false;
		}
	}
	public OfferFrequency[] offerSettings;
	public WeaponOffer[] weaponOffers;
	public static BetterList<JEOfferManager.Offers> requestedOffers = new BetterList<JEOfferManager.Offers>();
	public float daysBetweenAnyOffer = 0.5f;




	private OfferFrequency activeOffer = null;
	static bool checkedOffer = false;
	static Offers currentOffer = Offers.None;

	static int offerLength = 0;
	static DateTime nextOfferEnds;
	static DateTime lastOfferEnded = DateTime.MinValue;




	static bool checkedOfferTime = false;

	/// <summary>
	/// The first entry whose offer is active supplies the factor; with no match the result is 1, so
	/// prices stay unchanged outside an offer.
	/// </summary>
	public static float GetFactor(CoinOffer[] offers)
	{
		if (offers != null)
		{
			foreach(CoinOffer a in offers)
			{
				if (a != null && GetActiveOffer() == a.offer)
				{
					return a.factor;
				}
			}
		}

		return 1;
	}

	public static int GetNewPriceRounded(CoinOffer[] offers, int originalPrice)
	{
		// E.g. price 250 with factor 0.7 gives 175.
		int p = (int)(Mathf.RoundToInt(originalPrice * GetFactor(offers)));
        return p;
	}


	public static Offers GetActiveOffer()
	{
		if (!checkedOffer)
		{
			try
			{
				currentOffer = (Offers)JEDataAccess.GetInt("activeOffer");						
				Debug.Log("Active offer loaded " + currentOffer);
			}
			catch(Exception)
			{
				currentOffer = Offers.None;
			}

			checkedOffer = true;			
		}

		// Every return passes this check, so an expired offer is reported as None.
		if (GetOfferTimeLeftSeconds() <= 0)
			currentOffer = Offers.None;

		return currentOffer;
	}

	public static int GetOfferTimeLeftSeconds()
	{
		if (!checkedOfferTime)
		{
			offerLength = JEDataAccess.GetInt("offerLength");						

			DateTime temp;

			if (DateTime.TryParse(JEDataAccess.GetString("offerTime"), out temp))
			{
				// The stored end seeds lastOfferEnded too, which Start uses for spacing between
				// any two offers.
				lastOfferEnded = nextOfferEnds = temp;

				Debug.Log("Offer ended loaded " + lastOfferEnded + " Offer Length " + offerLength);
			}

			checkedOfferTime = true;
		}

		TimeSpan s = nextOfferEnds - DateTime.UtcNow;

		// A remaining span longer than the offer's own length is treated as ended: the offer is
		// cleared, its end kept as lastOfferEnded and the end time reset to now.
		if (s.TotalSeconds > offerLength)
		{
			Debug.Log("Offer ended");
			if (currentOffer != Offers.None)
			{
				lastOfferEnded = nextOfferEnds;
				currentOffer = Offers.None;
			}

			nextOfferEnds = DateTime.UtcNow;
			return 0;
		}


		return (int)s.TotalSeconds + 1;
	}


	/// <summary>
	/// Marks both loaders as done after setting the statics, so later calls do not reload from
	/// storage over them; the per-offer lastOfferTime key feeds that offer's own dayFreqLimit
	/// spacing in later Starts.
	/// </summary>
	public void StartOffer(OfferFrequency of)
	{
		

		DateTime newDateTime = DateTime.UtcNow.AddSeconds(of.offerLengthSeconds);
		
		JEDataAccess.SetString("offerTime", newDateTime.ToString());
		JEDataAccess.SetInt("offerLength", of.offerLengthSeconds);
		JEDataAccess.SetInt("activeOffer",(int)of.offer);

		JEDataAccess.SetString("lastOfferTime" + ((int)of.offer).ToString(), newDateTime.ToString());

		offerLength = of.offerLengthSeconds;
		nextOfferEnds = newDateTime;
		currentOffer = of.offer;
		activeOffer = of;

		checkedOffer = true;
		checkedOfferTime = true;

		of.onStarted.Trigger();
	}

	void Start()
	{

		// Each enum value starts at MinValue, so an offer never stored counts as far past its
		// spacing limit.
		Array temp = Enum.GetValues(typeof(Offers));
		System.Collections.Generic.Dictionary<int,DateTime> lastTimeOffers = new System.Collections.Generic.Dictionary<int,  DateTime>();
		foreach(int i in temp)
		{
			lastTimeOffers.Add(i, DateTime.MinValue);
		}

		// Calling GetActiveOffer first marks storage as loaded, so the cleared offer is not
		// reloaded later; per-offer times are skipped, leaving every offer eligible by spacing.
		if (debugRemoveOldOffersOnStartup)
		{
			GetActiveOffer();			
			Debug.Log ("Removing old active offers");
			currentOffer = Offers.None;
			lastOfferEnded = DateTime.MinValue;
		}
		else
		{
			foreach(int i in temp)
			{
				string strDate = JEDataAccess.GetString("lastOfferTime" + i.ToString());			
				DateTime newTime = DateTime.MinValue;
				if (DateTime.TryParse(strDate, out newTime))
				{
					lastTimeOffers.Remove(i);
					lastTimeOffers.Add(i, newTime);
				}
			}
		}

		System.Collections.Generic.List<OfferFrequency> fullOffers = new System.Collections.Generic.List<OfferFrequency>();

		if (offerSettings != null && offerSettings.Length > 0)
			fullOffers.AddRange(offerSettings);

		if (weaponOffers != null && weaponOffers.Length > 0)
			fullOffers.AddRange(weaponOffers);
			
		//Check if an offer is active
		if (GetActiveOffer() != Offers.None)
		{
			// Reattaching the matching settings lets Update fire its end interaction later;
			// returning keeps a second offer from starting.
			foreach(OfferFrequency o in fullOffers)
			{
				if (o.offer == GetActiveOffer())
					activeOffer = o;
			}
			
			return;
		}

		TimeSpan ts = (DateTime.UtcNow - lastOfferEnded);

		Debug.Log("Time since last offer " + ts.TotalDays);
		// Blocks new offers within daysBetweenAnyOffer of the last end unless that end lies in the
		// future; with 0.5, an end 6 hours ago blocks and 13 hours ago does not.
		if (!(lastOfferEnded > DateTime.UtcNow) && ts.TotalDays < daysBetweenAnyOffer)
		{
			return;
		}
		
		//Check for offerings
		foreach(OfferFrequency o in fullOffers)
		{
			if (o.requiredPlayerLevel > GlobalStatistics.level)
				continue;

			if (!o.IsOfferOk())
				continue;

			DateTime lastTimeTemp = DateTime.MinValue;
			lastTimeOffers.TryGetValue((int)o.offer, out lastTimeTemp);
			TimeSpan s = (DateTime.UtcNow - lastTimeTemp);
			
			Debug.Log("Day diff since last offer " + s.TotalDays);
			if (s.TotalDays > o.dayFreqLimit)
			{

				float rand = UnityEngine.Random.Range(0, 99.9f);
				bool startOffer = rand < o.probabilityCalculated;
				Debug.Log("Random Number " + rand + " probability " + o.probabilityCalculated);

				// A pending request overrides a failed roll, but is consumed only once this offer
				// has passed level, check and spacing.
				if (requestedOffers.Contains(o.offer))
				{
					Debug.Log("Offer has been requested!");
					startOffer = true;
					requestedOffers.Remove(o.offer);
				}

				if (startOffer)
				{
					Debug.Log("Starting offer " + o.offer);
					StartOffer(o);
					return;
				}
			}
		}
	}	

	void Update()
	{
		if (activeOffer == null)
			return;

		// GetActiveOffer turns None when time runs out; the end interaction then fires once, since
		// activeOffer is cleared.
		bool started = (GetActiveOffer() == activeOffer.offer);
		
		if (!started)
		{
			Debug.Log("Offer Ended " + activeOffer.offer);
			if (JEWeaponMenuManager.manager != null)
				JEWeaponMenuManager.manager.SetFrontMenuInfo();

			activeOffer.onEnded.Trigger();
			activeOffer = null;
			
		}				
	}
}

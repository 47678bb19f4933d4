using UnityEngine;
using Assets.Scripts.System.Security;

public class JEAppRate : MonoBehaviour
{
	public bool triggerRateOnActivation;
	public static bool TriggerRateNextMenu
	{
		get
		{
			return JEDataAccess.GetBool("triggerRate", false);
		}
		set
		{
			JEDataAccess.SetBool("triggerRate", value);
		}
	}
	public bool debug;
	public OnTriggerInteraction onRated;
	public OnTriggerInteraction onNeverRate;
	public OnTriggerInteraction onNotRightNow;
	public ButtonClicked rateButton;
	public ButtonClicked notRightNowButton;
	public ButtonClicked neverRateButton;

	public string bundleVersion = "com.IxneRix.ZombieDefence";
	public string iosVersion = "com.IxneRix.ZombieDefence";
	public static int Serialize(byte[] data, int startPos)
	{
		startPos = JEDataSerialization.Serialize(data, startPos, HasRated);
		return startPos;
	}
	public static int Deserialize(byte[] data, int startPos)
	{
		HasRated = JEDataSerialization.DeserializeBool(data, ref startPos);
		return startPos;
	}
	public int debugTimesStarted;
	public int timesReachedBeforeTrigger;
	public OnTriggerInteraction notYetRated;
	private static bool loadedTriggeredTimes;
	private static int triggeredTimes;
	private static bool onlyOncePerStart;
	public static int TriggeredTimes
	{
		get
		{
			if(loadedTriggeredTimes == false)
			{
				triggeredTimes = JEDataAccess.GetInt("triggeredRate", 0);
				loadedTriggeredTimes = true;
			}
			return triggeredTimes;
		}
		set
		{
			if(onlyOncePerStart == false)
			{
				JEDataAccess.SetInt("triggeredRate", value);
				triggeredTimes = value;
				loadedTriggeredTimes = true;
				onlyOncePerStart = true;
			}
		}
	}


	private static bool loadedRated;
	private static bool hasRated;
	public static bool HasRated
	{
		get
		{
			if(loadedRated == false)
			{
				hasRated = JEDataAccess.GetBool("hasRated", false);
				loadedRated = true;
			}
			return hasRated;
		}
		set
		{			
			JEDataAccess.SetBool("hasRated", value);
			hasRated = value;
			loadedRated = true;
		}
	}

	private static bool loadedNeverRate;
	private static bool neverRate;
	public static bool NeverRate
	{
		get
		{
			if(loadedNeverRate == false)
			{
				neverRate = JEDataAccess.GetBool("neverRate", false);
				loadedNeverRate = true;
			}
			return neverRate;
		}
		set
		{			
			JEDataAccess.SetBool("neverRate", value);
			neverRate = value;
			loadedNeverRate = true;
		}
	}

	void Start()
	{
		rateButton.OnFullButtonClick += RateButtonClicked;
		neverRateButton.OnFullButtonClick += NeverRateButtonClicked;
		notRightNowButton.OnFullButtonClick += NotNowRateButtonClicked;
		TriggeredTimes++;
		debugTimesStarted = TriggeredTimes;
	}
	public void RateButtonClicked(ButtonClicked sender, bool Clicked)
	{
		TriggerRate();
	}
	public void NeverRateButtonClicked(ButtonClicked sender, bool Clicked)
	{
		NeverRate = true;
		onNeverRate.Trigger();
	}
	public void NotNowRateButtonClicked(ButtonClicked sender, bool Clicked)
	{
		// The count's setter writes once per start and Start has used it: let this reset through.
		onlyOncePerStart = false;
		TriggeredTimes = 0;
		TriggerRateNextMenu = false;
		onNotRightNow.Trigger();
	}

	public static event System.Action RateApp
	{
		add
		{
			rateApp += value;
		}
		remove
		{
			rateApp -= value;
		}
	}
	private static System.Action rateApp;
	
	public void TriggerRate()
	{
		if(HasRated && !debug) return;
		HasRated = true;
		
		#if UNITY_EDITOR
		
		#elif UNITY_IPHONE
		Application.OpenURL("itms-apps://itunes.apple.com/app/id" + iosVersion);
		#elif UNITY_ANDROID
		Application.OpenURL("market://details?id=" + bundleVersion);
		#endif
		onRated.Trigger();
	}
	void OnEnable()
	{
		if(triggerRateOnActivation) TriggerRate();
		if((HasRated == false && NeverRate == false && (TriggerRateNextMenu || TriggeredTimes >= timesReachedBeforeTrigger)) || debug)
		{
			notYetRated.Trigger();
		}
	}
}

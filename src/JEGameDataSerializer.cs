/*
 * Writes game progress into a byte array supplied by the caller, and later reads such an array
 * back into game state. Both directions go through one instance that is created on demand and kept
 * across scene loads. The static entry points make sure that instance exists, copy their arguments
 * into its fields and start a coroutine. Each coroutine does all its work before its only yield,
 * so the holder's completed callback runs before the entry point returns. The layout is a fixed
 * header of six ints followed by sections that other classes write and read in a fixed order.
 */
using UnityEngine;
using System;
using System.Collections;
using Assets.Scripts.Items;

public class JEGameDataSerializer : MonoBehaviour
{	
	/// <summary>
	/// Passes results between this serializer and the code that asked for a load or save. The
	/// completed callback receives the holder itself.
	/// </summary>
	public class CloudSaveLoadHolder
	{
		public bool loadSuccess = false;
		public int fileVersion = 0;
		public bool loadComplete = false;
		public bool localTest = false;
		public byte[] mySaveState = null;
		public System.Action<CloudSaveLoadHolder> completed;
		public GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game;
	};

	public bool running = false;
	public byte[] dataSerialized = null;
	
	private int startPos = 0;
	private byte[] mySaveState = null;
	private int saveVersion = 0;
	CloudSaveLoadHolder caller = null;
	
	private static JEGameDataSerializer singleton = null;
	
	/// <summary>
	/// Awake is called directly so that singleton is set before the entry point uses it. If Awake
	/// has already run, its singleton == this check makes this call do nothing.
	/// </summary>
	private static void CreateInstance()
	{
		if (singleton == null) 
		{
			GameObject singletonObject = new GameObject("Data Serializer");
			JEGameDataSerializer localSingleton = singletonObject.AddMissingComponent<JEGameDataSerializer>();		
			localSingleton.Awake();
		}
	}
	
	/// <summary>
	/// Skips the fixed marker, reads the save version after it and compares it with the stored
	/// "saveVersion". Returns true when the cloud value is greater.
	/// </summary>
	public static bool NewVersion(byte[] data)
	{
		int startPos = 0;
		JEDataSerialization.DeserializeInt(data, ref startPos);
		int cloudSaveVersion = JEDataSerialization.DeserializeInt(data, ref startPos);
		int localSaveVersion = Assets.Scripts.System.Security.JEDataAccess.GetInt("saveVersion", 0);
		// Equal versions return false. For example, cloud 4 against local 4 is not newer, and a
		// missing local key counts as 0.
		if (cloudSaveVersion > localSaveVersion)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public static void SerializeData(CloudSaveLoadHolder caller, int saveVersion, int startPos, byte[] mySaveState)
	{
		CreateInstance();
		singleton.StartSerialization(caller, saveVersion, startPos, mySaveState);
	}
	
	public static void DeserializeData(CloudSaveLoadHolder caller, byte[] incomingData)
	{
		CreateInstance();
		singleton.DeSerializeData(caller, incomingData);
	}
	
	
	/// <summary>
	/// The first instance detaches from its parent so that DontDestroyOnLoad, which applies only to
	/// root objects, keeps it alive. Any later instance destroys itself.
	/// </summary>
	void Awake()
	{
		if (singleton == this)
			return;
		
		if (singleton == null)
		{
			singleton = this;
			gameObject.transform.parent = null;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The arguments are stored in fields because SerializeAllData takes no parameters. It writes
	/// from the given startPos onward.
	/// </summary>
	public void StartSerialization(CloudSaveLoadHolder caller, int saveVersion, int startPos, byte[] mySaveState)
	{
		this.caller = caller;
		this.saveVersion = saveVersion;
		this.startPos = startPos;
		this.mySaveState = mySaveState;
		running = true;
		StartCoroutine(SerializeAllData());
	}
	
	public void DeSerializeData(CloudSaveLoadHolder caller, byte[] incomingData)
	{
		this.caller = caller;
		this.mySaveState = incomingData;
		
		StartCoroutine(DeSerializeAllData());
	}
	
	IEnumerator DeSerializeAllData()
	{
		// This local startPos shadows the field, so reading always begins at offset 0.
		int startPos = 0;
		byte[] data = mySaveState;
		
		// The first int is the constant that SerializeAllData writes first.
		caller.fileVersion = JEDataSerialization.DeserializeInt(data, ref startPos);
		saveVersion = JEDataSerialization.DeserializeInt(data, ref startPos);
		
		int localSaveVersion = Assets.Scripts.System.Security.JEDataAccess.GetInt("saveVersion", 0);
		// The incoming version overwrites the stored one before any other value is applied.
		Assets.Scripts.System.Security.JEDataAccess.SetInt("saveVersion", saveVersion);
		
		Assets.Scripts.System.Security.JEDataAccess.SetInt("PlayerCoins", JEDataSerialization.DeserializeInt(data, ref startPos) );
		Assets.Scripts.System.Security.JEDataAccess.SetInt("PlayerXp", JEDataSerialization.DeserializeInt(data, ref startPos) );
		
		GlobalStatistics.Stjarnor = JEDataSerialization.DeserializeInt(data, ref startPos);
        GlobalStatistics.TotalAssignedStars = JEDataSerialization.DeserializeInt(data, ref startPos);
        
		// Each reader takes the current offset and returns the offset just past its section. The
		// order must match SerializeAllData exactly, or every later section reads the wrong bytes.
		startPos = JEWeaponMenuManager.DeserializeWeaponsBought(data, startPos);			
		
		startPos = GlobalStatistics.levelList.DeSerializeAllLevels(data, startPos);
		
		startPos = JEItemBase.DeserializeAllItems(data, startPos);
		startPos = JEMenuLoader.Deserialize(data, startPos);
						
		startPos = JEGUILevelUpManager.Deserialize(data, startPos);
		
		startPos = GlobalStatistics.DeserializeKills(data, startPos);
		
		startPos = JEHUDSkillSlot.DeserializeSelectedSkills(data, startPos);
		
		startPos = GlobalStatistics.DeserializeTalents(data, startPos);
		
		startPos = JESniperStoreController.DeserializePurchases(data, startPos);
		
		startPos = JEAppRate.Deserialize(data, startPos);
		
		GlobalStatistics.ReadLevelFile(0);
			
		JELevelCompletedTrigger.ReRunAllChecks();
		
		// An exception in any reader ends the coroutine before this point, so loadSuccess stays
		// false and completed is not called.
		caller.loadSuccess = true;
		if (caller.completed != null )
			caller.completed(caller);
			
		yield return null;
	}
	
	IEnumerator SerializeAllData()
	{
		int killsRefPos = 0;
		int totalFound = 0;
		
		// This fixed marker is the int that NewVersion skips.
		startPos = JEDataSerialization.Serialize(mySaveState, startPos, 12345);
		startPos = JEDataSerialization.Serialize(mySaveState, startPos, saveVersion);
		// These four header values match the four reads in DeSerializeAllData: coins, xp, stars
		// and assigned stars.
		startPos = JEDataSerialization.Serialize(mySaveState, startPos, GlobalStatistics.AllaMynt);
		startPos = JEDataSerialization.Serialize(mySaveState, startPos, GlobalStatistics.CurrentXp);
		startPos = JEDataSerialization.Serialize(mySaveState, startPos, GlobalStatistics.Stjarnor);
        startPos = JEDataSerialization.Serialize(mySaveState, startPos, GlobalStatistics.TotalAssignedStars);
        
		startPos = JEWeaponMenuManager.SerializeWeaponsBought(mySaveState, startPos);		
		
		startPos = GlobalStatistics.levelList.SerializeAllLevels(mySaveState, startPos);
		
		startPos = JEItemBase.SerializeAllItems(mySaveState, startPos);
		startPos = JEMenuLoader.Serialize(mySaveState, startPos);	
		startPos = JEGUILevelUpManager.Serialize(mySaveState, startPos);
		
		// This records the offset where the kills section begins. It is passed to SerializeKills
		// along with counters reset to zero.
		int firstKillsSerialize = startPos;
		killsRefPos = 0;
		totalFound = 0;
		bool completed = false;
		
		startPos = GlobalStatistics.SerializeKills(mySaveState, startPos, firstKillsSerialize, ref killsRefPos, ref totalFound, out completed);
			
		startPos = JEHUDSkillSlot.SerializeSelectedSkills(mySaveState, startPos);
		
		startPos = GlobalStatistics.SerializeTalents(mySaveState, startPos);	
		
		startPos = JESniperStoreController.SerializePurchases(mySaveState, startPos);
		startPos = JEAppRate.Serialize(mySaveState, startPos);
		
		// The caller's own array is handed back, and the field startPos keeps the end offset.
		caller.mySaveState = mySaveState;
		if (caller.completed != null )
			caller.completed(caller);
		
		yield return null;
	}
}

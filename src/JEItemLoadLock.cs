/*
 * Hides the object on Start if its saved flag is set, but lets it appear again with chance
 * probabilityToReSpawn. Otherwise, and when triggerOnDeath is set, it sets the flag when its
 * ActionBase raises the death event.
 */
using UnityEngine;
using Assets.Scripts.System.Security;

public class JEItemLoadLock : MonoBehaviour {

	public string uniqueIdentifier = "mustBeUniqueInScene";
	public bool hasHappened = false;
	public bool triggerOnDeath = true;


	[Range(0, 1.0f)]
	public float probabilityToReSpawn = 0.05f;
	// Use this for initialization
	void Start () {
		hasHappened = JEDataAccess.GetBool ("JEItemLoadLock" + uniqueIdentifier, false);
		if (hasHappened) {
			// With 0.05, only rolls below 0.05 keep the object, which is about one start in
			// twenty.
			float random = UnityEngine.Random.Range (0, 1.0f);
			if (random >= probabilityToReSpawn) {
				gameObject.SetActive (false);
				return;
			}
		} 
		ActionBase ab;
		if (triggerOnDeath && Globals.GetActionOnObject(gameObject, out ab))
		{
			ab.OnDeathEvent += DeathNotification;
		}
	}

	void DeathNotification()
	{
		JEDataAccess.SetBool ("JEItemLoadLock" + uniqueIdentifier, true);
		hasHappened = true;
	}
}

/*
 * Fires every listed trigger when enabled, then fires again each time more than
 * activateEverySeconds passes, until activateTimes firings are done, and then disables itself.
 * While the system is paused neither the timer nor the count advances.
 */
using UnityEngine;
using System.Collections.Generic;

public class JEOnTriggerStarter : MonoBehaviour {

	public List<OnTriggerInteraction> onTriggersToActivate = new List<OnTriggerInteraction>();
	public float activateEverySeconds = 1.0f;
	public int activateTimes = 1;
	int nbrActive = 0;
	float activeTime = 0;

	void OnEnable()
	{
		// The count is reset so that re-enabling restarts the whole sequence. For example,
		// activateTimes 3 fires at enable, after just over 1 s and after just over 2 s.
		nbrActive = 0;
		Trigger ();
	}

	public void Trigger()
	{
		foreach (OnTriggerInteraction ont in onTriggersToActivate) {
			ont.Trigger();
		}
		nbrActive++;
		activeTime = 0;
	}
	
	void Update()
	{
		if (JEEnginePause.SystemPaused == true)
			return;
		if (nbrActive >= activateTimes) {
			enabled = false;
			return;
		}
		if (activeTime > activateEverySeconds) {
			Trigger ();
		}
		activeTime += Time.deltaTime;
	}
}

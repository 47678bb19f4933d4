/*
 * Static registry of receivers grouped by trigger name. Trigger runs every registered receiver.
 * When a trigger finds no receiver, or is persistent, its name is recorded so that receivers
 * created later react in Awake. A non-persistent recorded trigger is used up by the first receiver
 * to wake, while a persistent one replays for every later receiver.
 */
using UnityEngine;
using System.Collections.Generic;

public class JESystemTriggerReceiver : MonoBehaviour
{
	public JESystemTrigger.Triggers triggerReaction;
	public OnTriggerInteraction onActivation;
	public List<GameObject> enableOnActivation;
	public List<GameObject> disableOnActivation;
    public ButtonClicked triggerClickOnButton;

	/// <summary>
	/// A receiver leaves its list when it is destroyed.
	/// </summary>
	public static Dictionary<string, List<JESystemTriggerReceiver>> receivers = new Dictionary<string, List<JESystemTriggerReceiver>>();
    /// <summary>
    /// Maps a trigger name to its persistence flag.
    /// </summary>
    public static Dictionary<string, bool> unansweredReactions = new Dictionary<string, bool>();
	
	void Awake()
	{
		List<JESystemTriggerReceiver> r = null;
		if (!receivers.TryGetValue(triggerReaction.ToString(), out r))
		{
			r = new List<JESystemTriggerReceiver>();
			receivers.Add(triggerReaction.ToString(), r);
		}
		// The receiver is registered before any replay, so it is in the list when later triggers
		// arrive.
		r.Add(this);

        bool persistent = false;
        if (unansweredReactions.TryGetValue(triggerReaction.ToString(), out persistent))
        {
            if (!persistent)
                unansweredReactions.Remove(triggerReaction.ToString());
            TriggerAll();
        }
	}

	void OnDestroy()
	{
		receivers[triggerReaction.ToString()].Remove(this);
	}

	public void TriggerAll()
	{
		onActivation.Trigger();
		foreach (GameObject obj in enableOnActivation)
			obj.SetActive(true);
		foreach (GameObject obj in disableOnActivation)
			obj.SetActive(false);

        if (triggerClickOnButton != null)
            triggerClickOnButton.OnClick();
	}
	
	/// <summary>
	/// A name whose receivers were all destroyed still has an empty list, so a non-persistent
	/// trigger sent then is dropped and not stored.
	/// </summary>
	public static void Trigger(JESystemTrigger.Triggers trigger, bool persistant)
	{
        List<JESystemTriggerReceiver> r = null;
		if (receivers.TryGetValue(trigger.ToString(), out r))
		{
			foreach (JESystemTriggerReceiver receiver in r)
				receiver.TriggerAll();

            if (!persistant)
                return;
		}

        // The first recorded flag is kept; a later call with a different persistence value does
        // not change it.
        if (!unansweredReactions.ContainsKey(trigger.ToString()))
        {
            unansweredReactions.Add(trigger.ToString(), persistant);
        }
	}
}

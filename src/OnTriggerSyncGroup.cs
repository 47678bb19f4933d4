/*
 * Runs OnTriggerInteraction calls one after another. Members queue each trigger, reset or instant
 * reset here, and Update starts the oldest queued call only after the previously started member
 * has stopped running. The group flag is passed so the call isn't queued again.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnTriggerSyncGroup : MonoBehaviour
{
    public class TriggerWithAction
    {
        public OnTriggerInteraction trigger;
        public TriggerType type;
        public TriggerWithAction(TriggerType tt, OnTriggerInteraction trigger) { type = tt; this.trigger = trigger; }
    }

    public enum TriggerType { Trigger, Reset, InstantReset }

    /// <summary>
    /// The member started most recently; the queue waits for it.
    /// </summary>
    private OnTriggerInteraction current;
    private List<TriggerWithAction> enqueuedTrigger = new List<TriggerWithAction>();

    public void Enqueue(TriggerType tType, OnTriggerInteraction trigger)
    {
        enqueuedTrigger.Add(new TriggerWithAction(tType, trigger));
    }

    public void ExecuteNext()
    {
        if (enqueuedTrigger.Count <= 0) return;
        // Starts at most one entry per frame, on a frame where the last started member is null or
        // no longer IsRunning.
        if (current == null || !current.IsRunning)
        {
            current = enqueuedTrigger[0].trigger;
            switch (enqueuedTrigger[0].type)
            {
                case TriggerType.Trigger: current.OnTrigger(true); break;
                case TriggerType.Reset: current.ResetGroup(); break;
                case TriggerType.InstantReset: current.ResetInstant(true); break;
            }
            enqueuedTrigger.RemoveAt(0);
        }
    }

    private void Update()
    {
        ExecuteNext();
    }
}

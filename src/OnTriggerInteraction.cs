/*
 * Runs a timed set of on/off switches for Unity objects. Triggering turns on the activate list and
 * turns off the deactivate list, each entry either at once or after its own delay. Resetting plays
 * those lists backwards, or plays a separate on-reset set. Update counts the delays down and keeps
 * the component enabled only while a run is active. When the last delay and the duration have
 * elapsed, it disables the component and fires everything in enqueued. Entries can be other
 * OnTriggerInteraction components, which chains triggers and resets, and with a syncGroup set each
 * direct call is also queued on that group before it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class OnTriggerInteraction : JERecyclePool.JEResetableMonoObject
{
    public OnTriggerSyncGroup syncGroup;
    public bool isPausedBySystem;
    /// <summary>
    /// the action that we have to trigger on. 
    /// </summary>
    public List<Globals.AffectingAction> actionTrigger;

    /// <summary>
    /// Duration of triggering
    /// </summary>
    public float duration;
    /// <summary>
    /// Remaining run time, counted down in Update from duration; a run can't finish while this is
    /// above 0.
    /// </summary>
    private float cDuration;
    /// <summary>
    /// objects that we want to activate
    /// </summary>
    public Object[] activate;
    /// <summary>
    /// The delay for each activation
    /// </summary>
    public float[] delayActivate;
    /// <summary>
    /// Copy of the inspector delays taken in Start; the working arrays count down to 0, so each
    /// trigger or reset restores them from these copies.
    /// </summary>
    private float[] savedDelayActive;
    /// <summary>
    /// Objects that we want to deactivate
    /// </summary>
    public Object[] deactivate;
    /// <summary>
    /// The delay for each deactivation
    /// </summary>
    public float[] delayDeactivate;
    private float[] savedDelayDeactivate;

    /// <summary>
    /// does this action have a unique on reset
    /// </summary>
    public bool useOnReset;
    /// <summary>
    /// Duration of the reset
    /// </summary>
    public float durationOnReset;
    private float cDurationOnReset;
    /// <summary>
    /// items to activate on reset
    /// </summary>
    public Object[] activateOnReset;
    /// <summary>
    /// delays for each item to activate on reset
    /// </summary>
    public float[] delayActivateOnReset;
    private float[] savedDelayActiveOnReset;
    /// <summary>
    /// items to deactivate on reset
    /// </summary>
    public Object[] deactivateOnReset;
    /// <summary>
    /// delays for each item to deactivate on reset
    /// </summary>
    public float[] delayDeactivateOnReset;
    private float[] savedDelayDeactivateOnReset;

    /// <summary>
    /// is the current timer triggered
    /// </summary>
    private bool triggered = false;
    /// <summary>
    /// Set by Reset; with triggered false, Update takes the reverse branch.
    /// </summary>
    private bool reversing = false;

    /// <summary>
    /// is this timer running
    /// </summary>
    public bool running = false;
    /// <summary>
    /// Lets ResetGroup call Reset without queuing it on the sync group a second time.
    /// </summary>
    private bool tempGroup = false;
    /// <summary>
    /// Triggered when this run finishes, last-added first, and then removed.
    /// </summary>
    [HideInInspector]
    public List<OnTriggerInteraction> enqueued = new List<OnTriggerInteraction>();

    public bool IsRunning
    {
        // OnTriggerSyncGroup waits on this before it starts the next queued call.
        get { return running && enabled; }
    }

    private float DeltaTime
    {
        get
        {
            // Flagged components use scaled time and also stop in Update during
            // JEEnginePause.SystemPaused; the others use unscaled time, so they keep counting when
            // Time.timeScale is 0.
            if (isPausedBySystem) return Time.deltaTime;
            else return Time.unscaledDeltaTime;
        }
    }

    public void ResetInstant(bool group = false)
    {
        if (syncGroup != null && !group) syncGroup.Enqueue(OnTriggerSyncGroup.TriggerType.InstantReset, this);
        InternalReset(true);
    }

    /// <summary>
    /// With force, every entry is reverted at once and the component stops; without force, entries
    /// with a delay are left for Update to revert when that delay runs out.
    /// </summary>
    private void InternalReset(bool force)
    {
        triggered = false;
        cDuration = duration;
        cDurationOnReset = durationOnReset;
        // Without useOnReset the trigger is undone in place: activate entries are turned off and
        // deactivate entries are turned back on.
        if (!useOnReset)
        {
            SetTimes(ref delayActivate, ref savedDelayActive);
            SetTimes(ref delayDeactivate, ref savedDelayDeactivate);

            for (int i = 0; i < this.activate.Length; i++)
            {
                // Delayed entries are handled later by Update's reversing branch.
                if (!force && delayActivate.Length > i && delayActivate[i] > 0) continue;
                DeActivateAction(i, activate);
            }
            for (int i = 0; i < this.deactivate.Length; i++)
            {
                if (!force && delayDeactivate.Length > i && delayDeactivate[i] > 0) continue;
                ActivateAction(i, deactivate);
            }
        }
        else
        {
            SetTimes(ref delayActivateOnReset, ref savedDelayActiveOnReset);
            SetTimes(ref delayDeactivateOnReset, ref savedDelayDeactivateOnReset);

            for (int i = 0; i < this.activateOnReset.Length; i++)
            {
                if (!force && delayActivateOnReset.Length > i && delayActivateOnReset[i] > 0) continue;
                ActivateAction(i, activateOnReset);
            }
            for (int i = 0; i < this.deactivateOnReset.Length; i++)
            {
                if (!force && delayDeactivateOnReset.Length > i && delayDeactivateOnReset[i] > 0) continue;
                DeActivateAction(i, deactivateOnReset);
            }
        }
        // Only the instant reset stops here; a normal Reset stays running so Update can count down
        // its delays and duration.
        if (force)
        {
            running = false;
            enabled = false;
        }
    }

    public void ResetGroup()
    {
        tempGroup = true;
        Reset();
        tempGroup = false;
    }

    public override void Reset()
    {
        if (syncGroup != null && !tempGroup) syncGroup.Enqueue(OnTriggerSyncGroup.TriggerType.Reset, this);
        // A call made during an active run is dropped here, after the sync group entry was already
        // queued above.
        if (running) return;

        running = true;
        reversing = true;
        enabled = true;
        InternalReset(false);
    }

    /// <summary>
    /// Keep the savedvalues up to date
    /// </summary>
    void SetTimes(ref float[] currentValues, ref float[] savedValues)
    {
        // Copies savedValues element by element into currentValues and allocates currentValues
        // when it is null; with no saved array nothing changes. Start calls it with the roles
        // swapped to take the snapshot.
        if (savedValues == null) return;

        if (currentValues == null) currentValues = new float[savedValues.Length];
        for (var i = 0; i < currentValues.Length; i++) currentValues[i] = savedValues[i];
    }

    /// <summary>
    /// Trigger the OnTrigger in line
    /// </summary>
    public void OnTrigger(bool group = false)
    {
        if (syncGroup != null && !group) syncGroup.Enqueue(OnTriggerSyncGroup.TriggerType.Trigger, this);
        // A trigger during an active run is ignored; otherwise both durations reload from the
        // inspector values.
        if (running) return;
        cDuration = duration;
        cDurationOnReset = durationOnReset;
        running = true;
        enabled = true;

        triggered = true;
        reversing = false;
        #region activate
        SetTimes(ref delayActivate, ref savedDelayActive);
        SetTimes(ref delayDeactivate, ref savedDelayDeactivate);
        for (var i = 0; i < activate.Length; i++)
        {
            // Entries with a positive delay wait for Update; for example, delays [0, 1.5] fire
            // entry 0 now and entry 1 after 1.5 seconds.
            if (delayActivate.Length > i && delayActivate[i] > 0) continue;
            ActivateAction(i, activate);
        }
        #endregion activate
        #region deactivate
        for (var i = 0; i < deactivate.Length; i++)
        {
            if (delayDeactivate.Length > i && delayDeactivate[i] > 0) continue;
            DeActivateAction(i, deactivate);
        }
        #endregion deactivate
    }

    /// <summary>
    /// Switches one object on according to its type, checked in this order: behaviour enabled (a
    /// nested OnTriggerInteraction is also triggered), collider enabled, GameObject activated,
    /// renderer enabled, rigidbody made non-kinematic, Animation enabled, or AnimationClip
    /// cross-faded. An index past the array does nothing, and any exception is logged so the
    /// caller's loop goes on.
    /// </summary>
    private void ActivateAction(int i, object[] activate)
    {
        try
        {
            if (activate.Length > i)
            {
                var obj = activate[i];
                if (activate[i] is MonoBehaviour)
                {
                    (activate[i] as MonoBehaviour).enabled = true;
                    if (obj is OnTriggerInteraction) (obj as OnTriggerInteraction).OnTrigger();
                }
                else if (activate[i] is Collider) (activate[i] as Collider).enabled = true;
                else if (activate[i] is GameObject) (activate[i] as GameObject).SetActive(true);
                else if (activate[i] is Renderer) (activate[i] as Renderer).enabled = true;
                else if (activate[i] is Rigidbody) (activate[i] as Rigidbody).isKinematic = false;
                else if (obj is Animation) (obj as Animation).enabled = true;
                else if (activate[i] is AnimationClip)
                {
                    var anims = gameObject.GetComponentsInChildren<Animation>(true);
                    // Cross-fades by clip name over 0.1 seconds on every Animation under this
                    // object, inactive ones included.
                    foreach (var anim in anims) anim.CrossFade((activate[i] as AnimationClip).name, .1f);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(name + " has incorrect OnTrigger");
            Debug.LogException(e, this.gameObject);
        }
    }
    /// <summary>
    /// Mirror of ActivateAction: it disables, deactivates or makes kinematic, and resets a nested
    /// OnTriggerInteraction instead of triggering it; AnimationClip entries have no reverse.
    /// </summary>
    private void DeActivateAction(int i, object[] deactivate)
    {
        try
        {
            if (deactivate.Length > i)
            {
                var obj = deactivate[i];
                if (deactivate[i] is MonoBehaviour)
                {
                    (deactivate[i] as MonoBehaviour).enabled = false;
                    if (obj is OnTriggerInteraction) (obj as OnTriggerInteraction).Reset();
                }
                else if (deactivate[i] is Collider) (deactivate[i] as Collider).enabled = false;
                else if (deactivate[i] is GameObject)
                {
                    // Deactivating its own GameObject also ends the run here, because Update stops
                    // on an inactive object and couldn't finish it.
                    if (deactivate[i] as GameObject == gameObject)
                    {
                        enabled = false;
                        running = false;
                    }
                    (deactivate[i] as GameObject).SetActive(false);
                }
                else if (deactivate[i] is Renderer) (deactivate[i] as Renderer).enabled = false;
                else if (deactivate[i] is Rigidbody) (deactivate[i] as Rigidbody).isKinematic = true;
                else if (obj is Animation) (obj as Animation).enabled = false;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(name + " has incorrect OnTrigger");
            Debug.LogException(e, this.gameObject);
        }
    }

    void OnDisable()
    {
        // Any disable, including the one at the end of a run, clears running and calls
        // JEGUIButtonManager.RunWaiting with this component.
        this.running = false;
        JEGUIButtonManager.RunWaiting(this);
    }

    // Use this for initialization
    void Awake()
    {
        running = false;
    }

    void Start()
    {
        // Snapshots the inspector delays into the saved arrays before any trigger counts them
        // down.
        SetTimes(ref savedDelayActive, ref delayActivate);
        SetTimes(ref savedDelayDeactivate, ref delayDeactivate);
        SetTimes(ref savedDelayActiveOnReset, ref delayActivateOnReset);
        SetTimes(ref savedDelayDeactivateOnReset, ref delayDeactivateOnReset);
    }
    // Update is called once per frame
    void Update()
    {
        // Flagged components freeze while the system pause is on, so their timers keep their
        // values.
        if (isPausedBySystem && JEEnginePause.SystemPaused) return;

        // Any pending delay or remaining duration clears this, which keeps the run alive for
        // another frame.
        bool runFinished = true;
        //now using code
        if (triggered)
        {
            #region loop trough delays activate
            for (int i = 0; i < delayActivate.Length; i++)
            {
                if (delayActivate[i] > 0)
                {
                    delayActivate[i] -= DeltaTime;
                    // Fires on the frame the delay crosses 0; for example, 0.05 left with a
                    // 0.1-second frame fires now.
                    if (delayActivate[i] <= 0f) ActivateAction(i, activate);
                    runFinished = false;
                }
            }
            #endregion

            #region loop trough delays deactivate
            for (int i = 0; i < delayDeactivate.Length; i++)
            {
                if (delayDeactivate[i] > 0)
                {
                    delayDeactivate[i] -= DeltaTime;
                    if (delayDeactivate[i] <= 0f) DeActivateAction(i, deactivate);
                    runFinished = false;
                }
            }
            #endregion

            cDuration -= DeltaTime;
            // The run ends on the first frame where no delay was pending and the duration has run
            // out, so it lasts at least duration.
            if (cDuration > 0) runFinished = false;
        }

        //now reversseing  code
        else if (reversing)
        {
            if (useOnReset)
            {
                //stuff when using on instant reset
                #region loop trough delays activate on instant reset

                for (int i = 0; i < delayActivateOnReset.Length; i++)
                {
                    if (delayActivateOnReset[i] > 0)
                    {
                        delayActivateOnReset[i] -= DeltaTime;
                        if (delayActivateOnReset[i] <= 0f) ActivateAction(i, activateOnReset);
                        runFinished = false;
                    }
                }
                #endregion

                #region loop trough delays deactivate on instance reset

                for (int i = 0; i < delayDeactivateOnReset.Length; i++)
                {
                    if (delayDeactivateOnReset[i] > 0)
                    {
                        delayDeactivateOnReset[i] -= DeltaTime;
                        if (delayDeactivateOnReset[i] <= 0f) DeActivateAction(i, deactivateOnReset);
                        runFinished = false;
                    }
                }
                #endregion
                cDurationOnReset -= DeltaTime;
                if (cDurationOnReset > 0) runFinished = false;
            }
            else
            {
                #region loop trough delays activate
                for (int i = 0; i < delayActivate.Length; i++)
                {
                    if (delayActivate[i] > 0)
                    {
                        delayActivate[i] -= DeltaTime;
                        // Delayed entries that InternalReset held back are reverted here once
                        // their restored delay runs out.
                        if (delayActivate[i] <= 0f) DeActivateAction(i, activate);
                        runFinished = false;
                    }
                }
                #endregion

                #region loop trough delays deactivate
                for (int i = 0; i < delayDeactivate.Length; i++)
                {
                    if (delayDeactivate[i] > 0)
                    {
                        delayDeactivate[i] -= DeltaTime;
                        if (delayDeactivate[i] <= 0f) ActivateAction(i, deactivate);
                        runFinished = false;
                    }
                }
                #endregion

                cDuration -= DeltaTime;
                if (cDuration > 0)
                    runFinished = false;
            }
        }

        if (runFinished)
        {
            running = false;
            enabled = false;
            // Walks backwards so RemoveAt doesn't shift entries still to be visited; queued
            // triggers fire in reverse order of addition.
            for (int i = enqueued.Count - 1; i >= 0; i--)
            {
                enqueued[i].Trigger();
                enqueued.RemoveAt(i);
            }
        }
    }
}
/// <summary>
/// Wrappers that skip the call on a null reference; each one goes through the public method, so
/// sync-group queuing still applies.
/// </summary>
public static class OnTriggerExtensions
{
    public static void Trigger(this OnTriggerInteraction target)
    {
        if (target != null) target.OnTrigger();
    }

    public static void ResetTrigger(this OnTriggerInteraction target)
    {
        if (target != null) target.Reset();
    }

    public static void ResetTriggerInstant(this OnTriggerInteraction target)
    {
        if (target != null) target.ResetInstant();
    }
}

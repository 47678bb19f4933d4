/*
 * Queues GUI step and back requests and runs them one at a time through a static instance set in
 * Awake. Step and Back add a request and call RunWaiting with null. An interaction that has
 * finished calls RunWaiting with itself. RunWaiting first settles the request in flight, then
 * starts at most one queued request. onTriggers acts as a stack of triggered interactions, and
 * Back works on its top item.
 */
using UnityEngine;
using System.Collections.Generic;

#region Security

using Assets.Scripts.System.Security;


#endregion

public class JEGUIButtonManager : MonoBehaviour
{
    public enum Change
    {
        Step,
        Back
    }

    public class ChangeStep
    {
        public Change change;
        public OnTriggerInteraction onTrigger;

        public ChangeStep(Change Change, OnTriggerInteraction OnTrigger)
        {
            change = Change;
            onTrigger = OnTrigger;
        }

        /// <summary>
        /// If the top of the stack is still running, this returns false and does nothing. Otherwise
        /// a Step triggers its interaction and a Back resets it.
        /// </summary>
        public bool Execute()
        {
            if (JEGUIButtonManager.LastRunning())
            {
                Debug.Log("Still running");
                return false;
            }
            if (change == Change.Step)
                onTrigger.OnTrigger(false);
            else
                onTrigger.Reset();
            return true;
        }
    }

#region Cached classes
    private static JEGUIButtonManager buttonManager;
#endregion

    public List<OnTriggerInteraction> onPageActivation = new List<OnTriggerInteraction>();
	public  List<OnTriggerInteraction> onTriggers = new List<OnTriggerInteraction>();
	
	public  List<ChangeStep> waiting = new List<ChangeStep>();
    /// <summary>
    /// This is the request in flight. Only one can be started at a time.
    /// </summary>
    static ChangeStep waitingStep = null;

#region Initialisation
    void Awake ()
    {
        buttonManager = this;
    }
#endregion

    public static void RunWaiting(OnTriggerInteraction completed)
    {
#region Failsafe
        if (buttonManager == null)
        {
            return;
        }
#endregion

        if (waitingStep != null)
        {
            // The request in flight is only kept pending when a different interaction reports in
            // and it is still running. A matching interaction, or one that has stopped running,
            // lets it finish.
            if (completed != waitingStep.onTrigger)
            {
                if(waitingStep.onTrigger.IsRunning)
                {
                    string completedName = "null";
                    if (completed != null)
                        completedName = completed.gameObject.name;
                    Debug.Log("Still waiting for " + waitingStep.onTrigger.gameObject.name + " but recieved " + completedName);
                    return;
                }
            }
            // A Back leaves the stack only when it completes, so Last and LastRunning still see it
            // while its reset runs.
            if (waitingStep.change == Change.Back)
            {
                buttonManager.onTriggers.Remove(waitingStep.onTrigger);
                Debug.Log("Completed back " + waitingStep.onTrigger.gameObject.name);
            }
            else
            {
                Debug.Log("Completed Record " + waitingStep.onTrigger.gameObject.name);
            }
            waitingStep = null;
        }        
        if ( buttonManager.waiting.Count > 0 )
        {
            // Example: Step(A) on an empty queue starts A at once and pushes it. Then Step(B)
            // while A is still running leaves B queued. When RunWaiting(A) is called later, A is
            // settled and B is started.
            ChangeStep step = buttonManager.waiting[0];
            waitingStep = step;     
               
            buttonManager.waiting.RemoveAt(0);
            if (step.change == Change.Back)
            {
                if (buttonManager.onTriggers.Count > 0)
                {
                    int lastIndex = buttonManager.onTriggers.Count - 1;
                    // back does not need animation
                    step.onTrigger = buttonManager.onTriggers[lastIndex];
                    step.onTrigger.Reset();
                }
                else
                {
                    // If there is nothing to go back to, the Back is dropped and nothing stays in
                    // flight.
                    waitingStep = null;
                }
            }
            else
            {
                step.onTrigger.OnTrigger(false);

                // The interaction is pushed as soon as it is triggered, so it becomes the top
                // before it completes.
                buttonManager.onTriggers.Add(step.onTrigger);
            }
        }
    }
	public static bool Step(OnTriggerInteraction ontriggerStep, bool checkWaiting = true)
	{
		buttonManager.waiting.Add(new ChangeStep ( Change.Step, ontriggerStep ));      
        JEGUIButtonManager.RunWaiting(null);        

		return true;
	}
    /// <summary>
    /// Checks the most recently queued request first. When the queue is empty, it checks the top of
    /// the triggered stack.
    /// </summary>
    public static bool Last( OnTriggerInteraction ontriggerStep )
    {
        int index;
        if (buttonManager.waiting.Count > 0)
        {
            index = buttonManager.waiting.Count - 1;
            if (index < 0)
                return false;
            return buttonManager.waiting[index].onTrigger == ontriggerStep;
        }
        index = buttonManager.onTriggers.Count - 1;
        if (index < 0)
            return false;
        return buttonManager.onTriggers[index] == ontriggerStep;
    }
    public static bool LastRunning()
    {
        int index = buttonManager.onTriggers.Count - 1;
        if (index < 0)
            return false;
        return buttonManager.onTriggers[index].IsRunning;
    }
    public static bool Back()
    {
        buttonManager.waiting.Add(new ChangeStep(Change.Back, null));
        JEGUIButtonManager.RunWaiting(null);
        return true;
    }
}

/*
 * Drives one NPC's behaviour each frame: condition holders are checked in list order, a passing
 * one queues its reaction at the front, and the current action runs until it completes. When
 * nothing is current or the current action completes, the next one comes from the reaction queue,
 * or else from defaultAction in rotation. Movement events are forwarded to the current action, and
 * the NPC stays registered with GridManager while enabled.
 */
using UnityEngine;
using System.Collections.Generic;

using static Assets.Scripts.System.Common.JERecyclePool;

public class JENPCBase : JEResetableMonoObject
{
   

    public IJEMovement movementSystem;
    public Globals.TargetType typeOfObject;
    public JEHealth health;

    public delegate void TargetNotification();

    public TargetNotification OnDestinationReached;
    public TargetNotification OnDestinationFailed;

    private BetterList<JENPCAction> _actions = new BetterList<JENPCAction>();

    public JENPCAction currentAction;

    public List<JEConditionHolder> conditions = new List<JEConditionHolder>();
    public List<JENPCAction> defaultAction;

    public BetterList<Vector3> requestedDestinations = new BetterList<Vector3>();
    public BetterList<Vector3> previousLocations = new BetterList<Vector3>();

    public Vector3 currentDestination;
    public bool hasHealth
    {
        get { return health != null; }
    }

    /// <summary>
    /// OnEnable runs before Start on the first activation, so this flag keeps OnEnable from
    /// registering the NPC a second time.
    /// </summary>
    private bool started;

    void Start()
    {
        if (health != null)
        {
            // Lets JEHealth deactivate this object on death, which then removes it from the grid
            // through OnDisable.
            health.npc = this;
        }
        movementSystem.GoalReachedEvent += OnGoalReached;
        movementSystem.GoalNotReachedEvent += OnGoalNotReached;

        // Registers with the grid so others can find it; OnDisable removes it and OnEnable adds it back.
        GridManager.AddObject(this.typeOfObject, gameObject);
        started = true;
    }

    void OnEnable()
    {
        if (started)
        {
            GridManager.AddObject(this.typeOfObject, gameObject);
        }
    }

    void OnDisable()
    {
        GridManager.RemoveObject(this.typeOfObject, gameObject);
    }

    private void OnGoalReached()
    {
        if (currentAction != null)
        {
            currentAction.OnGoalReached();
        }
    }

    private void OnGoalNotReached()
    {
        if (currentAction != null)
        {
            currentAction.OnGoalNotReached();
        }
    }

    private int currentDefault;
    /// <summary>
    /// Rotates through defaultAction: with three entries it yields 0, 1, 2, 0 and so on; the list
    /// needs at least one entry whenever the queue is empty.
    /// </summary>
    private JENPCAction NextDefaultAction()
    {
        if (currentDefault >= defaultAction.Count)
        {
            currentDefault = 0;
        }
        JENPCAction action = defaultAction[currentDefault];
        currentDefault++;
        return action;
    }

    void Update()
    {


        foreach (JEConditionHolder condition in conditions)
        {
            if (condition.Evaluate(this))
            {
                // A reaction already queued or current isn't queued again; the current action is
                // dropped only if it agrees, otherwise the reaction waits in the queue until the
                // current one completes.
                if (!_actions.Contains(condition.reaction) && currentAction != condition.reaction)
                {
                    _actions.Insert(0, condition.reaction);
                    if (currentAction != null && currentAction.RequestChangeAction(this))
                    {
                        currentAction.ActionRemoved();
                        currentAction = null;
                    }
                    // Stops at the first newly queued reaction, which gets its info first; later
                    // holders skip their info update this frame.
                    condition.reaction.ReactionInfoUpdated(this, condition.combinedInfo);
                    break;
                }
            }
            // Runs whether or not the holder passed, so reactions receive the targets each holder
            // gathered on every frame.
            if (condition.reaction != null)
            {
                condition.reaction.ReactionInfoUpdated(this, condition.combinedInfo);
            }
        }

        if (currentAction == null)
        {
            SetNextAction();
        }

        // An action chosen after a completion gets its first Execute on the next frame.
        if (!currentAction.Completed(this))
        {
            currentAction.Execute(this);
        }
        else
        {
            currentAction.ActionRemoved();
            SetNextAction();
        }
    }

    private void SetNextAction()
    {
        if (_actions.size > 0)
        {
            currentAction = _actions[0];
            _actions.RemoveAt(0);
        }
        else
        {
            currentAction = NextDefaultAction();
        }

        currentAction.ActionSet();
    }

    public override void Reset()
    {
    }
}

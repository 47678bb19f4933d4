/*
 * Moves an NPC with a NavMeshAgent and makes it a NavMeshObstacle while it stands still. The two
 * components are switched so only one is enabled. SetGoal snaps the goal's height to the nav mesh
 * and starts the path. If sampling or SetDestination fails, it raises GoalNotReachedEvent at once.
 * Each Update records the frame's displacement and speed, then polls EndOfPath, which raises
 * GoalReachedEvent when the remaining distance is within stoppingDistance plus pathEndThreshold.
 * IsMoving reports the hasPath latch, not the agent's own state.
 */
using Assets.Scripts.NPC.Movement;
using JE.Assets.Scripts.Physics.BodyDismemberment;
using UnityEngine;

public class JENPCUnityNavMeshAgent : IJEMovement
{

    public NavMeshAgent agent;
    public NavMeshObstacle obstacleOnStationary;
    [HideInInspector]
    public Vector3 deltaPosition = Vector3.zero;
    private Vector3 lastPosition;
    public float pathEndThreshold = 0.1f;
    public float activeSpeed;
    public Vector3 target;
    bool moving = false;
    /// <summary>
    /// Latched true from SetGoal until arrival or failure, even on frames where the agent reports
    /// no path.
    /// </summary>
    bool hasPath = false;
    //used to trigger one time
    bool hasTriggeredFinished = true;

    // Use this for initialization
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        obstacleOnStationary = GetComponent<NavMeshObstacle>();
        // Starts stationary, with the agent off and the obstacle on.
        OnArrival();
        lastPosition = gameObject.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        deltaPosition = gameObject.transform.position - lastPosition;
        // Units per second over the last frame, taken from the real transform movement.
        activeSpeed = Vector3.Distance(gameObject.transform.position,lastPosition) / Time.deltaTime;
        lastPosition = gameObject.transform.position;
        EndOfPath();
    }

    public void OnArrival()
    {
        agent.enabled = false;
        obstacleOnStationary.enabled = true;            
    }

    public void OnMoving()
    {
        agent.enabled = true;
        obstacleOnStationary.enabled = false;
    }

    /// <summary>
    /// remainingDistance is not reliable while a path is still being computed, so those frames
    /// report no arrival.
    /// </summary>
    public bool EndOfPath()
    {
        if (agent.pathPending)
            return false;

        hasPath |= agent.hasPath;
        // E.g. stoppingDistance 0.5 and threshold 0.1 count arrival within 0.6 units remaining.
        if (hasPath && agent.remainingDistance <= agent.stoppingDistance + pathEndThreshold)
        {
            OnArrival();
            if (GoalReachedEvent != null)
                GoalReachedEvent();
            hasPath = false;
            hasTriggeredFinished = true;

            return true;
        }
        else if (hasPath)
        {
            OnMoving();
        }
        else if (!hasPath && !hasTriggeredFinished)
        {
            hasTriggeredFinished = true;
            // Decides between the two events by the straight-line distance to target, with the
            // same tolerance as the arrival branch.
            if (Vector3.Distance(target, transform.position) <= agent.stoppingDistance + pathEndThreshold)
            {
                if (GoalReachedEvent != null)
                    GoalReachedEvent();
            }
            else
            {
                if (GoalNotReachedEvent != null)
                    GoalNotReachedEvent();
            }
            //End scenario invalid path                        
            OnArrival();
        }

        return false;
    }


    public override void SetGoal(Vector3 goal)
    {
        // The agent is enabled first, since SetDestination needs an active agent.
        OnMoving();
        hasTriggeredFinished = false;
        hasPath = true;
        NavMeshHit hit;

        //Samples the goal to find ground point(under or above the goal) that we can use
        bool valid = NavMesh.SamplePosition(goal, out hit, 1000f, int.MaxValue);
        goal.y = hit.position.y; //sets the height value so the navigation still works
        target = goal;
        // The path only starts if sampling found a nav mesh point within 1000 units and the agent
        // accepted the destination.
        if (valid && agent.SetDestination(goal))
        {
        }
        else
        {
            //If the goal could not be reached by path finding, stop
            if (GoalNotReachedEvent != null)
                GoalNotReachedEvent();
            OnArrival();
            hasPath = false;
            hasTriggeredFinished = true;
        }
    }

    public override Vector3 GetDirection()
    {
        return deltaPosition;
    }

    public override float CurrentSpeed()
    {
        return activeSpeed;
    }

    public override bool IsMoving()
    {
        // True from SetGoal until arrival or failure, including while the path is pending.
        return hasPath;
    }

    public override void StopMovement()
    {
        
    }
}

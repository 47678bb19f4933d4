/*
 * Abstract movement component that NPCs steer by goal; JENPCBase forwards its reached and
 * not-reached events to the current action.
 */
using UnityEngine;

public abstract class IJEMovement : MonoBehaviour
{
    public delegate void GoalNotReached();
    public GoalNotReached GoalNotReachedEvent;

    public delegate void GoalReached();
    public GoalReached GoalReachedEvent;

    public abstract void SetGoal(Vector3 goal);

    public abstract void StopMovement();

    public abstract Vector3 GetDirection();

    public abstract float CurrentSpeed();

    public abstract bool IsMoving();
}

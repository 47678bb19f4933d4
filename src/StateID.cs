// The ids of the FSM states; NullState stands for "no state" (a transition with no target).
public enum StateID
{
    NullState = 0,
    FollowingPath,
    ChasingPlayer,
    Attacking,
}

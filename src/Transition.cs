// The transitions an FSM state can be asked to take; NullTransition is never a real one.
public enum Transition
{
    NullTransition = 0,
    SawPlayer,
    LostPlayer,
    ReachedPlayer,
}

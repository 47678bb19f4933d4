// What an object driven by an FSMSystem offers its states: a transition to take, or a step back.
public interface IFSMSystem
{
    void SetTransition(Transition t);
    void TransitionBack();
}

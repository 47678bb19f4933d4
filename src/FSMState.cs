using System.Collections.Generic;
using UnityEngine;

// A state of an FSMSystem: its id, the map from transitions to the ids of the states they lead to,
// Reason (choose a transition) and Act (move the npc), plus entry and exit hooks.
public abstract class FSMState
{
    protected Dictionary<Transition, StateID> map = new Dictionary<Transition, StateID>();
    protected StateID stateID;

    public StateID ID { get { return stateID; } }

    public void AddTransition(Transition trans, StateID id)
    {
        if (trans == Transition.NullTransition || id == StateID.NullState) {
            Debug.LogError("FSMState ERROR: NullTransition and NullState are not allowed for a real transition");
            return;
        }
        if (map.ContainsKey(trans)) {
            Debug.LogError("FSMState ERROR: State " + stateID + " already has transition " + trans);
            return;
        }
        map.Add(trans, id);
    }

    public StateID GetOutputState(Transition trans)
    {
        StateID id;
        return map.TryGetValue(trans, out id) ? id : StateID.NullState;
    }

    public virtual void DoBeforeEntering() { }

    public virtual void DoBeforeLeaving() { }

    public abstract void Reason(GameObject player, GameObject npc);

    public abstract void Act(GameObject player, GameObject npc);
}

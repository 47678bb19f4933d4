/*
 * At Start, builds a two-state machine in which chasing and attacking lead to each other. Each
 * frame, the current state reasons and then acts, with zombie as the target and this object as the
 * mover.
 */
using UnityEngine;

public class FSMZombie : MonoBehaviour, IFSMSystem 
{
	public GameObject zombie;
	FSMSystem fsm;
	
	public void SetTransition(Transition t) 
	{ 
		fsm.PerformTransition(t); 
	}
	
	public void TransitionBack()
	{
        
	}
	
	// Use this for initialization
	void Start () 
	{
		// Update relies on fsm, so it must exist before the first frame.
		MakeFSM();
	}
	
	// Update is called once per frame
	void Update () 
	{
		fsm.CurrentState.Reason(zombie, gameObject);
		// CurrentState is read again here, so if Reason switched state, the new state acts this
		// frame.
		fsm.CurrentState.Act(zombie, gameObject);
    }
	
	void MakeFSM()
	{
		ChasePlayerState chase = new ChasePlayerState();
		chase.AddTransition(Transition.ReachedPlayer, StateID.Attacking);

		FSMAttackingState attack = new FSMAttackingState();
		attack.AddTransition(Transition.LostPlayer, StateID.ChasingPlayer);

		fsm = new FSMSystem();
		fsm.AddState(chase);
		fsm.AddState(attack);
	}
}

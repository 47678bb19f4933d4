/*
 * Drives a Rigidbody NPC with a two-state machine: it starts on its path, switches to chasing on
 * SawPlayer and goes back on LostPlayer. The first state added to the FSMSystem becomes current.
 * Each physics step runs that state's Reason, then its Act.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FSMExample : MonoBehaviour, IFSMSystem
{
	public GameObject player;
	public Transform[] path;
	private FSMSystem fsm;

	public void TransitionBack()
	{
	}

	#region Main Unity Method
	public void SetTransition(Transition t)
	{
		fsm.PerformTransition(t);
	}

	public void Start()
	{
		MakeFSM();
	}

	public void FixedUpdate()
	{
		// CurrentState is read again for Act, so a transition made inside Reason takes effect in
		// this same step.
		fsm.CurrentState.Reason(player, gameObject);
		fsm.CurrentState.Act(player, gameObject);
	}

	#endregion

	private void MakeFSM()
	{
		FollowPathState follow = new FollowPathState(path);
		follow.AddTransition(Transition.SawPlayer, StateID.ChasingPlayer);

		ChasePlayerState chase = new ChasePlayerState();
		chase.AddTransition(Transition.LostPlayer, StateID.FollowingPath);

		fsm = new FSMSystem();
		fsm.AddState(follow);
		fsm.AddState(chase);
	}
}

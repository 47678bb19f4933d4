using UnityEngine;

/// <summary>
/// Always steers straight at the player at speed 10. Reason never requests a transition.
/// </summary>
public class ChasePlayerState : FSMState
{
	public ChasePlayerState()
	{
		stateID = StateID.ChasingPlayer;
	}

	public override void Reason(GameObject player, GameObject npc)
	{
	}
	
	public override void Act(GameObject player, GameObject npc)
	{       
		//code to set the NPC's direction and velocity
		Vector3 dir = npc.GetComponent<Rigidbody>().velocity;
		// If the two positions coincide, the normalized direction is zero and the velocity becomes
		// zero.
		Vector3 direction =  player.transform.position - npc.transform.position;
		//lerp towards the new direction (this is to smooth the turning)
		npc.transform.rotation = Quaternion.Slerp(npc.transform.rotation, Quaternion.LookRotation(direction), 5.0f * Time.deltaTime);
		//we only want the Y angle, so zero out everything else
		npc.transform.eulerAngles = new Vector3(0f, npc.transform.eulerAngles.y, 0f);
		
		//normalize the direction and multiply it by the maximum speed
		dir = direction.normalized * 10.0f;
		npc.GetComponent<Rigidbody>().velocity = dir;
	}
}

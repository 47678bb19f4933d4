/*
 * An attack state whose Reason never changes state. Each frame, Act turns the NPC toward the
 * player and drives its rigidbody straight at them.
 */
using UnityEngine;

public class FSMAttackingState : FSMState
{
	public FSMAttackingState() 
	{ 
		stateID = StateID.Attacking; 
	}
	
	public override void Reason(GameObject player, GameObject npc)
	{
		
	}
	
	public override void Act(GameObject player, GameObject npc)
	{
		Vector3 velocity = npc.GetComponent<Rigidbody>().velocity;
		Vector3 direction = player.transform.position - npc.transform.position;
		npc.transform.rotation = Quaternion.Slerp(npc.transform.rotation, 
		             Quaternion.LookRotation(direction), 
		             5.0f * Time.deltaTime);
		// Keeps only the yaw, so the NPC stays upright when the player is above or below it.
		npc.transform.eulerAngles = new Vector3(0, npc.transform.eulerAngles.y, 0);
		// Speed is a fixed 10 units per second whatever the distance.
		velocity = direction.normalized * 10;
		npc.GetComponent<Rigidbody>().velocity = velocity;
	}
}

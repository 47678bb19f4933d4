using UnityEngine;

public class FollowPathState : FSMState
{
	private int currentWayPoint;
	private Transform [] waypoints;
	
	/// <summary>
	/// Initializes the state by setting the waypoints to use and going to the first one
	/// </summary>
	/// <param name="wp">An array of waypoints to use for navigation</param>
	public FollowPathState(Transform [] wp)
	{
		// wp needs at least one element, because Act indexes it directly.
		waypoints = wp;
		currentWayPoint = 0;
		stateID = StateID.FollowingPath;
	}
	//perform checks for actions like chasing
	public override void Reason(GameObject player, GameObject npc)
	{
		RaycastHit hitInfo;
		
		// Casts 15 units along the NPC's facing; seeing the player starts the chase.
		if (Physics.Raycast(npc.transform.position, npc.transform.transform.forward, out hitInfo, 15.0f)) {
			if (hitInfo.transform.gameObject == player)
				npc.GetComponent<IFSMSystem>().SetTransition(Transition.SawPlayer);
		}
	}
	
	//overrides the base act method to have the NPC follow its path
	public override void Act(GameObject player, GameObject npc)
	{
		//start from the current velocity
		Vector3 dir = npc.GetComponent<Rigidbody>().velocity;
		//computes a directional vector toward the waypoint
		Vector3 direction = waypoints[currentWayPoint].position - npc.transform.position;
		//if the NPC is within 1 meter of the waypoint, move to the next waypoint
		if (direction.magnitude < 1.0f) {
			// Within 1 unit the NPC advances. After the last waypoint it wraps to 0, so the path
			// loops.
			currentWayPoint++;
			//if we run out of waypoints, loop back to the first one
			if (currentWayPoint >= waypoints.Length) {
				currentWayPoint = 0;
			}
		}else {
			//normalize the direction and multiply it by the maximum speed
			dir = direction.normalized * 10.0f;
			
			//lerp towards the new direction (this is to smooth the turning)
			npc.transform.rotation = Quaternion.Slerp(npc.transform.rotation, Quaternion.LookRotation(direction), 5.0f * Time.deltaTime);
			//we only want the Y angle, so zero out everything else
			npc.transform.eulerAngles = new Vector3(0f, npc.transform.eulerAngles.y, 0f);
		}
		// On a frame that reaches a waypoint, dir is still the current velocity, so the motion is
		// unchanged.
		npc.GetComponent<Rigidbody>().velocity = dir;
	}
}

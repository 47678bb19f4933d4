/*
 * On enable, works out a trajectory to the target and spawns throwItem from the recycle pool at
 * the trajectory's start. It then pushes the item with a force scaled by the item's mass and drag,
 * adds random spin, and can fire the item's trigger interaction.
 */
using Assets.Scripts.System.Common;
using UnityEngine;

[RequireComponent(typeof(TrajectoryRenderer))]
public class JEThrowAction : MonoBehaviour {

	[HideInInspector] public TrajectoryRenderer trajectory;
	public GameObject targetLocation;
	public GameObject throwItem;
    public bool triggerOnObject;
	
	/// <summary>
	/// Private, so the Range attribute has no Inspector effect and the spin on each axis stays
	/// between -1 and 1.
	/// </summary>
	[Range(-10, 0)]
	private float minTorque = -1.0f;
	
	[Range(0, 10)]
	private float maxTorque = 1.0f;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
    void OnEnable ()
    {
		if (trajectory == null)
			trajectory = gameObject.GetComponent<TrajectoryRenderer>();
		// The trajectory is calculated once per enable, then the renderer is switched off.
		trajectory.minimumMagnitude = 5;
		trajectory.target = targetLocation.transform.position;
        trajectory.Calculate();
		trajectory.enabled = false;
		
        GameObject targetObj = JERecyclePool.Create(throwItem,
			trajectory.start.transform.position,
			trajectory.start.transform.rotation);
		
		// Uses the cached search, which is kept on the pooled instance and reused whenever that
		// instance comes back.
		Rigidbody physics = targetObj.GetCachedComponentInChildren<Rigidbody>();
		// Mass is scaled by 0.5/drag; mass 2 and drag 0.5 give 2. Without drag the force gives the
		// launch velocity in one fixed step.
		float mass = physics.drag > 0 ? physics.mass * ((1 / physics.drag) * 0.5f) : physics.mass / Time.fixedDeltaTime;
		physics.AddForce(trajectory.ForcedRequired * mass, ForceMode.Force);
		physics.AddTorque(new Vector3(Random.Range(minTorque, maxTorque),
			Random.Range(minTorque, maxTorque),
			Random.Range(minTorque, maxTorque)), ForceMode.Force);

        if (triggerOnObject)
        {
            // Only the spawned root object is checked for OnTriggerInteraction.
            OnTriggerInteraction interaction = targetObj.GetComponent<OnTriggerInteraction>();
            if (interaction != null)
                interaction.OnTrigger(false);
        }
	}
}

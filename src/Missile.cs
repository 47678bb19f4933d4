using UnityEngine;

/// <summary>
/// Moves straight ahead each frame, turning toward myTarget; it explodes on a matching tag, once
/// its target is gone, or past range.
/// </summary>
public class Missile : MonoBehaviour{
	public float speed = 10f;
	public float range = 100f;
	public string triggerOnTag = "Enemy";
	public GameObject explosion;
	public Transform myTarget;
	float _distance;

	// Use this for initialization
	void Start (){
	}
	
	// Update is called once per frame
	void Update (){
		// Speed is in units per second, e.g. speed 10 at 0.02 s per frame moves 0.2 units.
		float moveDistance = Time.deltaTime * speed;
		transform.Translate( Vector3.forward * moveDistance );
		_distance += moveDistance;
		        
		//blow up if we hit the max range
		if(_distance > range){
			Destroy(gameObject);
		}
		
		//work out what to do if we don't have a target
		//lookat the target, or explode
		if(myTarget){
			transform.LookAt(myTarget);
		}
		else{
			// With no target, or once the target is destroyed, the missile explodes on that frame.
			Explode();	
		}
	}
	
	void OnTriggerEnter(Collider other){
		//check to see if the trigger was the correct tag
		if(other.gameObject.tag == triggerOnTag){
			Debug.Log("Missile hit" + triggerOnTag);
			Explode();
		}
	}
	
	void Explode(){
		//create an explosion if we have one
		if(explosion){
			Instantiate(explosion, transform.position, Quaternion.identity);			
		}
		
		//destroy self
		Destroy(gameObject);
	}
}

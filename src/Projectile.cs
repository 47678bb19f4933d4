using UnityEngine;

public class Projectile : MonoBehaviour{
	public HealthBase dealDamageOn;
	public float Speed = 10f;
	public float Range = 100f;
	public string triggerOnTag = "Enemy";
	public GameObject target;
	public GameObject hitDetection;
	public float damage = 0f;
	public HealthZoneDamage Zone;
    float _distance;
    bool didHaveTarget = false;

    public ActionBase.NotificationFull OnFinished;
 
    /// <summary>
    /// Pooled projectiles are reused and Start runs only once per instance, so the travelled
    /// distance is reset here for each new shot.
    /// </summary>
    public void SetAttackZone(HealthZoneDamage zone)
    {
        Zone = zone;
        target = zone.HealthZone;
        hitDetection = zone.BoundingZone;
        dealDamageOn = zone.HealthBase;
        damage = zone.Damage;

        _distance = 0;
    }

	// Use this for initialization
	void Start (){
		didHaveTarget = false;
        _distance = 0;
	}
	
	// Update is called once per frame
	void Update (){
        //work out what to do if we don't have a target
        //lookat the target, or finish
        if (target) {
            transform.LookAt(target.transform);
            didHaveTarget = true;
        }
        else if (didHaveTarget)
        {
            if (OnFinished != null)
                OnFinished(gameObject);
            else
                Destroy(gameObject);
        }

        float moveDistance = Time.deltaTime * Speed;
        // Explode when the target is nearer than this frame's step, so a fast projectile does not
        // pass through it.
        if (target != null && Vector3.Distance(target.transform.position, transform.position) < moveDistance)
            Explode();

		transform.Translate( Vector3.forward * moveDistance );
		_distance += moveDistance;
		        
		//blow up if we hit the max range
		if(_distance > Range){
			Explode();
		}
	}
	
	void OnTriggerEnter(Collider other){
		//check to see if the trigger was the hit detection object
        if (other.gameObject == hitDetection)
        {
            Explode();
        }
	}
	
	void Explode(){
        if (dealDamageOn != null)
        {
            if (Zone != null)
            {
                Zone.CarryDeath = Globals.DeathType.DontRegister;
                dealDamageOn.DoDamage(Zone);                
            }
            else
            {
                dealDamageOn.DoDamage(damage);                                
            }
            // Damage is dealt once a shot; a second explosion in the same flight deals none.
            dealDamageOn = null;

           
        }

		//destroy self
        if (OnFinished != null)
            OnFinished(gameObject);
        else
		    Destroy(gameObject);
	}
}

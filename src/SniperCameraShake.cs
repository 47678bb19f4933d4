/*
 * Shakes this object's transform around the pose saved when shaking began. DoShake with time 0
 * adds intensity at once, while a positive time queues a delayed request. Create registers looping
 * instances that call DoShake every cycle. Each Update counts down the loops and queued requests.
 * While intensity is positive, it jitters position and each quaternion component, then lowers
 * intensity by 0.01 per frame. When intensity is used up, it restores the saved pose.
 */
using UnityEngine;
using System.Collections.Generic;

public class SniperCameraShake : MonoBehaviour
{
    public class SimpleShake
    {
        public float time;
        public float shakeIntensinty;
        public SimpleShake(float t, float s)
        {
            time = t;
            shakeIntensinty = s;
        }
    }

    public class ContinousShakeInstance
    {
        public float deltaTime;
        public float cCurrentTime;
        public float distanceShakeCycle;
        public float cycleTime;

        public float shakeStrength;
        public bool playing;
    }


    private float ShakeDecay;
    /// <summary>
    /// Intensities from overlapping shakes add up; decay is per frame, so 0.3 lasts 30 frames.
    /// </summary>
    private float ShakeIntensity;
    private Vector3 OriginalPos;
    private Quaternion OriginalRot;
    public bool Shaking = false;
    private List<SimpleShake> shakeRequests = new List<SimpleShake>();    
	// Use this for initialization
	void Start ()
	{
	    Shaking = false;
	}

    private List<ContinousShakeInstance> shakeInstances = new List<ContinousShakeInstance>();

    public ContinousShakeInstance Create(float deltaTime, float cycleTime, float shakeStrength)
    {
        ContinousShakeInstance newInstance = new ContinousShakeInstance();
        newInstance.shakeStrength = shakeStrength;
        // The countdown starts at deltaTime; cycleTime from the argument is stored in
        // distanceShakeCycle.
        newInstance.cCurrentTime = newInstance.deltaTime = deltaTime;
        newInstance.distanceShakeCycle = cycleTime;
        newInstance.playing = true;
        shakeInstances.Add(newInstance);
        return newInstance;
    }
	
	// Update is called once per frame
	void Update ()
	{
	    for (int i = shakeInstances.Count-1; i >= 0; i--)
	    {
	        ContinousShakeInstance cInstance = shakeInstances[i];
	        if (!cInstance.playing)
	        {	            
	            // A stopped instance keeps its timer reset, so when it plays again it waits a full
	            // cycle.
	            cInstance.cCurrentTime = cInstance.deltaTime;
                continue;	            
	        }
            cInstance.cCurrentTime -= Time.deltaTime;
	        // Fires once deltaTime + (cycle - deltaTime) = cycle seconds have passed: deltaTime
	        // 0.2 and cycle 1 fire at -0.8, one second after starting at 0.2.
	        if (cInstance.cCurrentTime <= -(cInstance.distanceShakeCycle - cInstance.deltaTime))
	        {
	            // Adding a full cycle returns the timer to about deltaTime and keeps any
	            // overshoot, so the period stays at cycle.
	            cInstance.cCurrentTime += cInstance.distanceShakeCycle - cInstance.deltaTime + cInstance.deltaTime;
	            DoShake(0,cInstance.shakeStrength);
	        }	        
	    }


	    for (int i = shakeRequests.Count-1; i >= 0; i--)
	    {	       
            shakeRequests[i].time -= Time.deltaTime;
            if (shakeRequests[i].time <= 0)
	        {
                DoShake(0,shakeRequests[i].shakeIntensinty);
                shakeRequests.RemoveAt(i);
            }	        
	    }
        if (ShakeIntensity > 0)
	    {
	        // The offset is up to ShakeIntensity units from OriginalPos, and rotation components
	        // move by up to a fifth of it.
	        transform.position = OriginalPos + Random.insideUnitSphere*ShakeIntensity;
            transform.rotation = new Quaternion(
				OriginalRot.x + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f,
				OriginalRot.y + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f,
				OriginalRot.z + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f,
	            OriginalRot.w + Random.Range(-ShakeIntensity, ShakeIntensity) * .2f);
			ShakeIntensity -= ShakeDecay;
	    }
	    else if (Shaking)
	    {	        
            Shaking = false;
            transform.position = OriginalPos;
            transform.rotation = OriginalRot;
	    }
	}

    public void DoShake(float time, float shakeIntensity)
    {
        if (time > 0)
        {
            shakeRequests.Add(new SimpleShake(time,shakeIntensity));
            return;
        }
        // The pose is saved only when not already shaking, so stacked shakes still return to the
        // pose from before the first one.
        if (!Shaking)
        {            
            OriginalPos = transform.position;
            OriginalRot = transform.rotation;
        }

        ShakeIntensity += shakeIntensity;       
        ShakeDecay = 0.01f;
        Shaking = true;
    }
}

using UnityEngine;

public class DamageOverTime : MonoBehaviour {

    public GameObject enableOnce;
    public GameObject enablePerTick;
    private float cCurrentTimeChange = 0.0f;
    private float cDelayTickDamage = 0.0f;
    public float damagePerTick = 10.0f;
    public float delayTickDamage = 0.5f;
    public float factorChangePerTick = 1.0f;
    public float tickDelta = 1.0f;
    public float activeTime = 100.0f;
    public bool tickAfterDeath = true;
    HealthBase health;
    float startActiveTime;
    float startDamagePerTick;

    // A pooled instance starts each use with its configured time and damage, and no tick counted.
    void Awake()
    {
        startActiveTime = activeTime;
        startDamagePerTick = damagePerTick;
    }

    void OnEnable()
    {
        activeTime = startActiveTime;
        damagePerTick = startDamagePerTick;
        cCurrentTimeChange = 0.0f;
        cDelayTickDamage = 0.0f;
    }

    // Use this for initialization
    void Start () 
    {
        
        Globals.GetHealthOnObject(gameObject, out health);

        if (this.enableOnce != null)
            this.enableOnce.SetActive(true);
    }
	
	// Update is called once per frame
	void Update () 
    {
        // Subtracting tickDelta keeps the leftover time so ticks do not drift. At most one tick
        // starts per frame.
        cCurrentTimeChange += Time.deltaTime;
        activeTime -= Time.deltaTime;

        // Deactivation takes effect from the next frame; the rest of this Update still runs.
        if (activeTime < 0.0f)
            gameObject.SetActive(false);
        
        if (cCurrentTimeChange > tickDelta)
        {
            cCurrentTimeChange -= tickDelta;
            if (this.enablePerTick != null)
                this.enablePerTick.SetActive(true);
            // Without a health component no tick is armed and no damage is ever dealt.
            if( health != null) 
            {
                // Damage lands this long after the tick, at least 0.01 s so the countdown below
                // starts.
                cDelayTickDamage = Mathf.Max(0.01f, delayTickDamage);
            }
        }

        if( cDelayTickDamage > 0.0f )
        {
            cDelayTickDamage -= Time.deltaTime;

            if (cDelayTickDamage <= 0.0f && health != null)
            {
                HealthZoneDamage zoneDamage = health.GetHealthDamageZone(null);

                if (zoneDamage == null)
                {
                    health.DoDamage(damagePerTick);
                }else
                {
                    zoneDamage.Damage = damagePerTick;
                    // Assigning CarryDeath also reselects DeathClip on the zone record.
                    zoneDamage.CarryDeath = Globals.DeathType.Normal;
                    health.DoDamage(zoneDamage);
                }
                // Scaling follows each hit, so with 10 and factor 0.5 the hits are 10, 5, 2.5.
                damagePerTick *= factorChangePerTick;
            }
        }
    }
}

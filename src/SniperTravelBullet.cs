using System.Collections.Generic;
using Assets.Scripts.Base;
using Assets.Scripts.Health;
using Assets.Scripts.System.Common;
using UnityEngine;


/// <summary>
/// Pools travelling bullets for one weapon: each fired bullet moves a little every frame,
/// raycasting ahead so it can pierce several targets before its hits are reported to the owning
/// scope.
/// </summary>
public class SniperTravelBullet : MonoBehaviour
{
    private SniperScope _owner;

	[HideInInspector] 
	public SniperWeapon weaponFired;
	
    public GameObject prefabCreateOnImpact;
    public GameObject projectile;
    public float bulletSpeed = 10f;
    public float maxDistance = 100f;
    public float visibleFromDistance = 8f;
    public float stunTime;
    public AnimationTransition.Transitions stunTransition;
    public float factorNormalDamage = 1f;
    public Globals.AffectingAction action = Globals.AffectingAction.Bullet;

    public bool damageOverTime;
    public JEMaterialManager.MaterialType[] affectedMaterials;
    public float TotalTime;
    public float TotalDamage;
    public float TickDamage;
    public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();
    public Globals.DeathType tagDeath;

    private List<Bullet> freeBullets = new List<Bullet>();
    private List<Bullet> activeBullets = new List<Bullet>();
    private RaycastHit[] hits = new RaycastHit[100];

    private BetterList<JECollisionInteractionActivation> commonResetables = new BetterList<JECollisionInteractionActivation>();

    /// <summary>
    /// Per-shot state kept in the pool and reused across shots, so every field a shot depends on
    /// must be reset in FireBullet.
    /// </summary>
    public class Bullet
    {
        public float distanceVisible = 8f;
        public float distanceTraveled;
        public float maxDistance = 100f;
        public float damageModifier = 1f;
        public float factorNormalDamage = 1f;

        public SniperTravelBullet owner;
        public SniperWeapon weapon;
        public Globals.AffectingAction action;

        public GameObject projectile;
        public float speed;
        public Ray ray;
        /// <summary>
        /// Holds at most 100 distinct transforms per shot; objsHit indexes the next free slot.
        /// </summary>
        public Transform[] hitObjects = new Transform[100];
        public float lastFrameTime;
        public bool detectedHitCount = false;
        public JEDamageOverTime damageOverTime;

        public float stunTime;
        public AnimationTransition.Transitions stunTransition;
        public int objsHit;
        public BetterList<JECollisionInteractionActivation> _resetables = new BetterList<JECollisionInteractionActivation>();

    }

    public void SetOwner(SniperScope owner, SniperWeapon weapon)
    {
        weaponFired = weapon;
        _owner = owner;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Takes the first free bullet, or creates one if the pool is empty, then moves it to the
    /// active list. speedFactor scales bulletSpeed, and damageFactor becomes the starting damage
    /// modifier.
    /// </summary>
    public void FireBullet(Ray ray, float speedFactor, float damageFactor)
    {
        if (freeBullets.Count == 0)
            CreateBullet();

        Bullet b = freeBullets[0];
        // Resetables left over from the previous shot are handed to the common list so LateUpdate
        // still deactivates them after this bullet's own list is cleared.
        commonResetables.AddRange(b._resetables);
        b._resetables.Clear();
        b.projectile = JERecyclePool.Create(projectile, Vector3.zero, Quaternion.Euler(Vector3.zero), -1);

        // Keeps the recycle pool from reclaiming the projectile while it is in flight; Update puts
        // it back when the bullet ends.
        JERecyclePool.ExcludeFromRecycle(b.projectile);

        // set the visibility state of the bullet to invisible, because it's the initial state
        if (b.projectile.transform.childCount > 0)
        {
            b.projectile.transform.GetChild(0).gameObject.SetActive(false);
        }

        // fill all the attributes
        b.distanceVisible = visibleFromDistance;
        b.detectedHitCount = false;
        b.distanceTraveled = 0;
        b.lastFrameTime = 0;
        b.damageModifier = damageFactor;
        b.maxDistance = maxDistance;
        b.factorNormalDamage = factorNormalDamage;
        b.speed = bulletSpeed * speedFactor;
        b.action = action;
        b.owner = this;
        b.stunTransition = stunTransition;
        b.stunTime = stunTime;
        b.weapon = weaponFired;

        // clear for debugging purposes
        for (int i = 0; i < b.hitObjects.Length; i++)
            b.hitObjects[i] = null;
        b.objsHit = 0;

        if (damageOverTime)
        {
            // The damage-over-time helper is built once per pooled bullet and only reset on later
            // shots.
            if (b.damageOverTime == null)
            {
                b.damageOverTime = new JEDamageOverTime(action, affectedMaterials, TotalTime,
                    TotalDamage, TickDamage);
            }
            b.damageOverTime.Reset();
        }

        // plugin in active list (because we're starting it off)
        activeBullets.Add(freeBullets[0]);
        freeBullets.RemoveAt(0);

        // do some initial orientation and set the ray
        b.projectile.transform.position = ray.origin;
        b.projectile.transform.rotation = Quaternion.LookRotation(ray.direction, Vector3.up);

        b.ray = ray;
    }

    public void CreateBullet()
    {
        Bullet b = new Bullet();
        b.speed = bulletSpeed;
        freeBullets.Add(b);
    }

    /// <summary>
    /// Returns false when the bullet should go back to the pool: it hit something that stopped it,
    /// or it went past maxDistance.
    /// </summary>
    private bool UpdateBullet(Bullet bullet)
    {
        // determine by how much the object is going to advance
        float travelledDistance = (Time.deltaTime + bullet.lastFrameTime) * bullet.speed;
        Vector3 initialPos = bullet.projectile.transform.position;
        bullet.ray.origin = initialPos;

        Vector3 direction = bullet.ray.direction;
        direction.Normalize();
        bullet.projectile.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

        // index counts the entries written to the shared hits buffer this frame, and only those
        // entries are passed to OnBulletHit.
        int index = 0;
        RaycastHit hit;

        // activate the resetables of this bullet
        int k;
        for (k = 0; k < bullet._resetables.size; k++)
        {
            bullet._resetables[k].Activate();
        }

        // perform repeating raytraces until either the maximum hit count is exceeded, the raytrace fails (hit != true)
        // or the travelledDistance is spended
        int hitCount = 0;
        float orignalTravelledDistance = travelledDistance;
        bool bulletHasHit = false;

        do
        {
            // Each raycast starts from the last hit point, so one step can pass through several
            // colliders.
            bulletHasHit = Physics.Raycast(bullet.ray, out hit, travelledDistance);

            if (!bulletHasHit)
                break;

            // check if we're a resetable
            JECollisionInteractionActivation resetable =
                    hit.collider.gameObject.GetComponent<JECollisionInteractionActivation>();

            if (resetable != null)
            {
                // it is indeed, so we call hit on it
                resetable.Activate();

                // add it to our list of resetables we need to reset afterwards
                bullet._resetables.Add(resetable);

            }
            else
            {

                // only add the hit if this is not a doubletap hit
                if (index <= 0 || hits[index - 1].transform != hit.transform)
                {
                    //add the hits to the bullet info (for debugging purposes)
                    bool alreadyAdded = false;
                    // Starts at objsHit, which is still null at that point, and searches back to
                    // slot 0 so a transform is reported only once over the bullet's whole flight.
                    for (int i = bullet.objsHit; i >= 0; i--)
                        if (bullet.hitObjects[i] == hit.transform)
                        {
                            alreadyAdded = true;
                            break;
                        }

                    if (!alreadyAdded)
                    {
                        bullet.hitObjects[bullet.objsHit] = hit.transform;
                        bullet.objsHit++;

                        hits[index++] = hit;
                    }
                }
                    
                // manually advance past the initial push ourself
                hitCount++;

                // A minimum advance of 0.01 stops the raycast from hitting the same surface again
                // at distance zero.
                float travelledDist = hit.distance;
                if (hit.distance <= 0.01f)
                    travelledDist = 0.01f;

                bullet.ray.origin = bullet.ray.origin + travelledDist * bullet.ray.direction;
                travelledDistance -= travelledDist;
            }
        } while (hitCount < 25 && travelledDistance > 0f && bulletHasHit != false);

        // Below the limit the bullet advances the full step; otherwise it moves only as far as it
        // actually traced.
        if (hitCount < 25)
        {
            bullet.projectile.transform.position = initialPos + orignalTravelledDistance * bullet.ray.direction;
            bullet.distanceTraveled += orignalTravelledDistance;
        }
        else
        {
            // we don't want to teleport the bullet, so make the distance it needs to travel relatible
            float travellableDistance = orignalTravelledDistance - travelledDistance;

            bullet.projectile.transform.position = initialPos + travellableDistance * bullet.ray.direction;
            bullet.distanceTraveled += travellableDistance;
        }

        // check if the bullet is still in the game
        if (!_owner.OnBulletHit(hits, index, bullet, bullet.damageModifier, out bullet.damageModifier, ref bullet.detectedHitCount, prefabCreateOnImpact) || bullet.distanceTraveled > bullet.maxDistance)
        {
            return false;
        }

        // if we have travelled all the distance for this frame, save that and break out
        if (travelledDistance <= 0f)
        {
            bullet.lastFrameTime += Time.deltaTime;
            return false;
        }

        bullet.lastFrameTime = 0f;

        // see if we can show the bullet visually
        if (bullet.distanceTraveled > bullet.distanceVisible && bullet.projectile.transform.childCount > 0)
        {
            bullet.projectile.transform.GetChild(0).gameObject.SetActive(true);
        }

        return true;
    }

    private void Update()
    {
        // Iterates backwards so RemoveAt does not skip any bullets.
        for (int i = activeBullets.Count - 1; i >= 0; i--)
        {
            if (!UpdateBullet(activeBullets[i]))
            {
                JERecyclePool.IncludeInRecycle(activeBullets[i].projectile);
                activeBullets[i].projectile.SetActive(false);
                // Its resetables, activated again this frame, go to the common list for LateUpdate.
                commonResetables.AddRange(activeBullets[i]._resetables);
                activeBullets[i]._resetables.Clear();

                freeBullets.Add(activeBullets[i]);
                activeBullets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Runs after every Update so that resetables activated this frame are deactivated again in the
    /// same frame.
    /// </summary>
    void LateUpdate()
    {
        // deactivate the resetables of the active bullets
        for (int key = activeBullets.Count - 1; key >= 0; key--)
        {
            for (int k = 0; k < activeBullets[key]._resetables.size; k++)
            {
                activeBullets[key]._resetables[k].DeActivate();
            }
        }
        // deactivate the commonresetables
        int i;
        for (i = 0; i < commonResetables.size; i++)
        {
            commonResetables[i].DeActivate();
        }
        commonResetables.Clear();
    }
}

/*
 * Holds per-material hit feedback (sounds, decals, particle effects and a stopping power) for one
 * material type and action. In Awake the component registers itself in one of three lookup tables:
 * the top parent's SniperTravelBullet, else its Weapon, else the global table. In Start it builds
 * recycle pools from its prefab lists. The hit methods pick a random list entry and spawn from the
 * matching pool, so they depend on Start having run first.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using UnityEngine;

namespace Assets.Scripts.Base
{
    public class JEMaterialManager : MonoBehaviour
    {
        /// <summary>
        /// Two-level lookup from material type, then action, to a single manager. Registering a
        /// second manager under the same pair replaces the first one and logs the replacement.
        /// </summary>
        public class MaterialDictionary
        {
            public Dictionary<MaterialType, Dictionary<Globals.AffectingAction, JEMaterialManager>> materialDict =
                new Dictionary<MaterialType, Dictionary<Globals.AffectingAction, JEMaterialManager>>();

            /// <summary>
            /// Falls back to the None action when the exact pair is missing. Example: asking for
            /// Metal with some action that has no entry retries with Metal and None, and returns
            /// null if that entry is also missing. The recursion stops because the retry already
            /// uses None.
            /// </summary>
            public JEMaterialManager GetMaterial(MaterialType materialType, Globals.AffectingAction action)
            {
                Dictionary<Globals.AffectingAction, JEMaterialManager> actionDict;
                JEMaterialManager result;
                if (materialDict.TryGetValue(materialType, out actionDict) && actionDict.TryGetValue(action, out result))
                {
                    return result;
                }
                else
                {
                    if (action != Globals.AffectingAction.None)
                        return GetMaterial(materialType, Globals.AffectingAction.None);
                    return null;
                }
            }

            public void Add(JEMaterialManager material)
            {
                Dictionary<Globals.AffectingAction, JEMaterialManager> actionDict;
                // The inner per-action dictionary is created lazily, when the first manager of a
                // material type arrives.
                if (!materialDict.TryGetValue(material.material, out actionDict))
                {
                    actionDict = new Dictionary<Globals.AffectingAction, JEMaterialManager>();
                    materialDict.Add(material.material, actionDict);
                }

                // Dictionary.Add throws on an existing key, so the old entry is removed first. The
                // manager registered last therefore wins, which follows the order in which Awake
                // runs.
                if (actionDict.ContainsKey(material.action))
                {
                    Debug.Log("Material of type " + material.material + " has overwritten in" + material.gameObject.name);
                    actionDict.Remove(material.action);
                }


                actionDict.Add(material.action, material);
            }
        }

        public enum MaterialType
        {
            None = 0,
            Wood,
            Metal,
            Glass,
            ChainlinkFence,
            Flesh,
            Vegetation,
            Fabric,
            Ground
        }

        public MaterialType material = MaterialType.None;

        public Globals.AffectingAction action = Globals.AffectingAction.None;

        public List<JESoundClip> bulletHitSounds;
        public bool canBurn;
        public List<GameObject> bulletDecals;
        public List<GameObject> particleEffects;
        public float timeToDestructionOnEffects = 5.0f;
        public float timeBulletDecal = 30.0f;

        /// <summary>
        /// Modifies the outgoing amount of damage done by the bullet. This is for bullets that go through targets.
        /// Targets that were shot with explossives for example should be able to stop a bullet.
        /// </summary>
        [Range(0f, 100f)]
        public float stoppingPower;

        /// <summary>
        /// Maps stoppingPower linearly from the 0..100 range onto 1..0. For example, 25 gives 1 -
        /// 0.25 = 0.75, and 100 gives 0.
        /// </summary>
        public float DamageModifier { get { return 1.0f - stoppingPower * 0.01f; } }

        /// <summary>
        /// These lists stay null until Start builds them. A hit method called before Start would
        /// index a null list.
        /// </summary>
        private List<JERecyclePool> _instantiatedSounds = null;
        private List<JERecyclePool> _instantiatedEffects = null;
        private List<JERecyclePool> _instantiatedDecals = null;

        public void Start()
        {
            _instantiatedDecals = JERecyclePool.CreateRecyclePools(bulletDecals, 3);
            _instantiatedEffects = JERecyclePool.CreateRecyclePools(particleEffects, 3);

            List<GameObject> _soundsToStore = new List<GameObject>();
            
            foreach (JESoundClip sound in bulletHitSounds)
            {
                if (sound != null)
                {
                    // The flag is set on each source clip before its game object is handed to the
                    // sound pools.
                    sound.disableOnComplete = true;
                    _soundsToStore.Add(sound.gameObject);
                }
            }

            // For bulletHitSounds [A, null, B] the pool list starts as [poolA, poolB], and the
            // loop below turns it into [poolA, null, poolB].
            _instantiatedSounds = JERecyclePool.CreateRecyclePools(_soundsToStore, 2);
            // A null sound keeps a null slot, so pool indexes follow bulletHitSounds.
            for (int i = 0; i < bulletHitSounds.Count; i++)
                if (bulletHitSounds[i] == null) _instantiatedSounds.Insert(i, null);
        }

        public void Awake()
        {
            // The registration target is chosen by the components on the top parent. A
            // SniperTravelBullet takes precedence over a Weapon, and without either the manager
            // goes into the shared Globals table.
            SniperTravelBullet sniperBullet = Globals.GetTopParent(gameObject).GetComponent<SniperTravelBullet>();
            Weapon weapon = Globals.GetTopParent(gameObject).GetComponent<Weapon>();

            if (sniperBullet != null)
            {
                sniperBullet.MaterialDictionary.Add(this);
            }
            else if (weapon != null)
            {
                weapon.MaterialDictionary.Add(this);
            }
            else
            { 
                Globals.MaterialDictionary.Add(this);
            }
        }

        /// <summary>
        /// Instantiates a projectile hit effect.
        /// </summary>
        /// <param name="hitPos">Hit position.</param>
        public void InstantiateHitEffect(Vector3 hitPos, Quaternion rotation)
        {
            if (particleEffects != null && particleEffects.Count > 0)
            {
                // The int overload of Random.Range excludes its upper bound, so the index lies in
                // 0..Count-1.
                int index = Random.Range(0, particleEffects.Count);

                GameObject effect = _instantiatedEffects[index].Create(hitPos, rotation, timeToDestructionOnEffects);
                effect.transform.position = hitPos;
            }
            else
            {
                return;
            }
        }

        public void PlaySound(Vector3 position)
        {
            if (bulletHitSounds != null && bulletHitSounds.Count > 0)
            {
                int index = Random.Range(0, bulletHitSounds.Count);
                // A null slot here comes from the index alignment done in Start. It is reported
                // and no sound plays.
                if (_instantiatedSounds[index] == null)
                {
                    Debug.LogError("Material manager at " + gameObject.name + " has been setup with a null sound");
                    return;
                }
                GameObject soundObject = _instantiatedSounds[index].Create(position, Quaternion.Euler(0.0f, 0.0f, 0.0f), -1.0f);
                
                JESoundClip clip = soundObject.GetComponent<JESoundClip>();

                clip.PlayClip();
            }
            else
            { 
                return;
            }
        }

        public void InstantiateBulletDecal(GameObject hit, Vector3 hitPos, RaycastHit hitCast, Quaternion rotation)
        {
            int instId = 0;

            if (bulletDecals != null && bulletDecals.Count > 0)
            {
                instId = Random.Range(0, bulletDecals.Count);
            }
            else
            {
                return;
            }

            // Decals are parented under a direct child named "Addons" when one exists, otherwise
            // under the hit object itself.
            Transform decalParent = hit.transform.FindChild("Addons");
            if (decalParent == null)
            {
                decalParent = hit.transform;
            }

            Vector3 normal;
            // A normal read from the mesh collider is preferred, and the raycast's own normal is
            // the fallback. In both branches the decal is lifted 0.01 units along the normal off
            // the surface.
            if (Globals.GetMeshColliderNormal(hitCast, out normal))
            {
                GameObject decal = _instantiatedDecals[instId].Create(hitPos + normal * 0.01f, Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(0f, -180f, 90f), timeBulletDecal);

                // The decal is detached before its scale is set, so localScale of one is its world
                // scale. Assigning the parent afterwards keeps that world transform, so the decal
                // is not stretched by the hit object's scale.
                decal.transform.parent = null;
                decal.transform.localScale = Vector3.one;
                // This rotation replaces the one passed to Create, building it from LookRotation
                // on the normal instead of FromToRotation.
                decal.transform.rotation = Quaternion.LookRotation(normal, Vector3.up) * Quaternion.Euler(-90f, -180f, 90f);
                decal.transform.position = hitPos + normal * 0.01f;
                decal.transform.parent = decalParent;
            }
            else
            {
                normal = hitCast.normal;
                GameObject decal = _instantiatedDecals[instId].Create(hitPos + hitCast.normal * 0.01f, Quaternion.FromToRotation(Vector3.up, hitCast.normal) * Quaternion.Euler(0f, -180f, 90f), timeBulletDecal);

                decal.transform.parent = null;
                decal.transform.localScale = Vector3.one;
                decal.transform.rotation = Quaternion.LookRotation(normal, Vector3.up) * Quaternion.Euler(-90f, -180f, 90f);
                decal.transform.position = hitPos + normal * 0.01f;
                decal.transform.parent = decalParent;
            }
        }
    }
}

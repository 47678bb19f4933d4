/*
 * Keeps reusable instances of prefabs so that spawning and removing them switches objects on and
 * off instead of instantiating them each time. A static dictionary maps a GameObject to its pool.
 * The static Create finds or builds that pool and hands out the first free instance, moving it
 * onto the active list. Destroy resets particle systems and resettable components, deactivates the
 * instance and returns it to the free list. Each pool registers itself with Globals.RecyclePool
 * when built, so the manager must have run Awake first; the manager then calls Update every frame
 * to count down timed instances and reclaim ones switched off elsewhere.
 */
using Assets.Scripts.System.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.System.Common
{
    public class JERecyclePool
    {
        #region Base
        /// <summary>
        /// Prefab that is cloned whenever the free list is empty or its first entry has been
        /// destroyed.
        /// </summary>
        GameObject original;
        string _name;

        /// <summary>
        /// Inactive instances ready for reuse; Create always takes index 0, and Destroy appends at
        /// the end.
        /// </summary>
        BetterList<JERecycledObject> freeList = new BetterList<JERecycledObject>();
        /// <summary>
        /// Handed-out instances in the order they were created, so index 0 is the oldest and is the
        /// one evicted when the limit is reached.
        /// </summary>
        BetterList<JERecycledObject> activeList = new BetterList<JERecycledObject>();
        /// <summary>
        /// Subset of the active entries that have a positive timer; Update counts these down.
        /// </summary>
        BetterList<JERecycledObject> toBeDestroyed = new BetterList<JERecycledObject>();

        /// <summary>
        /// Zero or less means no limit on active instances.
        /// </summary>
        int objectLimit;

        /// <summary>
        /// Private; pools come only from CreateRecyclePool. objectLimit is set before pre-creation,
        /// so the limit already applies to it.
        /// </summary>
        JERecyclePool(string name, GameObject original, int createAtStartUp = 0, int limit = 0)
        {
            _name = name;
            Globals.RecyclePool.AddPool(this);
            objectLimit = limit;
            this.original = original;

            // Pre-create
            GameObject[] pre = new GameObject[createAtStartUp];
            // Every instance is created before any is released, so each Create finds the free list
            // empty and instantiates a new one. With limit 2 and createAtStartUp 5, the third
            // Create evicts the first instance and reuses it, so only two distinct instances end
            // up on the free list.
            for (int i = 0; i < createAtStartUp; i++)
                pre[i] = Create(Vector3.zero, Quaternion.Euler(Vector3.zero), -1);

            // Released with no timer, so nothing is left in toBeDestroyed.
            for (int i = 0; i < createAtStartUp; i++)
                Destroy(pre[i], 0, false);
        }
        #endregion Base
        #region Create

        /// <summary>
        /// Keyed by object reference. With byName, one pool can sit under several keys.
        /// </summary>
        static Dictionary<GameObject, JERecyclePool> _globalPools = new Dictionary<GameObject, JERecyclePool>();

        /// <summary>
        /// Only forgets the keys, so later lookups build new pools; existing instances and the
        /// manager's own list of pools are not touched here.
        /// </summary>
        public static void ClearPools()
        {
            _globalPools.Clear();
            UnityEngine.Debug.Log("Clearing all pools");
        }

        // Must reference this object's info!
        public static JERecyclePool CreateRecyclePool(GameObject obj, bool byName = false, int preCreate = 0, int limit = 0)
        {
            JERecyclePool pool = null;
            // On a miss with byName set, an existing pool whose name matches obj.name is reused,
            // scanning from the end of the values list. The pool is then stored under this new key
            // as well, so the next lookup is direct.
            if (!_globalPools.TryGetValue(obj, out pool))
            {
                if (byName)
                {
                    List<JERecyclePool> pools = _globalPools.Values.ToList();
                    for (int e = pools.Count - 1; e >= 0; e--)
                    {
                        if (pools[e]._name == obj.name)
                        {
                            pool = pools[e];
                            break;
                        }
                    }
                }

                if (pool == null)
                    pool = new JERecyclePool(obj.name, obj, preCreate, limit);

                _globalPools.Add(obj, pool);
            }

            // A limit of zero, as the static Create passes, keeps the pool's own limit.
            if (pool != null && limit > 0)
                pool.objectLimit = limit;

            return pool;
        }

        /// <summary>
        /// Each object gets its own pool by reference and not by name, with the same limit applied
        /// to every pool.
        /// </summary>
        public static List<JERecyclePool> CreateRecyclePools(List<GameObject> objs, int limit = 0)
        {
            return CreateRecyclePools(objs.ToArray(), limit);
        }

        public static List<JERecyclePool> CreateRecyclePools(GameObject[] objs, int limit = 0)
        {
            List<JERecyclePool> pools = new List<JERecyclePool>();
            for (int i = 0; i < objs.Length; i++)
            {
                pools.Add(JERecyclePool.CreateRecyclePool(objs[i], false, 0, limit));
            }

            return pools;
        }
        #endregion Create


        #region Auto
        /// <summary>
        /// Sets the EffectFinished callback again on every handout, so the effect returns itself to
        /// this pool when it finishes.
        /// </summary>
        void AutoHook(GameObject obj)
        {
            EffectFinished effectFinished = obj.GetComponent<EffectFinished>();
            if (effectFinished != null)
                effectFinished.OnFinished = AutoFinished;
        }

        /// <summary>
        /// Re-initialises an enabled attack each time the instance is handed out, so state from its
        /// previous use does not carry over.
        /// </summary>
        void AutoResetActiveScripts(GameObject obj)
        {
            AttackBase attack;
            if (Globals.GetAttackOnObject(obj, out attack) && attack.enabled)
            {
                attack.Initialize();
            }
        }

        /// <summary>
        /// Does nothing if the object is not active in this pool.
        /// </summary>
        public void AutoFinished(GameObject obj)
        {
            Destroy(obj, 0, false);
        }
        #endregion Auto
        #region Create/Removal

        /// <summary>
        /// Base for components that must restore their state when an instance goes back to the free
        /// list.
        /// </summary>
        public abstract class JEResetableMonoObject : MonoBehaviour
        {
            public abstract void Reset();
        }

        static void ResetList(JEResetableMonoObject[] resetObjs)
        {
            if (resetObjs == null)
                return;

            for (int r = 0; r < resetObjs.Length; r++)
            {
                // OnTriggerInteraction components get ResetInstant in place of Reset.
                if (resetObjs[r] is OnTriggerInteraction)
                {
                    ((OnTriggerInteraction)resetObjs[r]).ResetInstant();
                }
                else
                {
                    resetObjs[r].Reset();
                }
            }
        }

        /// <summary>
        /// The pool is looked up by prefab reference and is built on first use with no pre-creation
        /// and no limit.
        /// </summary>
        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation, float destroyTimer = -1)
        {
            JERecyclePool createPool = JERecyclePool.CreateRecyclePool(prefab);
            return createPool.Create(position, rotation, destroyTimer);
        }

        /// <summary>
        /// While excluded, Destroy skips the instance. It then stays on the active list even when
        /// deactivated, and eviction at the limit does nothing if it is the oldest entry.
        /// </summary>
        public static void ExcludeFromRecycle(GameObject createdObject)
        {
            JERecyclePool target = JERecyclePool.PoolOf(createdObject);
            target.ModifiyExclusionStatus(createdObject, true);
        }

        /// <summary>
        /// Pools are keyed by prefab, so an instance is looked up among the active objects; one no
        /// pool holds gets a pool of its own, as a prefab would.
        /// </summary>
        static JERecyclePool PoolOf(GameObject createdObject)
        {
            // Linear scan over every active entry of every pool.
            foreach (JERecyclePool pool in _globalPools.Values)
                for (int i = 0; i < pool.activeList.size; i++)
                    if (pool.activeList[i].GameObject == createdObject)
                        return pool;
            return JERecyclePool.CreateRecyclePool(createdObject);
        }

        /// <summary>
        /// Only active entries are searched; an object on the free list, or unknown to this pool,
        /// is ignored.
        /// </summary>
        public void ModifiyExclusionStatus(GameObject obj, bool newState)
        {
            for (int i = 0; i < activeList.size; i++)
            {
                if (activeList[i].GameObject == obj)
                {
                    activeList[i].excludeFromDeactivationCheck = newState;
                    return;
                }
            }
        }

        public static void IncludeInRecycle(GameObject createdObject)
        {
            JERecyclePool target = JERecyclePool.PoolOf(createdObject);
            target.ModifiyExclusionStatus(createdObject, false);
        }

        /// <summary>
        /// One record per instance; the same record moves between the free list, the active list
        /// and toBeDestroyed.
        /// </summary>
        public class JERecycledObject
        {
            public bool excludeFromDeactivationCheck;

            public GameObject GameObject;
            /// <summary>
            /// Seconds left before Update releases the instance; this only counts while it is in
            /// toBeDestroyed.
            /// </summary>
            public float removeDuration;
            /// <summary>
            /// Tells Destroy whether the record also has to be removed from toBeDestroyed.
            /// </summary>
            public bool toBeDestroyed;
            public JERecycledObject(GameObject obj, float timer)
            {
                GameObject = obj;
                removeDuration = timer;
            }
        }
        #endregion Create/Removal
        #region Other

        public GameObject Create(Vector3 position, Quaternion rotation, float destroyTimer = -1)
        {
            // With limit 3 and 3 active, the oldest instance is appended to the free list. If the
            // free list was empty, that instance becomes its head and is reused at once.
            if (objectLimit > 0 && activeList.size >= objectLimit)
            {
                Destroy(activeList[0].GameObject, 0, false);
            }

            if (freeList.size == 0)
            {
                JERecycledObject newObject = new JERecycledObject(GameObject.Instantiate(original), destroyTimer);
                freeList.Add(newObject);
            }
            else if (freeList[0].GameObject == null)
            {
                UnityEngine.Debug.Log(_name + " has an object that has been incorrectly destroyed");
                freeList.RemoveAt(0);
                JERecycledObject newObject = new JERecycledObject(GameObject.Instantiate(original), destroyTimer);
                freeList.Add(newObject);
            }

            JERecycledObject newObj = freeList[0];
            newObj.removeDuration = destroyTimer;
            newObj.GameObject.transform.position = position;
            newObj.GameObject.transform.rotation = rotation;
            newObj.GameObject.SetActive(true);

            // Written again after SetActive so that any move made by components enabled during
            // activation is overridden.
            newObj.GameObject.transform.position = position;
            newObj.GameObject.transform.rotation = rotation;

            // The hooks run after activation, so they see an active object.
            AutoHook(newObj.GameObject);
            AutoResetActiveScripts(newObj.GameObject);

            freeList.RemoveAt(0);
            activeList.Add(newObj);

            // A timer of zero or less leaves the instance out until Destroy is called or it is
            // deactivated.
            if (destroyTimer > 0)
            {
                toBeDestroyed.Add(newObj);
                newObj.toBeDestroyed = true;
            }
            else
            {
                newObj.toBeDestroyed = false;
            }

            return newObj.GameObject;
        }

        /// <summary>
        /// Stops every particle system on the object and its children, including inactive ones,
        /// then resets every JEResetableMonoObject found on them.
        /// </summary>
        public static void ResetAllKnownTypes(GameObject obj)
        {
            List<ParticleSystem> particleSystems = new List<ParticleSystem>(obj.GetComponents<ParticleSystem>());
            particleSystems.AddRange(obj.GetComponentsInChildren<ParticleSystem>(true));

            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].Stop();
            }

            if (obj != null)
            {
                JEResetableMonoObject[] resetObjs = obj.GetComponents<JEResetableMonoObject>();
                ResetList(resetObjs);

                resetObjs = obj.GetComponentsInChildren<JEResetableMonoObject>(true);
                ResetList(resetObjs);
            }
        }

        /// <summary>
        /// If no pool holds the object, PoolOf makes a new pool keyed by it, and Destroy there
        /// finds nothing to release.
        /// </summary>
        public static void DestroyOnPool(GameObject obj)
        {
            JERecyclePool createPool = JERecyclePool.PoolOf(obj);
            createPool.Destroy(obj);
        }

        /// <summary>
        /// Searches from start for the first non-excluded entry holding obj. A live object is
        /// reset, deactivated and appended to the free list. An entry whose object was destroyed is
        /// only dropped. doNotRemoveToBeDestroyed lets Update remove the timer entry by index
        /// itself.
        /// </summary>
        public void Destroy(GameObject obj, int start = 0, bool doNotRemoveToBeDestroyed = false)
        {
            for (int i = start; i < activeList.size; i++)
            {
                if (!activeList[i].excludeFromDeactivationCheck && activeList[i].GameObject == obj)
                {
                    if (activeList[i].GameObject != null)
                    {
                        freeList.Add(activeList[i]);
                        ResetAllKnownTypes(obj);
                        activeList[i].GameObject.SetActive(false);
                    }
                    else
                    {
                        UnityEngine.Debug.Log(_name + " has an object that has been incorrectly destroyed");
                    }

                    if (!doNotRemoveToBeDestroyed && activeList[i].toBeDestroyed)
                        toBeDestroyed.Remove(activeList[i]);
                    activeList.RemoveAt(i);

                    break;
                }
            }
        }
        #endregion Other
        #region Update

        public void Update()
        {
            // Walks backwards so RemoveAt(i) does not shift entries that are still to be visited.
            // Uses scaled time, so pausing the time scale pauses these timers.
            for (int i = toBeDestroyed.size - 1; i >= 0; i--)
            {
                toBeDestroyed[i].removeDuration -= UnityEngine.Time.deltaTime;
                if (toBeDestroyed[i].removeDuration <= 0f)
                {
                    Destroy(toBeDestroyed[i].GameObject, 0, true);
                    toBeDestroyed.RemoveAt(i);
                }
            }

            // Reclaims entries that other code deactivated or destroyed. Passing i as start makes
            // Destroy find this entry directly, and Destroy(null) matches a destroyed object
            // through Unity's null equality.
            for (int i = 0; i < activeList.size; i++)
            {
                if (activeList[i].GameObject == null)
                {
                    UnityEngine.Debug.Log(_name + " has an object that has been incorrectly destroyed");
                }

                if (activeList[i].GameObject == null || !activeList[i].GameObject.activeSelf)
                {
                    Destroy(activeList[i].GameObject, i, false);
                }
            }
        }
        #endregion Update
    }
}

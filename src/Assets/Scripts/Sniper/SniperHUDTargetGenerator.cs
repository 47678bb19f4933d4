/*
 * Creates a fixed batch of HUD target components on this object, or hands target creation to a
 * spawn system, and retires them in index order as enemies die. ForceConnection resets the spawn
 * system, rewires its death event, optionally caps its spawn count at totalTargets, then fills
 * targetsGenerated unless generateBySpawn is set. Start runs that wiring only when
 * generateTargetsWithoutSpawnSystem is true; otherwise another caller must invoke ForceConnection.
 * RemoveGeneratedTarget and OnZombieDeathComplete share the targetsRemoved cursor, so a call to
 * either one moves on to the next slot.
 */
using UnityEngine;

namespace Assets.Scripts.Sniper
{
    public class SniperHUDTargetGenerator : MonoBehaviour
    {
        public bool generateTargetsWithoutSpawnSystem = false;
        public bool limitSpawnSystem = true;
        public int totalTargets = 10;
        public SpawnSystem spawnSystem;
        public bool generateBySpawn = false;
        public SniperHUDTargets owner;
        public GameObject targetSpriteToInstatiate;

        private bool connect = true;

        private SniperHUDTargetObject[] targetsGenerated;
        /// <summary>
        /// Cursor into targetsGenerated that only grows; once it reaches totalTargets, both removal
        /// methods do nothing.
        /// </summary>
        private int targetsRemoved = 0;


        void Start () {
            if(!generateTargetsWithoutSpawnSystem) {
                return;
            }

            ForceConnection();
        }

        public void ForceConnection() {
            connect = false;

            if (spawnSystem != null) {
                spawnSystem.Reset();
                // Removing before adding keeps a single subscription even when ForceConnection
                // runs more than once.
                spawnSystem.OnZombieDeathEvent -= OnZombieDeathComplete;
                if (generateBySpawn) {
                    spawnSystem.targetGenerator = this;
                }

                if (limitSpawnSystem) {
                    // Makes the number of spawned enemies equal the number of HUD targets built
                    // below.
                    spawnSystem.spawnMax = totalTargets;
                }

                spawnSystem.OnZombieDeathEvent += OnZombieDeathComplete;
            }

            if(!generateBySpawn) {
                targetsGenerated = new SniperHUDTargetObject[totalTargets];

                for (int i = 0; i < totalTargets; i++) {
                    targetsGenerated[i] = GenerateTarget();
                } 
            }
        }

        public SniperHUDTargetObject GenerateTarget() {
            // Each target is another component on this same GameObject; setting
            // LazyGameObjectEvaluation makes its Start skip attaching to this object's death
            // event, so removal is driven from this class instead.
            SniperHUDTargetObject sniperTarget = gameObject.AddComponent<SniperHUDTargetObject>();

            sniperTarget.owner = owner;
            sniperTarget.targetSpriteToInstatiate = targetSpriteToInstatiate;
            sniperTarget.LazyGameObjectEvaluation = true;
            sniperTarget.enabled = true;

            return sniperTarget;
        }

        public void RemoveGeneratedTarget() {
            // Index-order removal; with generateBySpawn no array is made, as each spawned target
            // leaves with its own enemy's death.
            if (targetsGenerated != null && targetsRemoved < totalTargets) {
                owner.RemoveTarget(targetsGenerated[targetsRemoved]);
                targetsRemoved++;
            }
        }

        public void OnZombieDeathComplete() {
            if (targetsGenerated != null && targetsRemoved < totalTargets) {
                // Unlike RemoveGeneratedTarget, this goes through the target's OnDeathComplete,
                // which calls owner.RemoveTarget for that same target.
                targetsGenerated[targetsRemoved].OnDeathComplete();
                targetsRemoved++;
            }
        }
    }
}

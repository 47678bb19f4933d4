/*
 * Every few frames, finds targets of the chosen types within radius through GridManager. For each
 * one not excluded by a group rule, it fires onDetection. When doDamage is set, it also gives the
 * target one damage-over-time effect and sets the action state on matching materials. The
 * background sound plays while the component is enabled.
 */
using UnityEngine;
using Assets.Scripts.Health;
using Assets.Scripts.Base;

public class JESphereTrigger : MonoBehaviour
{
    public GameObject owner;

    public Globals.AffectingAction triggerActionOnInteraction = Globals.AffectingAction.Fire;

    public bool doDamage = true;
    public float totalTimeForAddedDamage = 30f;
    public float totalDamageRecieved = 100f;
    public float damageFrequency = 1f;

    /// <summary>
    /// Template effect built in Awake from the Inspector values; each health component receives a
    /// Copy of it.
    /// </summary>
    JEDamageOverTime damageOverTime;

    public int nbrFramesBetweenCheck = 10;
    public float radius = 5f;

    int frame;

    public OnTriggerInteraction onDetection;
    public Globals.TargetType[] targets;
    public Group[] groupExcludes;
    public JESoundClip backgroundSound;

    public JEMaterialManager.MaterialType[] affectedMaterials;

    [System.Serializable]
    public class Group
    {
        public Globals.TargetType excludes;
        public Globals.TargetExactType excludesExact;
    }


    /// <summary>
    /// Bit mask built from targets in Start and passed to GridManager on each check.
    /// </summary>
    int targetTypes;

    /// <summary>
    /// Reused buffer that BetterTargets fills on every check.
    /// </summary>
    BetterList<GridManager.SphereObject> sTargets = new BetterList<GridManager.SphereObject>();

    void Awake()
    {
        damageOverTime = new JEDamageOverTime(triggerActionOnInteraction, affectedMaterials, totalTimeForAddedDamage, totalDamageRecieved, damageFrequency);
    }

    void Start()
    {
        targetTypes = Globals.SetupBits(targets);
    }

    void OnDisable()
    {
        backgroundSound.StopClip();
    }

    // Update is called once per frame
    void Update()
    {
        // With nbrFramesBetweenCheck 10, frames 1 to 10 return early and the 11th runs the check
        // and resets the counter, so a check happens every 11th frame.
        frame++;
        if (frame <= nbrFramesBetweenCheck)
            return;

        frame = 0;

        GridManager.BetterTargets(targetTypes, sTargets);
        BetterList<GridManager.SphereObject> threatened = GridManager.FindAllInRange(sTargets, gameObject, radius);
        foreach (GridManager.SphereObject threat in threatened)
        {
            ObjectToAdd(threat.gameObject);
        }
    }

    /// <summary>
    /// Group exclusions apply only to objects that have an ActionBase, and an exclusion needs both
    /// the target type and the exact type to match. An object without an ActionBase always
    /// triggers.
    /// </summary>
    private void ObjectToAdd(GameObject target)
    {
        ActionBase action_base;
        if (Globals.GetActionOnObject(target, out action_base))
        {
            bool continue_ = false;
            if (groupExcludes != null)
            {
                for (int i = 0; i < groupExcludes.Length; i++)
                {
                    if (action_base.TargetType == (int)groupExcludes[i].excludes &&
                        action_base.exactType == groupExcludes[i].excludesExact)
                    {
                        continue_ = true;
                        break;
                    }
                }
            }

            if (continue_)
                return;
        }

        // Fires once for each target in range on each check.
        onDetection.Trigger();

        if (doDamage)
        {
            HealthBase health;
            JEMaterial material = Globals.GetMaterial(target);

            if (Globals.GetHealthOnObject(target, out health))
            {
                // An entry whose creator is this trigger's template blocks a second copy, so
                // repeated checks do not stack damage.
                if (health.damageOverTime.Find(r => r.creator == damageOverTime) == null)
                    health.damageOverTime.Add(damageOverTime.Copy());
            }

            if (material != null && Globals.AffectedMaterial(affectedMaterials, material.material))
                material.SetState(triggerActionOnInteraction, true);
        }
    }

    void OnEnable()
    {
        // Re-binds the position on every enable, before the sound starts.
        JEBindToObjectByPositionOnly bindScript = gameObject.GetComponent<JEBindToObjectByPositionOnly>();
        if (bindScript != null)
            bindScript.BindToPosition();

        backgroundSound.PlayClip();
    }

}

/*
 * Drives an enemy that walks to and attacks targets found on the grid. Initialize registers
 * animations, may play a random birth sequence, and places the object on a free grid cell; Start
 * runs it only if nobody called it earlier. Each Update, unless actions are stopped,
 * FindClosestTarget refreshes the target at most once per second and WalkOrAttack either attacks
 * or walks toward it. A target is held as its health, actions and a claimed attack location. The
 * claim is made by setting the location's Attacker, and WalkOrAttack drops the target once that
 * claim no longer points here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttackBase : WalkBase, IAttacker
{
    /// <summary>
    /// One animation clip bound to a transition slot, with the time and blend-in duration handed to
    /// AnimationTransition when AddAnimationClipTime registers it.
    /// </summary>
    [Serializable]
    public class AnimationClipTime
    {
        public Assets.Scripts.Base.AnimationTransition.Transitions transition;
        public AnimationClip clip;
        public float time;
        public float transitionInTime = 0.1f;
    }

    public Globals.TargetType[] TargetTypes;
    public Globals.AttackType[] AttackTypes;
    public JESoundClip[] attackSound;
    public JESoundClip[] eatSound;
    public JESoundClip[] birthSound;

    [HideInInspector]
    public JESoundClip activeRandomSound;

    public JESoundClip[] randomSound;
    protected float randomSoundTimer;
    protected bool usingRandomSound;
    public Vector2 randomSoundFrequency = new Vector2(5, 25);

    public List<AnimationClipTime> animationTypes = new List<AnimationClipTime>();

    public AnimationClip attackClip;
    public AnimationClip[] randomAttackClips;

    public AnimationClip attackClipEating;
    public AnimationClip[] randomAttackClipEating;

    public AnimationClip walkClip;
    public AnimationClip[] randomWalkClips;

    public delegate void BirthStarted();

    /// <summary>
    /// Invoked from Initialize only when a birth clip was chosen.
    /// </summary>
    public BirthStarted onBirthStarted;

    public AnimationClipTime[] randomBirthClips;

    [HideInInspector]
    protected float birthTimer;

    public OnTriggerInteraction birthStarted;
    public OnTriggerInteraction birthEnded;

    [HideInInspector]
    public float walkSpeedFactor = 1.0f;
    public float distancePerSecondWalking = 3.0f;
    /// <summary>
    /// Initialize draws walkingSpeed uniformly between x and y. The default (3, 3) always yields 3.
    /// </summary>
    public Vector2 minMaxWalkSpeed = new Vector2(3, 3);
    public float attackRange = 1.0f;
    public float damageRange = 2.0f;
    public float walkingSpeed = 1.0f;
    public float timeBetweenAttacks = 1.0f;
    /// <summary>
    /// Delay from the start of an attack to the moment damage is applied.
    /// </summary>
    public float fromAnimationStartToDamageDealt = 0.5f;
    public float damage = 10.0f;
    public float sightRange = 10.0f;

    protected bool allowActions = true;

    /// <summary>
    /// Countdown to the damage tick of the running attack. It restarts from
    /// fromAnimationStartToDamageDealt each time an attack begins.
    /// </summary>
    private float dealDamageOnZero = 0;

    /// <summary>
    /// Bit masks built from the AttackTypes and TargetTypes arrays by Globals.SetupBits.
    /// attackTypes is tested with a bitwise AND and targetTypes is passed to the grid search.
    /// </summary>
    private int attackTypes;
    private int targetTypes;

    private Vector3 targetLastPosition;

    protected ActionBase targetActions;
    protected HealthBase targetHealth;
    protected ActionBase.AttackLocation targetLocation;

    protected GridManager.SphereObject lastTargetSphere;

    public ActionBase ownActions;

    public bool IsAttacking
    {
        get
        {
            return isAttacking;
        }
    }

    private float lastAttackTime = 0;
    private float findClosestTargetTimeOut = 0;

    protected bool isAttacking = false;
    /// <summary>
    /// Set by Initialize so that Start skips a second initialization when Initialize was already
    /// called from outside.
    /// </summary>
    private bool initializedBeforeStart = false;

    protected bool spawnSystemFoundTarget;

    protected bool newTargetFound;

    /// <summary>
    /// A search buffer reused by every FindClosestTarget call and cleared before each use.
    /// </summary>
    private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

    /// <summary>
    /// True from the start of an attack until its damage tick. While it is set, AttackTarget keeps
    /// attacking even out of attackRange.
    /// </summary>
    private bool runningAttackSequence;
    public void StopActions()
    {
        allowActions = false;
    }

    /// <summary>
    /// Calls OnDisable so that the grid presence, the target claim and the simulation are released
    /// along with the state reset.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        isAttacking = false;
        allowActions = true;
        findClosestTargetTimeOut = 0;
        OnDisable();
    }


    public void StartActions()
    {
        allowActions = true;
    }

    /// <summary>
    /// Adds the clip to the Animation component only when no clip of that name exists, and loops
    /// Running clips. It then registers the transition, passing clearPrev on to the transition
    /// manager.
    /// </summary>
    public void AddAnimationClipTime(AnimationClipTime clipTime, bool clearPrev = false)
    {
        if (GetComponent<Animation>().GetClip(clipTime.clip.name) == null)
        {
            GetComponent<Animation>().AddClip(clipTime.clip, clipTime.clip.name);
        }

        if (clipTime.transition == Assets.Scripts.Base.AnimationTransition.Transitions.Running)
        {
            GetComponent<Animation>()[clipTime.clip.name].wrapMode = WrapMode.Loop;
        }

        ownActions.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(clipTime.transition, GetComponent<Animation>()[clipTime.clip.name], clipTime.time, clipTime.transitionInTime), clearPrev);
    }

    /// <summary>
    /// Expects ownActions' TransitionManager and the clips named below to be available. walkClip,
    /// attackClip and attackClipEating are read by name, so each must resolve to a clip on the
    /// Animation component.
    /// </summary>
    public virtual void Initialize()
    {
        SetupSimulation();

        if (randomSound.Length > 0)
        {
            usingRandomSound = true;
        }
        else
        {
            usingRandomSound = false;
        }

        randomSoundTimer = 0;

        walkingSpeed = UnityEngine.Random.Range(minMaxWalkSpeed.x, minMaxWalkSpeed.y);

        initializedBeforeStart = true;

        GoalReachedEvent = ReachedDestination;
        targetTypes = Globals.SetupBits(TargetTypes);
        attackTypes = Globals.SetupBits(AttackTypes);
        ownActions = gameObject.GetComponent<ActionBase>();

        // Steps the spawn position along +x by one grid spacing at a time until it reaches a cell
        // that is neither blocked nor occupied.
        while (GridManager.IsLocationBlocked(transform.position) || GridManager.IsLocationOccupied(transform.position))
        {
            transform.position += new Vector3(Globals.GridSpacing, 0, 0);
        }

        for (int i = 0; i < animationTypes.Count; i++)
        {
            AddAnimationClipTime(animationTypes[i]);
        }

        for (int i = 0; i < randomBirthClips.Length; i++)
        {
            AddAnimationClipTime(randomBirthClips[i]);
        }

        if(randomBirthClips != null && randomBirthClips.Length > 0)
        {
            // clipTime refers to an entry of randomBirthClips, so forcing its transition to Birth
            // changes that entry itself. It is then re-registered with clearPrev set.
            AnimationClipTime clipTime = randomBirthClips[UnityEngine.Random.Range(0, randomBirthClips.Length)];
            clipTime.transition = Assets.Scripts.Base.AnimationTransition.Transitions.Birth;
            AddAnimationClipTime(clipTime, true);

            ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Birth, false, true);

            // birthTimer starts at the chosen clip's time value.
            birthTimer = clipTime.time;
            birthStarted.Trigger();

            if(birthSound != null && birthSound.Length > 0)
            {
                birthSound[UnityEngine.Random.Range(0, birthSound.Length)].PlayClip();
            }

            if (ownActions.shakeOnBirth && SniperScope.shake != null)
            {
                SniperScope.shake.DoShake(ownActions.delayShake, ownActions.shakeStrength);
            }

            if(onBirthStarted != null)
            {
                onBirthStarted();
            }
        }
        else
        {
            ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Idle, false, true);
        }

        if (randomWalkClips != null && randomWalkClips.Length > 0)
        {
            walkClip = randomWalkClips[UnityEngine.Random.Range(0, randomWalkClips.Length)];
        }

        GetComponent<Animation>()[walkClip.name].wrapMode = WrapMode.Loop;
        // The third argument is distancePerSecondWalking / walkingSpeed. For example, 3 / 3 = 1.0,
        // and with walkingSpeed 1.5 it becomes 2.0. Passing true clears earlier transitions before
        // Walking is added.
        ownActions.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(Assets.Scripts.Base.AnimationTransition.Transitions.Walking, GetComponent<Animation>()[walkClip.name], distancePerSecondWalking / walkingSpeed, 0.8f), true);
        // Registered with attackClip as configured, before any random pick below.
        ownActions.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(Assets.Scripts.Base.AnimationTransition.Transitions.Attack, GetComponent<Animation>()[attackClip.name], 1.0f, 0.1f), false);

        if (randomAttackClips != null && randomAttackClips.Length > 0)
        {
            attackClip = randomAttackClips[UnityEngine.Random.Range(0, randomAttackClips.Length)];

            // Every random attack clip is registered as an Attack transition. After the loop
            // attackClip holds the last entry, which overrides the pick on the line above.
            for (int i = 0; i < randomAttackClips.Length; i++)
            {
                attackClip = randomAttackClips[i];
                ownActions.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(Assets.Scripts.Base.AnimationTransition.Transitions.Attack, GetComponent<Animation>()[attackClip.name], 1.0f, 0.1f), false);
            }
        }

        if (randomAttackClipEating != null && randomAttackClipEating.Length > 0)
        {
            attackClipEating = randomAttackClipEating[UnityEngine.Random.Range(0, randomAttackClipEating.Length)];
        }

        ownActions.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(Assets.Scripts.Base.AnimationTransition.Transitions.Eating, GetComponent<Animation>()[attackClipEating.name], 1.0f, 0.1f), false);

        // The object is removed and re-added so that its grid cell matches the final, possibly
        // shifted, position.
        GridManager.Singleton.RemoveGameObjectFromGrid(gameObject);
        GridManager.Singleton.AddGameObjectToLocation(gameObject.transform.position, gameObject);
        GridManager.AddObject(Globals.TargetType.Zombie, gameObject, sizeRadius);
    }

    private void Start()
    {
        if (!initializedBeforeStart)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Releases everything the enemy holds: grid presence, its claim on the target location, its
    /// enemy registration, the target references and the simulation. Reset reuses it for the same
    /// purpose.
    /// </summary>
    private void OnDisable()
    {
        UnMarkPresence();

        if (activeRandomSound != null)
        {
            activeRandomSound.StopClip();
        }

        GridManager.RemoveObject(GridManager.Enemies, gameObject);

        InvalidateTarget();
        RemoveSimulation();
    }

    private void Update()
    {
        if(!allowActions)
        {
            return;
        }

        FindClosestTarget(true);
        WalkOrAttack(walkingSpeed);
    }

    /// <summary>
    /// Destination Reached..
    /// </summary>
    public void ReachedDestination()
    {

    }

    /// <summary>
    /// Frees the claimed attack location only while it still has an owner, then removes this object
    /// from the grid cell at its current position.
    /// </summary>
    private void UnMarkPresence()
    {
        if (targetLocation != null && targetLocation.Owner != null)
        {
            targetLocation.UnMark();
        }

        if (gameObject != null && GridManager.Singleton != null)
        {
            GridManager.Singleton.RemoveGameObjectOnLocation(gameObject.transform.position, gameObject);
        }
    }

    /// <summary>
    /// The counterpart of UnMarkPresence. It re-claims the attack location for this attacker and
    /// adds the object to the grid cell at its current position.
    /// </summary>
    private void MarkPresence()
    {
        if (targetLocation != null && targetLocation.Owner != null)
        {
            targetLocation.MarkAsTaken(this);
        }

        GridManager.Singleton.AddGameObjectToLocation(gameObject.transform.position, gameObject);
    }

    public virtual void TargetDeadEvent()
    {
        InvalidateTarget();
    }

    /// <summary>
    /// Takes health and actions from a ReferenceBase in the target's children when one exists, and
    /// from the target itself otherwise. It returns true only after a location has been claimed;
    /// every failure clears the target.
    /// </summary>
    protected bool SetupTargetReferences(GameObject target, ActionBase.AttackLocation forcedAttackSquare = null)
    {
        ReferenceBase reference = target.GetCachedComponentInChildren<ReferenceBase>();

        HealthBase health;
        ActionBase actions;
        if (reference != null)
        {
            health = reference.Health;
            actions = reference.Actions;
        }
        else
        {
            health = target.GetComponent<HealthBase>();
            actions = target.GetComponent<ActionBase>();
        }

        if (health != null)
        {
            targetHealth = health;
            targetActions = actions;

            ActionBase.AttackLocation location = forcedAttackSquare;
            // Without a forced square a target needs an ActionBase to offer a free attack space.
            if (forcedAttackSquare == null && (actions == null || !actions.FindClosestAttackSpace(gameObject.transform.position, out location)))
            {
                InvalidateTarget();
                return false;
            }

            targetLocation = location;
            // WalkOrAttack checks this back-reference each frame and drops the target once another
            // attacker has overwritten it.
            targetLocation.Attacker = this;

            return true;
        }
        else
        {
            InvalidateTarget();
            return false;
        }
    }

    protected void InvalidateTarget()
    {
        targetHealth = null;
        targetActions = null;
        targetLocation = null;
        targetLastPosition = Vector3.zero;
    }

    /// <summary>
    /// Throttled by findClosestTargetTimeOut, so the full search runs about once per second and
    /// other calls only count the timer down. The result is whether a target location is currently
    /// held.
    /// </summary>
    protected bool FindClosestTarget(bool updatePath)
    {
        if (findClosestTargetTimeOut <= 0)
        {
            findClosestTargetTimeOut = 1.0f;

            // An attacker already within squared distance 2·spacing² keeps its target. With a
            // spacing of 1 that means closer than about 1.41 units. It returns before the timer is
            // decremented.
            if (targetLocation != null && targetLocation.AttackerDistanceSqr < 2.0f * Globals.GridSpacing * Globals.GridSpacing)
            {
                return true;
            }

            UnMarkPresence();

            float range = sightRange;
            if(spawnSystemFoundTarget)
            {
                // A target reported by the spawn system widens the search to sightRange plus 1000.
                range = 1000.0f + sightRange;
            }

            targets.Clear();
            GridManager.BetterTargets(targetTypes, targets);
            GridManager.SphereObject target = GridManager.FindClosestInRangeFree(targets, gameObject, range);

            // With no free target in range, the last found sphere is tried again. Only when there
            // was never one is the target dropped.
            if (target == null)
            {
                if(lastTargetSphere != null)
                {
                    target = lastTargetSphere;
                }
                else
                {
                    InvalidateTarget();
                    MarkPresence();
                    return false;
                }
            }
            else
            {
                lastTargetSphere = target;
            }

            // When SetupTargetReferences fails, targetLocation stays null and the call returns
            // false below.
            if (SetupTargetReferences(target.gameObject))
            {
                if (!CheckAndSetupReachableTarget(updatePath))
                {
                    Debug.LogError("AttackBase: Currently the closest target is not reachable!");
                    InvalidateTarget();
                }
            }

            MarkPresence();
        }

        findClosestTargetTimeOut -= Time.deltaTime;
        
        if(targetLocation == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stores the claimed location's position. Reachability is tested only when updatePath is set,
    /// and newTargetFound is raised either way.
    /// </summary>
    private bool CheckAndSetupReachableTarget(bool updatePath)
    {
        bool attackTargetReachable = false;
        targetLastPosition = targetLocation.Position;

        if (updatePath)
        {
            attackTargetReachable = !GridManager.IsLocationBlocked(targetLastPosition);
        }
        else
        {
            attackTargetReachable = true;
        }

        newTargetFound = true;

        return attackTargetReachable;
    }

    /// <summary>
    /// Returns true when an attack step ran this frame. Otherwise it returns true only when the
    /// enemy is not walking, after steering along the path.
    /// </summary>
    protected bool WalkOrAttack(float speed, bool runAnimations = true)
    {
        isAttacking = false;

        //Check if target is still valid:
        if (targetLocation == null || targetLocation.Owner == null || targetLocation.Attacker != this)
        {
            InvalidateTarget();
            return false;
        }

        //Attack target (check if in attack position):
        if ((attackTypes & (int)Globals.AttackType.Range) > 0)
        {
            // Grid presence is removed before AttackTarget and re-added afterwards, whatever the
            // outcome.
            UnMarkPresence();

            if (AttackTarget(targetLocation.Owner.transform.position))
            {
                MarkPresence();
                return true;
            }
            MarkPresence();
        }

        //Check if we are on same gride square
        if ((attackTypes & (int)Globals.AttackType.Melee) > 0 && GridManager.AreLocationsOnSameGridSquare(transform.position, targetLocation.Position))
        {
            UnMarkPresence();

            // A melee attack needs the same grid square plus DistanceAcceptable with this frame's
            // step length. Passing true to AttackTarget skips its attackRange check.
            if ((DistanceAcceptable(transform, targetLocation.Position, speed * Time.deltaTime, transform.position)
                && AttackTarget(targetLocation.Owner.transform.position, true)))
            {
                MarkPresence();
                return true;
            }
            MarkPresence();
        }

        // The path is updated only while one of the moving states is active.
        if (ownActions.TransitionManager.ActiveStateEquals(Assets.Scripts.Base.AnimationTransition.Transitions.Walking) || ownActions.TransitionManager.ActiveStateEquals(Assets.Scripts.Base.AnimationTransition.Transitions.Running) || ownActions.TransitionManager.ActiveStateEquals(Assets.Scripts.Base.AnimationTransition.Transitions.Rushing))
        {
            UpdatePathImproved(transform, speed, targetLocation.Owner.gameObject);
        }
        
        if(runAnimations)
        {
            ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Walking, false, true, walkSpeedFactor);
        }

        // The attack cooldown keeps counting down while walking.
        lastAttackTime -= Time.deltaTime;

        return !IsWalking;
    }

    /// <summary>
    /// Compares positions on the horizontal plane only. Example with timeBetweenAttacks 1 and
    /// fromAnimationStartToDamageDealt 0.5: when lastAttackTime reaches zero it is reset to 1 and a
    /// sequence starts. About 0.5 s later damage is applied if the target is within damageRange, or
    /// always in melee, and the sequence ends.
    /// </summary>
    private bool AttackTarget(Vector3 targetPos, bool overrideRange = false)
    {
        Vector3 flatTargetPosition = targetPos;
        Vector3 flatOwnPosition = transform.position;
        flatTargetPosition.y = 0f;
        flatOwnPosition.y = 0f;

        lastAttackTime -= Time.deltaTime;

        float targetDistanceSqr = (flatTargetPosition - flatOwnPosition).sqrMagnitude;
        bool rangeToTarget = targetDistanceSqr <= attackRange * attackRange;
        if (overrideRange)
        {
            rangeToTarget = true;
        }

        if (overrideRange || runningAttackSequence || rangeToTarget)
        {
            Vector3 toPosition = flatTargetPosition - flatOwnPosition;

            // LookRotation is skipped for a zero vector, so the rotation stays unchanged when both
            // positions coincide.
            if (toPosition != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(toPosition);
            }

            dealDamageOnZero -= Time.deltaTime;

            //Do Damage if time has been reached..
            if (runningAttackSequence && dealDamageOnZero <= 0)
            {
                if (targetDistanceSqr <= damageRange * damageRange || overrideRange)
                {
                    targetHealth.DoDamage(damage);
                }

                dealDamageOnZero = fromAnimationStartToDamageDealt;
                runningAttackSequence = false;

                //Make sure that we are in range after the damage was done..
                if (!rangeToTarget)
                {
                    isAttacking = false;
                    return false;
                }
            }

            if (lastAttackTime <= 0)
            {
                lastAttackTime = timeBetweenAttacks;
                
                //Attack property resetting..
                dealDamageOnZero = fromAnimationStartToDamageDealt;
                runningAttackSequence = true;

                if(targetLocation.AttackType == ActionBase.AttackLocation.RequireAttackType.Eating && eatSound != null && eatSound.Length > 0)
                {
                    eatSound[UnityEngine.Random.Range(0, eatSound.Length)].PlayClip();
                }

                if (targetLocation.AttackType == ActionBase.AttackLocation.RequireAttackType.Normal && attackSound != null && attackSound.Length > 0)
                {
                    attackSound[UnityEngine.Random.Range(0, attackSound.Length)].PlayClip();
                }
            }

            if (targetLocation.AttackType != ActionBase.AttackLocation.RequireAttackType.Eating)
            {
                // The enemy returns to Idle once 0.6 s of cooldown has passed with no sequence
                // running. With timeBetweenAttacks 1 that happens when lastAttackTime falls below
                // 0.4.
                if (!runningAttackSequence && timeBetweenAttacks - lastAttackTime > 0.6f)
                {
                    ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Idle, false, true);
                }
                else if(targetLocation.AttackType == ActionBase.AttackLocation.RequireAttackType.Normal)
                {
                    ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Attack, false, true);
                }
            }
            else
            {
                ownActions.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.Eating, false, true);
            }

            PlaySound();
            StopWalking();
            isAttacking = true;
            return true;
        }
        else
        {
            isAttacking = false;
        }

        return false;
    }

    /// <summary>
    /// Explicit IAttacker implementations that forward to the component's own transform and
    /// gameObject.
    /// </summary>
    Transform IAttacker.transform
    {
        get { return transform; }
    }

    GameObject IAttacker.gameObject
    {
        get { return gameObject; }
    }
}

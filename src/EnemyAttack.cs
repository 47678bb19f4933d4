/*
 * Runs one enemy's behaviour every frame. It holds still while paused, being born, stunned or
 * barred from acting. Otherwise it either walks into a door point of interest after its target
 * dies, or hunts targets and charges at near ones of chosen types. Update picks one branch per
 * frame, FindNewPath chooses the next goal and starts a search, and OnCompletedSearch adjusts a
 * charge once that search ends. The charge state (rushing, rushGoal, rushDirection, rushMissed and
 * the cooldown cRushTimeOut) is shared by these three methods. Door handling moves poiStatus from
 * EnRoute to Using to Complete and back to NotStarted, and Reset releases a door still held.
 */
using Assets.Scripts.Base;
using UnityEngine;

public class EnemyAttack : AttackBase
{
    /// <summary>
    /// Actual speed at which SetCorrectMovementType switches from the walking to the running
    /// animation; it is also the divisor for the running animation speed.
    /// </summary>
    public float walkSpeedToRunThreshold = 3;
    public float serachTimeout = 5;
    float cSearchTime;

    /// <summary>
    /// Compared squared against the target's distance, so the default 20 allows a charge when
    /// AttackerDistanceSqr is below 400.
    /// </summary>
    public float rushDistance = 20;
    public float rushSpeed = 5;
    /// <summary>
    /// Cooldown loaded into cRushTimeOut whenever a charge ends; Update counts it down, and a new
    /// charge needs it at or below zero.
    /// </summary>
    public float rushTimeOut = 5;
    /// <summary>
    /// Folded into the bitmask rushTargetTypes by Initialize; a target can be charged only if its
    /// TargetType shares a bit with that mask.
    /// </summary>
    public Globals.TargetType[] RushTargetTypes;
    public float rushStrength = 30;
    int rushTargetTypes;
    public bool rushing = false;
    /// <summary>
    /// Set on the first arrival at rushGoal without a hit; a second arrival while it is set ends
    /// the charge.
    /// </summary>
    public bool rushMissed = false;
    float cRushTimeOut = 0;
    float cRushSpeed = 0;
    public AnimationClip rushClip;
    public AnimationClip prepRushClip;
    /// <summary>
    /// Seconds the enemy holds still in the wind-up before charging, also used as the length of the
    /// PreRush transition.
    /// </summary>
    public float prepRushTimeout = 1f;
    float cPrepRushTimeOut = 0;
    /// <summary>
    /// Normalized when a charge starts; it extends rushGoal past the target and gives the push
    /// direction on a hit.
    /// </summary>
    Vector3 rushDirection = Vector3.zero;
    Vector3 rushGoal = Vector3.zero;
    public float targetFindTimeout = 1f;
    float cTargetFindTimeout = 0;

    public bool aimLessWalking = false;

    /// <summary>
    /// -1 means not yet captured, so only the first Initialize stores the configured TurnSpeed
    /// here, before TurnSpeed is raised to 10.
    /// </summary>
    float internalTurnSpeed = -1;
    [HideInInspector]
    public float walkSpeedAffectDuration;
    [HideInInspector]
    public AnimationTransition.Transitions stunAnimation;

    /// <summary>
    /// Door point taken after the target died; while it is non-null, Update runs the door states
    /// instead of hunting.
    /// </summary>
    ActionBase.POILocation location;
    Globals.POIStatus poiStatus = Globals.POIStatus.NotStarted;
    /// <summary>
    /// Makes EnRoute take its first decision even if the enemy is still walking.
    /// </summary>
    bool enRouteStarted = true;
    /// <summary>
    /// True for the first leg inside, toward ReferencePosition; false for the second leg, toward
    /// Position.
    /// </summary>
    bool walkInside = true;
    SpawnSystem spawnSystem;
    bool _waitingForSearchResult;
    /// <summary>
    /// Seconds spent waiting at the current waypoint; while positive, FindNewPath returns without
    /// choosing a goal.
    /// </summary>
    float waitedTime;
    bool wasTakingDamage;
    AnimationClipTime waitClipTime;

    public void SetSpawnSystem(SpawnSystem spawnsys)
    {
        spawnSystem = spawnsys;
    }



    public override void Reset()
    {
        base.Reset();
        // A door this enemy holds is freed for the others.
        if (location != null && location.User == gameObject)
            location.User = null;
        location = null;
        poiStatus = Globals.POIStatus.NotStarted;
        // Drops any wind-up, charge or cooldown and restores full speed, then takes the enemy off
        // the grid, undoing AddGameObjectToLocation in WalkingInsideHouse.
        cPrepRushTimeOut = 0;
        cRushSpeed = 0;
        rushGoal = Vector3.zero;
        cRushTimeOut = 0;
        rushDirection = Vector3.zero;
        rushing = false;
        walkSpeedFactor = 1;
        GridManager.Singleton.RemoveGameObjectFromGrid(gameObject);
    }

    public override void Initialize()
    {
        spawnSystemFoundTarget = false;
        InvalidateTarget();
        lastTargetSphere = null;
        if (internalTurnSpeed < 0)
        {
            internalTurnSpeed = TurnSpeed;
        }
        // Starts with a fast turn that Update lowers by 2.5 per second back to internalTurnSpeed;
        // with a stored speed of 4 that takes 2.4 seconds.
        TurnSpeed = 10;
        base.Initialize();
        if (rushClip != null)
        {
            ownActions.TransitionManager.AddTransition(
                new AnimationTransition(AnimationTransition.Transitions.Rushing, GetComponent<Animation>()[rushClip.name], 1f, 0.1f), false);
        }
        if (prepRushClip != null)
        {
            ownActions.TransitionManager.AddTransition(
                new AnimationTransition(AnimationTransition.Transitions.PreRush, GetComponent<Animation>()[prepRushClip.name], prepRushTimeout, 0.1f),
                false);
        }

        rushTargetTypes = Globals.SetupBits(RushTargetTypes);

        // Lets the base raise TryCrossWall with an obstacle, so the enemy retargets the obstacle's
        // owner.
        TryCrossWallEvent += TryCrossWall;
    }
    public void TryCrossWall(ActionBase.AttackLocation obstacle)
    {
        InvalidateTarget();
        // If the obstacle's owner cannot be set up as the target, the target stays invalid and
        // FindNewPath falls back to other goals.
        if (!SetupTargetReferences(obstacle.Owner.gameObject, obstacle))
        {
            InvalidateTarget();
        }
    }

    public override void TargetDeadEvent()
    {
        // Looks for the door nearest this enemy among the dead target's points; finding one
        // switches Update into door handling on the next frame.
        if (targetActions != null && targetActions.FindClosestPOIOfType(this.transform.position, Globals.POIType.Door, out location))
        {
            poiStatus = Globals.POIStatus.EnRoute;
            enRouteStarted = true;
        }
        lastTargetSphere = null;
        base.TargetDeadEvent();
    }

    void EnRoute()
    {

        // Decides where to go only when standing still or on the first call; while walking, it
        // just advances along the path.
        if (!IsWalking || enRouteStarted)
        {
            enRouteStarted = false;

            if (!(GridManager.AreLocationsOnSameGridSquare(transform.position, location.Position)))
            {
                // Not yet on the door's grid square, so a path is searched to it.
                SearchPath(transform.position, location.Position, null, false, false);
            }
            else if (!location.InUse)
            {
                // The door is free and this enemy is on its square, so it claims the door and
                // starts walking inside.
                location.User = gameObject;
                poiStatus = Globals.POIStatus.Using;
            }
            else
            {
                // The door is in use. A forced random goal skips the spawn system's target;
                // Random.Range(1, 2) on ints gives only 1, so an aimless step is one grid spacing.
                FindNewPath(true, 2);
            }
        }
        else
        {
            if (ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.Walking)
                || ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.Running))
            {
                // Moves only while the walk or run animation is active, so other animations keep
                // the enemy in place.
                UpdatePathImproved(transform, walkingSpeed * walkSpeedFactor, null);
            }
            SetCorrectMovementType();
        }
    }

    void SetCorrectMovementType()
    {
        if (wasTakingDamage)
        {
            // A frame with damage counts as no movement, so the animation drops to its 0.5 floor.
            lastUpdateActualSpeed = 0f;
        }
        if (rushing)
        {
            // Animation speed scales with actual speed over walking speed, never below 0.5;
            // walkingSpeed 2 at actual speed 1 with InternalSpeed 1 gives 0.5.
            float animationSpeed = Mathf.Max(0.5f, lastUpdateActualSpeed / walkingSpeed * InternalSpeed);
            ownActions.TransitionManager.TransitionToState(AnimationTransition.Transitions.Rushing, false, true, animationSpeed);
        }
        else
        {
            if (lastUpdateActualSpeed < walkSpeedToRunThreshold)
            {
                float animationSpeed = Mathf.Max(0.5f, lastUpdateActualSpeed / walkingSpeed * InternalSpeed);
                ownActions.TransitionManager.TransitionToState(AnimationTransition.Transitions.Walking, false, true, animationSpeed);
            }
            else
            {

                // Running speed is scaled against the threshold instead; actual speed 4 with
                // threshold 3 and InternalSpeed 1 gives about 1.33.
                float animationSpeed = Mathf.Max(0.5f, lastUpdateActualSpeed / walkSpeedToRunThreshold * InternalSpeed);
                ownActions.TransitionManager.TransitionToState(AnimationTransition.Transitions.Running, false, true, animationSpeed);
            }
        }
        wasTakingDamage = false;
    }



    bool reached;

    void WalkingInsideHouse()
    {
        // If the walking transition is refused, the enemy does not move this frame and tries again
        // on the next.
        if (!ownActions.TransitionManager.TransitionToState(AnimationTransition.Transitions.Walking, false, true, walkSpeedFactor))
        {
            return;
        }
        if (walkInside)
        {
            float distance = WalkInsidePOI(gameObject.transform, walkingSpeed * walkSpeedFactor, location.ReferencePosition);
            if (distance < Globals.EPSILON)
            {
                walkInside = false;
            }
        }
        else
        {
            float distance = WalkInsidePOI(gameObject.transform, walkingSpeed * walkSpeedFactor, location.Position);
            if (distance < Globals.EPSILON)
            {
                // Registers the enemy at its final spot inside, then Complete lets Update release
                // the door.
                GridManager.Singleton.AddGameObjectToLocation(transform.position, gameObject);
                poiStatus = Globals.POIStatus.Complete;
            }
        }
    }


    void Update()
    {
        // Each early return below skips every later step, so the ladder runs pause, birth, stun,
        // no actions, pending search, new target, door, hunting.
        if (JEEnginePause.SystemPaused)
        {
            StopWalking();
            UpdatePathImproved(transform, 0, null);
            PlaySound();
            return;
        }

        if (birthTimer > 0)
        {
            UpdatePathImproved(transform, 0, null);
            birthTimer -= Time.deltaTime;
            if (birthTimer <= 0)
            {
                // Fires once, on the frame the timer crosses zero.
                birthEnded.Trigger();
            }
            return;
        }

        if (usingRandomSound)
        {
            if (randomSoundTimer < 0)
            {
                if (activeRandomSound != null)
                {
                    activeRandomSound.StopClip();
                }
                // Random.Range with ints excludes the upper bound, so every index of randomSound
                // can be picked.
                activeRandomSound = randomSound[Random.Range(0, randomSound.Length)];
                activeRandomSound.PlayClip();
                randomSoundTimer = Random.Range(randomSoundFrequency.x, randomSoundFrequency.y);
            }
            else
            {
                randomSoundTimer -= Time.deltaTime;
            }
        }

        if (walkSpeedAffectDuration > 0)
        {
            walkSpeedAffectDuration -= Time.deltaTime;
            // A factor at or below zero means stunned: no movement, the stun animation is kept and
            // the frame ends.
            if (walkSpeedFactor <= 0)
            {
                wasTakingDamage = true;
                StopWalking();
                if (!ownActions.TransitionManager.ActiveStateEquals(stunAnimation))
                {
                    // The stun is started only when it isn't already active; otherwise it is just
                    // kept as the state.
                    ownActions.TransitionManager.TransitionToState(stunAnimation, true, true);
                }
                else
                {
                    ownActions.TransitionManager.TransitionToState(stunAnimation);
                }
                PlaySound();
                return;
            }
        }
        else
        {
            walkSpeedFactor = 1;
        }
        if (TurnSpeed > internalTurnSpeed)
        {
            TurnSpeed = Mathf.Max(internalTurnSpeed, TurnSpeed - Time.deltaTime * 2.5f);
        }
        if (!allowActions)
        {
            wasTakingDamage = true;
            StopWalking();
            PlaySound();
            return;
        }
        cTargetFindTimeout += Time.deltaTime;
        // While a path search is running, the enemy holds still; a finished search is handled
        // first.
        if (currentSearch != null)
        {
            if (CompletedSearch())
            {
                OnCompletedSearch();
            }
            else
            {
                UpdatePathImproved(transform, 0, null);
                PlaySound();
                return;
            }
        }

        if (newTargetFound)
        {
            FindNewPath();
            UpdatePathImproved(transform, 0, null);
            return;
        }
        if (location != null)
        {
            switch (poiStatus)
            {
                case Globals.POIStatus.EnRoute:
                    // Reset on every EnRoute frame, so the Using state always begins with the leg
                    // to ReferencePosition.
                    walkInside = true;
                    EnRoute();
                    break;

                case Globals.POIStatus.Using:
                    WalkingInsideHouse();
                    break;

                case Globals.POIStatus.Complete:
                    // Frees the door so other enemies can use it, and hunting resumes next frame.
                    location.User = null;
                    location = null;
                    poiStatus = Globals.POIStatus.NotStarted;
                    break;
            }
        }
        else
        {
            // The charge cooldown runs down on every hunting frame.
            cRushTimeOut -= Time.deltaTime;
            //check if close to target
            if (!rushing && !IsAttacking &&
                targetHealth != null && targetActions != null &&
                (targetActions.TargetType & rushTargetTypes) > 0 &&
                targetLocation.AttackerDistanceSqr < rushDistance * rushDistance &&
                cRushTimeOut <= 0)
            {
                // A charge needs a clear line from this enemy to the target position, taking both
                // heights into account.
                if (GridManager.LineOfSight(gameObject.transform.position, targetLocation.Position, gameObject.transform.position.y, targetLocation.Position.y, 50))
                {
                    rushing = true;
                    rushMissed = false;
                    rushGoal = targetLocation.Position;
                    rushDirection = targetLocation.Position - gameObject.transform.position;
                    rushDirection.Normalize();
                    // With rushing set, FindNewPath searches straight to rushGoal.
                    FindNewPath();
                    cPrepRushTimeOut = prepRushTimeout;
                    if (!ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.PreRush))
                    {
                        ownActions.TransitionManager.TransitionToState(
                            AnimationTransition.Transitions.PreRush, false, true
                     );
                    }
                }
            }

            // Wind-up: the PreRush animation plays and the enemy holds still until
            // cPrepRushTimeOut runs out, then the charge moves.
            if (cPrepRushTimeOut > 0)
            {
                ownActions.TransitionManager.TransitionToState(
                    AnimationTransition.Transitions.PreRush, false, true
                );
                cPrepRushTimeOut -= Time.deltaTime;
                PlaySound();
                UpdatePathImproved(transform, 0, null);
                return;
            }

            float theSpeed = walkingSpeed * walkSpeedFactor;
            if (rushing)
            {
                // A charge uses its own fixed speed, ignoring any slow from walkSpeedFactor.
                theSpeed = rushSpeed;
            }

            // No target found and not attacking: keep walking, or pick a new goal when idle.
            if (!FindClosestTarget(!rushing) && !IsAttacking)
            {
                //walk
                if (!IsWalking)
                {
                    FindNewPath();
                }
                else
                {
                    if (ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.Walking)
                        || ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.Running)
                        || (rushing && ownActions.TransitionManager.ActiveStateEquals(AnimationTransition.Transitions.Rushing))
                    )
                    {
                        UpdatePathImproved(transform, theSpeed, null);

                        SetCorrectMovementType();
                    }

                    GridSquare square;
                    if (targetLocation == null && !rushing && searchPath != null && searchPath.cPos < searchPath.pathPositions.Count)
                    {
                        // Checked only while following waypoints without a target and only when
                        // the current waypoint's square is occupied; a reached goal leads to the
                        // next waypoint.
                        if (GridManager.GetSquare(lastSetSearchPathPosition, out square) && square.IsOccupied)
                        {
                            if (CheckPathGoalReached())
                            {
                                FindNewPath();
                            }
                        }
                    }
                    if (IsWalking || rushing)
                    {
                        SetCorrectMovementType();
                    }
                    // On reaching rushGoal the charge first overshoots 5 units further along
                    // rushDirection; on the second arrival rushMissed is set, so the charge ends,
                    // the target is dropped and FindNewPath, with rushing now false, picks a
                    // normal goal.
                    if (rushing && GridManager.AreLocationsOnSameGridSquare(transform.position, rushGoal))
                    {
                        if (rushMissed)
                        {
                            rushing = false;
                            cRushTimeOut = rushTimeOut;
                            InvalidateTarget();
                        }
                        rushGoal += rushDirection * 5f;
                        FindNewPath();
                        rushMissed = true;
                    }
                }
            }
            else if (WalkOrAttack(theSpeed, !rushing))
            {
                //attack target
                if (!IsAttacking)
                {
                    SetCorrectMovementType();
                }
                if (rushing && IsAttacking && targetHealth != null && targetActions != null)
                {
                    // Hitting while charging pushes the target along the charge direction with
                    // rushStrength and starts the cooldown.
                    targetActions.OnPush(rushStrength, rushDirection);
                    rushing = false;
                    cRushTimeOut = rushTimeOut;
                }
                else if (rushing && GridManager.AreLocationsOnSameGridSquare(transform.position, rushGoal))
                {
                    if (rushMissed)
                    {
                        rushing = false;
                        cRushTimeOut = rushTimeOut;
                        InvalidateTarget();
                    }
                    rushGoal += rushDirection * 5f;
                    FindNewPath();
                    rushMissed = true;
                }
                else if (rushing)
                {
                    // Still charging, but neither attacking nor at the goal, so the charge is
                    // called off and the target is dropped.
                    rushing = false;
                    cRushTimeOut = rushTimeOut;
                    InvalidateTarget();
                }
                else if (!IsWalking && !IsAttacking)
                {
                    FindNewPath();
                }
            }
            else
            {
                SetCorrectMovementType();
            }
        }

        // While walking, sound is left to the movement code; otherwise it plays here.
        if (!IsWalking)
        {
            PlaySound();
        }
    }
    Vector3 lastSetSearchPathPosition;
    bool CheckPathGoalReached()
    {
        bool pathGoalWasReached = false;
        if (searchPath != null && searchPath.cPos < searchPath.pathPositions.Count)
        {
            // Once within acceptanceDistance of the waypoint, reached stays set, so drifting away
            // while waiting does not undo it.
            if (reached || Vector3.Distance(lastSetSearchPathPosition, transform.position) < searchPath.acceptanceDistance)
            {
                reached = true;
                GridSquare square;
                if (GridManager.GetSquare(this.transform.position, out square))
                {
                    SearchPathNode node = searchPath.pathPositions[searchPath.cPos];
                    // A waiting node holds the enemy until waitedTime passes
                    // waitAndloopAnimationFor, and returns false for every frame of the wait.
                    if (node.wait && node.waitAndloopAnimationFor > waitedTime)
                    {
                        // On the first wait frame one random wait animation is chosen; later
                        // frames keep its transition.
                        if (waitedTime <= 0)
                        {
                            waitClipTime = node.GetRandomWaitAnimation();
                            AnimationTransition.Transitions transType = AnimationTransition.Transitions.Idle;
                            if (waitClipTime != null)
                            {
                                // A wait animation with no clip or clip name is logged and
                                // replaced by Idle.
                                if (waitClipTime.clip == null || waitClipTime.clip.name == null)
                                {
                                    Debug.LogError("Incorrect animation setup at node " + node.gameObject.name);
                                    waitClipTime = null;
                                }
                            }
                            if (waitClipTime != null)
                            {
                                AddAnimationClipTime(waitClipTime, false);
                                transType = waitClipTime.transition;
                            }
                            else
                            {
                                // Records Idle so the later frames of the wait keep the same
                                // state.
                                waitClipTime = new AnimationClipTime();
                                waitClipTime.transition = AnimationTransition.Transitions.Idle;
                            }
                            ownActions.TransitionManager.TransitionToState(transType, true, true);
                        }
                        else
                        {
                            ownActions.TransitionManager.TransitionToState(waitClipTime.transition);
                        }
                        UpdatePathImproved(transform, 0, null);
                        StopWalking();

                        waitedTime += Time.deltaTime;
                        return false;
                    }
                    else
                    {
                        pathGoalWasReached = true;
                    }
                    // Cleared once the wait is over, so the next waypoint starts its own wait from
                    // zero.
                    waitedTime = 0;
                }
            }

        }
        return pathGoalWasReached;
    }


    // if the search is not random, it is always a single target search,
    // or a search by wether or not we will attack the target have to send wether or not we should attack
    void FindNewPath(bool forcedRandom = false, int length = 25)
    {
        // Picks a goal in priority order: the charge goal, the next waypoint, this enemy's own
        // attack slot on its target, the spawn system's target, an aimless step, and otherwise
        // idle.
        cTargetFindTimeout = 0;
        spawnSystemFoundTarget = false;
        ActionBase.AttackLocation newLocation;
        Vector3 goalPosition = new Vector3();
        ActionBase targetOwner = null;


        if (rushing)
        {
            goalPosition = rushGoal;
        }
        else if (!newTargetFound && searchPath != null && searchPath.cPos < searchPath.pathPositions.Count)
        {
            // A reached waypoint advances the path index, and passing the last one completes the
            // path.
            if (CheckPathGoalReached())
            {
                searchPath.cPos++;
                if (searchPath.cPos >= searchPath.pathPositions.Count)
                {
                    searchPath.PathCompleted();
                }
            }

            // Still waiting at a waypoint, so no new goal is chosen.
            if (waitedTime > 0)
            {
                return;
            }

            if (searchPath.cPos < searchPath.pathPositions.Count)
            {
                reached = false;
                goalPosition = lastSetSearchPathPosition = searchPath.pathPositions[searchPath.cPos].GetBestFreeLocation();
            }
            else
            {
                reached = false;
                return;
            }
        }
        else if (targetLocation != null && targetLocation.Owner != null && targetLocation.Attacker == this)
        {
            // Used only when the attack slot is held by this enemy.
            goalPosition = targetLocation.Position;
            targetOwner = targetLocation.Owner;
        }
        else if (!forcedRandom && spawnSystem != null && spawnSystem.HasTarget() && spawnSystem.GetActions().FindClosestAttackSpace(gameObject.transform.position, out newLocation))
        {
            // Marks that the goal comes from the spawn system's target, not from one this enemy
            // found.
            spawnSystemFoundTarget = true;
            goalPosition = newLocation.Position;
            targetOwner = spawnSystem.GetActions();
        }
        else if (aimLessWalking)
        {
            float degreesDiv = Random.Range(-120f, 120f);
            Quaternion look = transform.rotation;
            // Turns briefly by up to 120 degrees either way to take a forward vector, then
            // restores the facing. With the default length of 25, the step is 1 to 24 grid
            // spacings.
            transform.rotation *= Quaternion.Euler(0, degreesDiv, 0);
            goalPosition = transform.position + transform.forward * Globals.GridSpacing * Random.Range(1, length);
            transform.rotation = look;
        }
        else
        {
            // No goal applies, so the enemy idles and any new-target flag is cleared.
            ownActions.TransitionManager.TransitionToState(AnimationTransition.Transitions.Idle);
            newTargetFound = false;
            UpdatePathImproved(transform, 0, null);
            return;
        }
        newTargetFound = false;

        // Standing on a blocked square: the enemy moves to the first usable neighbour, tried in
        // the order X-1, Y-1, X+1, Y+1; if none is usable, it stays put.
        if (GridManager.IsLocationBlocked(transform.position))
        {
            GridSquare cSquare;
            GridManager.GetSquare(transform.position, out cSquare);
            Vector2 tryPos = new Vector2(cSquare.X - 1, cSquare.Y);

            if (IsExtraLocationOk(cSquare, tryPos))
            {
                transform.position = GridManager.GridPositionToWorldPosition(ref tryPos);
            }
            else
            {
                tryPos = new Vector2(cSquare.X, cSquare.Y - 1);
                if (IsExtraLocationOk(cSquare, tryPos))
                {
                    transform.position = GridManager.GridPositionToWorldPosition(ref tryPos);
                }
                else
                {
                    tryPos = new Vector2(cSquare.X + 1, cSquare.Y);
                    if (IsExtraLocationOk(cSquare, tryPos))
                    {
                        transform.position = GridManager.GridPositionToWorldPosition(ref tryPos);
                    }
                    else
                    {
                        tryPos = new Vector2(cSquare.X, cSquare.Y + 1);
                        if (IsExtraLocationOk(cSquare, tryPos))
                        {
                            transform.position = GridManager.GridPositionToWorldPosition(ref tryPos);
                        }
                    }
                }
            }
        }

        // The rushing flag goes along with the search, so charge searches may be handled
        // differently.
        SearchPath(transform.position, goalPosition, targetOwner, true, rushing);
    }

    bool IsExtraLocationOk(GridSquare cSquare, Vector2 tryPos)
    {
        GridSquare neightbourCheckSquare;
        if (GridManager.TryGetSquare(tryPos, out neightbourCheckSquare))
        {
            if (neightbourCheckSquare.IsWall || neightbourCheckSquare.IsOccupied)
            {
                return false;
            }
            if (respectWalls && cSquare.HasWallTo(neightbourCheckSquare))
            {
                return false;
            }
            return true;
        }
        return false;
    }


    public void OnCompletedSearch()
    {
        // After a charge search, the charge goal becomes the path's actual goal when they differ;
        // if that goal is the enemy's own square, the charge ends and the cooldown starts.
        if (rushing)
        {
            if (GridManager.AreLocationsOnSameGridSquare(GoalLocation, rushGoal) == false)
            {
                rushGoal = GoalLocation;
                if (GridManager.AreLocationsOnSameGridSquare(GoalLocation, transform.position))
                {
                    rushing = false;
                    cRushTimeOut = rushTimeOut;
                }
            }
        }
    }
}

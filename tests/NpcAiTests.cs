/*
 * Exercises the NPC behaviour code by stepping a Unity host frame by frame. It covers a state
 * machine of FSMState objects run by FSMSystem, two components built on it, and a component brain
 * (JENPCBase) that runs default actions in turn and switches to reactions when distance conditions
 * hold. The static helpers build game objects carrying just the components a test needs. Each test
 * then advances frames with Run or UnityHost.RunUntil and asserts on positions, velocities, the
 * current action, health and the grid lists in GridManager. UnityHost.Errors is read as a running
 * count that starts at zero in each test, so expected values climb with each rejected call.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own objects. Run comes from GameTest and advances the host a given number
/// of frames.
/// </summary>
public class NpcAiTests : GameTest
{
    // A state that records its entry and exit hooks, to watch FSMSystem call them.
    class Probe : FSMState
    {
        /// <summary>
        /// One list is shared by every probe in a test, so the test can assert the order of leave
        /// and enter calls across states.
        /// </summary>
        public List<string> log;
        public Probe(StateID id, List<string> log) { stateID = id; this.log = log; }
        public override void DoBeforeEntering() { log.Add("enter " + ID); }
        public override void DoBeforeLeaving() { log.Add("leave " + ID); }
        public override void Reason(GameObject player, GameObject npc) { }
        public override void Act(GameObject player, GameObject npc) { }
    }

    /// <summary>
    /// Gravity is off, so only the NPC's own driving changes its velocity and the x and z velocity
    /// checks are not disturbed by falling.
    /// </summary>
    static GameObject Body(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }

    /// <summary>
    /// A waypoint needs only a position, so a bare transform is returned.
    /// </summary>
    static Transform Point(Vector3 at)
    {
        var go = new GameObject("Waypoint");
        go.transform.position = at;
        return go.transform;
    }

    [Fact]
    public void StateMachineKeepsStatesByIdAndTransitions()
    {
        var log = new List<string>();
        var path = new Probe(StateID.FollowingPath, log);
        var chase = new Probe(StateID.ChasingPlayer, log);
        path.AddTransition(Transition.SawPlayer, StateID.ChasingPlayer);
        chase.AddTransition(Transition.LostPlayer, StateID.FollowingPath);
        var fsm = new FSMSystem();
        // The null state and the second ChasingPlayer state at the next lines but one are the two
        // rejected calls behind Errors == 2. The first accepted state becomes current without
        // DoBeforeEntering being called, which is why the log is still empty.
        fsm.AddState(null);
        fsm.AddState(path);
        fsm.AddState(chase);
        fsm.AddState(new Probe(StateID.ChasingPlayer, log));
        Assert.Equal(2, UnityHost.Errors);
        Assert.Same(path, fsm.CurrentState);
        Assert.Empty(log);

        // FollowingPath has no LostPlayer transition, so this is the third error and the current
        // state does not change.
        fsm.PerformTransition(Transition.LostPlayer);
        Assert.Equal(3, UnityHost.Errors);
        Assert.Same(path, fsm.CurrentState);
        fsm.PerformTransition(Transition.SawPlayer);
        Assert.Same(chase, fsm.CurrentState);
        Assert.Equal(StateID.ChasingPlayer, fsm.CurrentStateID);
        // A valid transition calls DoBeforeLeaving on the old state before DoBeforeEntering on the
        // new one.
        Assert.Equal(new[] { "leave FollowingPath", "enter ChasingPlayer" }, log);

        // The first delete finds the state; the second finds nothing and adds the fourth error.
        fsm.DeleteState(StateID.FollowingPath);
        fsm.DeleteState(StateID.FollowingPath);
        Assert.Equal(4, UnityHost.Errors);
    }

    [Fact]
    public void FSMExampleWalksItsPathChasesThePlayerItSeesAndGoesBack()
    {
        var player = new GameObject("Player");
        // The player starts 40 units off along -x, away from the path, which runs along z = 5.
        player.transform.position = new Vector3(-40f, 0f, 0f);
        player.AddComponent<SphereCollider>();
        var npc = Body("NPC", Vector3.zero);
        var example = npc.AddComponent<FSMExample>();
        example.player = player;
        example.path = new[] { Point(new Vector3(0f, 0f, 5f)), Point(new Vector3(5f, 0f, 5f)) };
        Rigidbody body = npc.GetComponent<Rigidbody>();

        Run(2);
        // The first waypoint lies straight ahead along +z, so after two frames nearly all of the
        // speed is along z.
        Assert.True(body.velocity.z > 9f);
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(5f, 0f, 5f)).magnitude < 1f, 200));
        // Reaching the second waypoint and then the first one again shows the path is walked on
        // after its last point.
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(0f, 0f, 5f)).magnitude < 1f, 200));

        // The player steps into its line of sight: the path state sees it and the chase begins.
        player.transform.position = npc.transform.position + npc.transform.forward * 8f;
        Run(2);
        // A dot product above 0.99 puts the velocity within about 8 degrees of the direction to
        // the player.
        Assert.True(Vector3.Dot(body.velocity.normalized, (player.transform.position - npc.transform.position).normalized) > 0.99f);

        player.transform.position = new Vector3(-40f, 0f, 0f);
        Run(2);
        // Moved back to (-40, 0, 0), the player is still chased: the chase state steers toward it
        // wherever it goes and does not end on its own.
        Assert.True(body.velocity.x < -9f);
        // LostPlayer is sent by hand, and the NPC then goes back to walking its path.
        example.SetTransition(Transition.LostPlayer);
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(5f, 0f, 5f)).magnitude < 1f, 300));
        Assert.Equal(0, UnityHost.Errors);
    }

    [Fact]
    public void FSMZombieRunsAtItsTargetAndAttacksOnTransition()
    {
        var target = new GameObject("Target");
        target.transform.position = new Vector3(0f, 0f, 20f);
        var npc = Body("Zombie", Vector3.zero);
        var zombie = npc.AddComponent<FSMZombie>();
        zombie.zombie = target;

        // The target is 20 units ahead along +z, so after ten frames the zombie has moved forward
        // and is running along z.
        Run(10);
        Assert.True(npc.transform.position.z > 1f);
        Assert.True(npc.GetComponent<Rigidbody>().velocity.z > 9f);
        zombie.SetTransition(Transition.ReachedPlayer);
        // The first ReachedPlayer is valid from the chase state. The repeat is sent from the
        // attack state, which has no such transition, and is the single error.
        zombie.SetTransition(Transition.ReachedPlayer);
        Assert.Equal(1, UnityHost.Errors);
        target.transform.position = new Vector3(20f, 0f, 0f);
        Run(2);
        // The attack state still steers toward the target, so moving the target to +x turns the
        // velocity onto x.
        Assert.True(npc.GetComponent<Rigidbody>().velocity.x > 9f);
        zombie.SetTransition(Transition.LostPlayer);
        // LostPlayer returns to the chase and ReachedPlayer is valid from there again, so the
        // error count stays at 1.
        zombie.SetTransition(Transition.ReachedPlayer);
        Assert.Equal(1, UnityHost.Errors);
    }

    // An NPC as a scene holds one: agent and obstacle, the NavMesh mover and the brain, listed on the grid as its type.
    static JENPCBase Npc(string name, Vector3 at, Globals.TargetType type)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<NavMeshObstacle>();
        var npc = go.AddComponent<JENPCBase>();
        npc.movementSystem = go.AddComponent<JENPCUnityNavMeshAgent>();
        npc.typeOfObject = type;
        return npc;
    }

    /// <summary>
    /// Setting min and max to the same time fixes the idle length. A probability of 100 always
    /// idles and 0 skips. asDefault false keeps the action out of the default list so it can serve
    /// as a reaction.
    /// </summary>
    static JENPCIdleAction Idle(JENPCBase npc, float probability, float time, bool asDefault = true)
    {
        var idle = npc.gameObject.AddComponent<JENPCIdleAction>();
        idle.idleProbability = probability;
        idle.minIdleTime = idle.maxIdleTime = time;
        if (asDefault) npc.defaultAction.Add(idle);
        return idle;
    }

    /// <summary>
    /// A reEvaluateTime of 0 makes the condition search again on every Evaluate. The distance test
    /// gives one condition 0.5 to see a held answer.
    /// </summary>
    static JENPCTargetDistanceCondition Within(JENPCBase npc, Globals.TargetType type, float distance, Globals.OperatorSize op, int count)
    {
        var condition = npc.gameObject.AddComponent<JENPCTargetDistanceCondition>();
        condition.targetGroup.Add(new Globals.TargetGroup { targetType = type });
        condition.distance = distance;
        condition.op = op;
        condition.nbrTargets = count;
        condition.reEvaluateTime = 0f;
        return condition;
    }

    /// <summary>
    /// With c2 left null, the group wraps a single condition.
    /// </summary>
    static JEConditionGroup Group(JENPCBase npc, JEConditionBase c1, Globals.OperatorGroup combination = Globals.OperatorGroup.And, JEConditionBase c2 = null)
    {
        var group = npc.gameObject.AddComponent<JEConditionGroup>();
        group.condition1 = c1;
        group.combination = combination;
        group.condition2 = c2;
        return group;
    }

    /// <summary>
    /// The holder is added to the NPC's conditions list, which is what the brain checks to start a
    /// reaction.
    /// </summary>
    static JEConditionHolder React(JENPCBase npc, JENPCAction reaction, JEConditionBase condition)
    {
        var holder = npc.gameObject.AddComponent<JEConditionHolder>();
        holder.group = Group(npc, condition);
        holder.reaction = reaction;
        npc.conditions.Add(holder);
        return holder;
    }

    static float Distance(Component a, Vector3 b) { return Vector3.Distance(a.transform.position, b); }

    [Fact]
    public void BrainRunsDefaultsInTurnAndReactsToItsConditions()
    {
        // The zombie has two 0.1 s defaults and a 0.2 s alarm that starts when more than 0 humans
        // are within 3 units. The human starts 10 units off, out of reach.
        var zombie = Npc("Zombie", Vector3.zero, Globals.TargetType.Zombie);
        var idleA = Idle(zombie, 100f, 0.1f);
        var idleB = Idle(zombie, 100f, 0.1f);
        var alarm = Idle(zombie, 100f, 0.2f, false);
        React(zombie, alarm, Within(zombie, Globals.TargetType.Human, 3f, Globals.OperatorSize.Larger, 0));
        var human = Npc("Human", new Vector3(0f, 0f, 10f), Globals.TargetType.Human);
        Idle(human, 100f, 100f);

        Run(1);
        // Zombies are listed in GridManager.Enemies and humans in GridManager.Human.
        Assert.Equal(zombie.gameObject, GridManager.Enemies[0].gameObject);
        Assert.Equal(human.gameObject, GridManager.Human[0].gameObject);
        var seen = new List<JENPCAction>();
        for (int i = 0; i < 25; i++)
        {
            Run(1);
            // Only changes of the current action are recorded, so each run of an action appears
            // once.
            if (seen.Count == 0 || seen[seen.Count - 1] != zombie.currentAction) seen.Add(zombie.currentAction);
        }
        // The defaults run in list order, turn after turn: A, B, A, B.
        Assert.Equal(new JENPCAction[] { idleA, idleB, idleA, idleB }, seen.GetRange(0, 4));

        // At 2 units the human is inside the 3-unit reach, so the alarm takes over within two
        // frames.
        human.transform.position = new Vector3(0f, 0f, 2f);
        Run(2);
        Assert.Same(alarm, zombie.currentAction);
        human.gameObject.SetActive(false);
        // Deactivating the human removes it from the grid at once, with no frame step needed.
        Assert.Equal(0, GridManager.Human.size);
        // With no human left, the alarm ends after its own time and is not started again, so a
        // default follows.
        Assert.True(UnityHost.RunUntil(() => zombie.currentAction != alarm, 20));
        Run(1);
        Assert.Contains(zombie.currentAction, new JENPCAction[] { idleA, idleB });
        // Switched on again, as a pool does, the human is back on the grid.
        human.gameObject.SetActive(true);
        Assert.Equal(1, GridManager.Human.size);
        Assert.Equal(human.gameObject, GridManager.Human[0].gameObject);
    }

    static JENPCBase Standing(string name, Vector3 at, Globals.TargetType type)
    {
        JENPCBase npc = Npc(name, at, type);
        Idle(npc, 100f, 100f);
        return npc;
    }

    [Fact]
    public void DistanceConditionsCountTheirTargetsAndGroupsJoinThem()
    {
        // Distances from the zombie are near 1, second 2, far 10, and the other zombie 1. Every
        // NPC stands idle, so none of them moves.
        var zombie = Standing("Zombie", Vector3.zero, Globals.TargetType.Zombie);
        var near = Standing("Near", new Vector3(1f, 0f, 0f), Globals.TargetType.Human);
        var second = Standing("Second", new Vector3(0f, 0f, 2f), Globals.TargetType.Human);
        var far = Standing("Far", new Vector3(10f, 0f, 0f), Globals.TargetType.Human);
        Standing("Other zombie", new Vector3(0f, 0f, 1f), Globals.TargetType.Zombie);
        var larger = Within(zombie, Globals.TargetType.Human, 3f, Globals.OperatorSize.Larger, 1);
        var equal = Within(zombie, Globals.TargetType.Human, 3f, Globals.OperatorSize.Equal, 2);
        equal.reEvaluateTime = 0.5f;
        var smaller = Within(zombie, Globals.TargetType.Human, 3f, Globals.OperatorSize.Smaller, 2);
        var zombies = Within(zombie, Globals.TargetType.Zombie, 3f, Globals.OperatorSize.Larger, 0);
        Run(1);

        // Two humans are within 3: 2 > 1 passes for larger, 2 == 2 passes for equal, and 2 < 2
        // fails for smaller.
        Assert.True(larger.Evaluate(zombie));
        Assert.True(equal.Evaluate(zombie));
        Assert.Equal(new[] { near.gameObject, second.gameObject }, equal.returnInfo.targets);
        Assert.False(smaller.Evaluate(zombie));

        // A third human comes near: the equal count holds its answer until its next scan.
        far.transform.position = new Vector3(0f, 0f, -1f);
        int frames = 0;
        // With far moved to 1 unit there are three humans in reach. Equal keeps its cached true
        // until its 0.5 s rescan. The window of 23 to 27 frames brackets the 25 frames the
        // assertions imply for 0.5 s.
        while (equal.Evaluate(zombie) && frames < 100) { Run(1); frames++; }
        Assert.InRange(frames, 23, 27);
        // Removing a counted target re-scans at once.
        near.gameObject.SetActive(false);
        // The new count is second and far, which makes 2, so equal is true again without waiting
        // for a rescan.
        Assert.True(equal.Evaluate(zombie));

        var both = Group(zombie, smaller, Globals.OperatorGroup.And, zombies);
        var either = Group(zombie, smaller, Globals.OperatorGroup.Or, zombies);
        var info = new JEReactionInfo();
        // Smaller rescans every call and sees 2, which is not below 2, so it is false. Zombies
        // sees the other zombie, so it is true. And gives false, Or gives true, and the Or group
        // collects the zombie into info.
        Assert.False(both.Evaluate(zombie, info));
        Assert.True(either.Evaluate(zombie, info));
        Assert.Contains(GameObject.Find("Other zombie"), info.targets);
        // The combined group joins both's own result with either's result: false Or true is true,
        // and false And true is false.
        both.combinedWithGroup = either;
        both.combinationWithGroup = Globals.OperatorGroup.Or;
        Assert.True(both.Evaluate(zombie, new JEReactionInfo()));
        both.combinationWithGroup = Globals.OperatorGroup.And;
        Assert.False(both.Evaluate(zombie, new JEReactionInfo()));
    }

    [Fact]
    public void IdleWaitsItsTimeOrPassesAndRoamWalksIntoAWeightedSphere()
    {
        var npc = Npc("NPC", Vector3.zero, Globals.TargetType.Zombie);
        // pass has probability 0, so it becomes current only for a moment before the next default.
        var pass = Idle(npc, 0f, 1f);
        var roam = npc.gameObject.AddComponent<JENPCRoamAction>();
        npc.defaultAction.Add(roam);
        var wait = Idle(npc, 100f, 0.3f);
        // The first sphere has radius 0 and lies far off at -50. The test expects roam never to
        // pick it and always to head into the radius-2 sphere at x = 10.
        foreach (var area in new[] { new { at = new Vector3(-50f, 0f, 0f), radius = 0f }, new { at = new Vector3(10f, 0f, 0f), radius = 2f } })
        {
            var sphere = new GameObject("Roam area").AddComponent<SphereCollider>();
            sphere.transform.position = area.at;
            sphere.radius = area.radius;
            roam.roamArea.Add(sphere);
        }

        Run(2);
        Assert.Same(roam, npc.currentAction);
        Assert.True(UnityHost.RunUntil(() => npc.currentAction == wait, 300));
        // 2.2 is the sphere radius plus a small margin for where the mover stops.
        Assert.True(Distance(npc, new Vector3(10f, 0f, 0f)) < 2.2f);
        int frames = 0;
        while (npc.currentAction == wait && frames < 100) { Run(1); frames++; }
        // The 0.3 s wait ends after 16 to 19 frames, and the pass idle comes next in the default
        // list.
        Assert.InRange(frames, 16, 19);
        Assert.Same(pass, npc.currentAction);

        // Made to wait again while it roams far off, it stops where it is.
        roam.roamArea[1].transform.position = new Vector3(10f, 0f, 40f);
        Assert.True(UnityHost.RunUntil(() => npc.currentAction == roam, 5));
        Run(10);
        React(npc, wait, Within(npc, Globals.TargetType.Human, 100f, Globals.OperatorSize.Larger, 0));
        // A human at the origin is well inside the 100-unit reach, so the wait reaction starts
        // within a few frames.
        Standing("Human", Vector3.zero, Globals.TargetType.Human);
        Assert.True(UnityHost.RunUntil(() => npc.currentAction == wait, 5));
        Vector3 stop = npc.transform.position;
        Run(10);
        // Once the wait is current, the NPC stays within 0.1 of where it stopped, so switching
        // action halts the mover.
        Assert.True(Distance(npc, stop) < 0.1f);
    }

    [Fact]
    public void FindTargetFollowsTheNearestTargetAndItsDrift()
    {
        var zombie = Npc("Zombie", Vector3.zero, Globals.TargetType.Zombie);
        var find = zombie.gameObject.AddComponent<JENPCFindTargetAction>();
        find.targetGroup.Add(new Globals.TargetGroup { targetType = Globals.TargetType.Human });
        find.followTarget = zombie.gameObject.AddComponent<JENPCFollowTargetAction>();
        find.followTarget.acceptanceDistance = 0.5f;
        zombie.defaultAction.Add(find);
        // With no human on the grid yet, it keeps looking.
        Run(3);
        // Near is 3 units off and far is 8, so the nearer human is the one expected to be
        // followed, toward +x.
        var near = Standing("Near", new Vector3(3f, 0f, 0f), Globals.TargetType.Human);
        Standing("Far", new Vector3(-8f, 0f, 0f), Globals.TargetType.Human);

        Run(10);
        Assert.True(zombie.transform.position.x > 0.3f);
        // The target moves off beyond reTargetDistance: the follower takes a new goal on it.
        near.transform.position = new Vector3(3f, 0f, 6f);
        // 0.6 is the acceptance distance of 0.5 plus a margin.
        Assert.True(UnityHost.RunUntil(() => Distance(zombie, near.transform.position) < 0.6f, 300));
        Assert.Equal(0, UnityHost.Errors);
    }

    [Fact]
    public void AttackHitsOncePerCycleWithinReachAndIsNotInterrupted()
    {
        var zombie = Standing("Zombie", Vector3.zero, Globals.TargetType.Zombie);
        var attack = zombie.gameObject.AddComponent<JENPCAttackTargetAction>();
        attack.timeUntilDamage = 0.2f;
        attack.attackCycle = 0.5f;
        // Both reactions hang on the same in-reach condition: the attack is added first and the
        // howl second.
        var inReach = Within(zombie, Globals.TargetType.Human, 1.5f, Globals.OperatorSize.Larger, 0);
        React(zombie, attack, inReach);
        var howl = Idle(zombie, 100f, 0.1f, false);
        React(zombie, howl, inReach);
        // The human is 0.8 units off, inside the 1.5 reach. With a damage modifier fixed at 1,
        // each hit takes 10 of its 30 health.
        var human = Standing("Human", new Vector3(0f, 0f, 0.8f), Globals.TargetType.Human);
        var health = human.gameObject.AddComponent<JEHealth>();
        health.maxHealth = 30f;
        health.defaultPart = human.gameObject.AddComponent<JEHealthPart>();
        health.defaultPart.damageModifierRange = new Vector2(1f, 1f);
        human.health = health;

        var seen = new List<JENPCAction>();
        Assert.True(UnityHost.RunUntil(() =>
        {
            if (seen.Count == 0 || seen[seen.Count - 1] != zombie.currentAction) seen.Add(zombie.currentAction);
            return health.currentHealth == 20f;
        }, 50));
        // The queued attack starts with its targets and runs on: no default runs in between.
        Assert.Equal(new JENPCAction[] { null, attack }, seen);
        for (int i = 0; i < 20; i++)
        {
            Run(1);
            Assert.Same(attack, zombie.currentAction);
        }
        // Over the 20 frames after the first hit, no second hit lands yet, so damage comes once
        // per attack cycle.
        Assert.Equal(20f, health.currentHealth);
        Assert.True(UnityHost.RunUntil(() => health.currentHealth == 10f, 20));
        Assert.True(UnityHost.RunUntil(() => !human.gameObject.activeSelf, 40));
        // The human is switched off once its health reaches zero. Only after that does the queued
        // howl run.
        Assert.True(UnityHost.RunUntil(() => zombie.currentAction == howl, 40));
        Run(20);
        Assert.Equal(0f, health.currentHealth);
    }

    [Fact]
    public void NavMeshMoverWalksToItsGoalAndReportsItOnce()
    {
        var walker = new GameObject("Walker");
        var agent = walker.AddComponent<NavMeshAgent>();
        var obstacle = walker.AddComponent<NavMeshObstacle>();
        var mover = walker.AddComponent<JENPCUnityNavMeshAgent>();
        int reached = 0, failed = 0;
        mover.GoalReachedEvent += () => reached++;
        mover.GoalNotReachedEvent += () => failed++;

        Run(3);
        Assert.Equal(0, reached + failed);
        // While idle, the mover keeps the NavMeshAgent off and the NavMeshObstacle on. SetGoal
        // swaps them and the goal being reached swaps them back.
        Assert.False(agent.enabled);
        Assert.True(obstacle.enabled);
        mover.SetGoal(new Vector3(5f, 0f, 0f));
        Assert.True(agent.enabled && !obstacle.enabled && mover.IsMoving());
        Run(10);
        // While moving, CurrentSpeed matches agent.speed to two decimal places.
        Assert.Equal(agent.speed, mover.CurrentSpeed(), 2);
        Assert.True(mover.GetDirection().x > 0f);
        Assert.True(UnityHost.RunUntil(() => reached == 1, 200));
        Run(5);
        // Five more frames after arrival leave reached at 1, so arrival is reported once.
        Assert.Equal(1, reached);
        Assert.Equal(0, failed);
        Assert.True(!agent.enabled && obstacle.enabled && !mover.IsMoving());
        Assert.Equal(0f, mover.CurrentSpeed());

        // A goal the agent refuses (it is switched off) is reported once, not again on the next frames.
        walker.SetActive(false);
        // With the object inactive the agent cannot take the goal. The failure is reported during
        // the SetGoal call itself.
        mover.SetGoal(new Vector3(-5f, 0f, 0f));
        Assert.Equal(1, failed);
        walker.SetActive(true);
        Run(5);
        Assert.Equal(1, failed);
        Assert.Equal(1, reached);
    }

    static JEHealthPart Part(JENPCBase npc, Globals.HitZones zone, float modifier)
    {
        var part = npc.gameObject.AddComponent<JEHealthPart>();
        part.zoneName = zone;
        // With min and max equal, the part's damage modifier is fixed.
        part.damageModifierRange = new Vector2(modifier, modifier);
        return part;
    }

    [Fact]
    public void HealthTakesEachHitThroughItsPartsAndSwitchesTheNpcOffAtDeath()
    {
        var human = Standing("Human", Vector3.zero, Globals.TargetType.Human);
        var health = human.gameObject.AddComponent<JEHealth>();
        // Max health is 50. The head part has its own 10 health and a helmet that is switched off
        // when that health runs out. Other hits use the default part at 0.5.
        health.maxHealth = 50f;
        human.health = health;
        var helmet = new GameObject("Helmet");
        helmet.transform.parent = human.transform;
        var head = Part(human, Globals.HitZones.Head, 1f);
        head.useLocalHealth = true;
        head.localHealth = 10f;
        head.damageCollider = helmet.AddComponent<SphereCollider>();
        head.simpleDisableOnDestroyed = helmet;
        // A part whose condition fails (no zombie near) leaves the hit as it is.
        var guarded = Part(human, Globals.HitZones.Torso, 0f);
        guarded.condition = human.gameObject.AddComponent<JEConditionHolder>();
        guarded.condition.group = Group(human, Within(human, Globals.TargetType.Zombie, 3f, Globals.OperatorSize.Larger, 0));
        health.parts = new[] { head, guarded };
        health.defaultPart = Part(human, Globals.HitZones.NotSpecific, 0.5f);
        // One frame lets the health components start before damage is dealt.
        Run(1);

        health.DoDamage(new JEDamage { amount = 30f }, null, Globals.HitZones.Head);
        health.DoDamage(new JEDamage { amount = 30f }, null, Globals.HitZones.Torso);
        Run(1);
        // The expected 25 fits the head taking 10, its local health, and the torso hit falling to
        // the default part at 0.5, which is 15, since the guarded part's condition fails.
        Assert.Equal(25f, health.currentHealth);
        Assert.False(helmet.activeSelf);
        Assert.False(head.damageCollider.enabled);
        Assert.True(human.gameObject.activeSelf);

        health.DoDamage(new JEDamage { amount = 60f }, head.damageCollider, Globals.HitZones.Head);
        Run(2);
        // The -5 fits 60 halved by the default part once the head is spent. Health is allowed to
        // go below zero.
        Assert.Equal(-5f, health.currentHealth);
        Assert.False(human.gameObject.activeSelf);
        // At death the NPC object is switched off and removed from the grid.
        Assert.Equal(0, GridManager.Human.size);
    }
}

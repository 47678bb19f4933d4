/*
 * Exercises zombie and survivor behaviour frame by frame on a board assembled the way a defence
 * level assembles it. The abstract base builds the board, the units with their clips, and inert
 * prefabs, and it advances frames through UnityHost. Each frame steps the host once. If a grid
 * manager exists, the frame then blocks until its path search worker has no queued tasks and its
 * thread is waiting or stopped. All but the last test call Board first, then build units, then
 * drive frames with Run or RunUntil and check positions, health, playing clips and the host's
 * exception count.
 */
using System.Linq;
using Assets.Scripts.Base;
using UnityEngine;
using Xunit;

// The defence scene's parts, built as a level builds them, for the units and combat tests.
public abstract class UnitsTestBase : GameTest
{
    GameObject prefabs;

    protected UnitsTestBase()
    {
        // Fixing the seed makes the units' random draws, such as wander choices, repeat from run
        // to run, so frame counts and ranges in the tests stay stable.
        Random.seed = 7;
    }

    // The path searches finish on the worker thread in real time, within a frame of a running game;
    // here frames run faster than that, so each frame waits for the worker to be idle.
    protected static new void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            Frame();
        // Only exceptions are checked here; logged errors are counted apart in UnityHost.Errors,
        // which a test must assert itself.
        Assert.Equal(0, UnityHost.Exceptions);
    }

    protected static bool RunUntil(System.Func<bool> condition, int maxFrames)
    {
        // The condition is tested before every frame, so a condition already true costs no frames.
        // The return value re-tests it after the loop, so false means it failed within maxFrames.
        // Unlike Run, this does not assert the exception count.
        for (int i = 0; i < maxFrames && !condition(); i++)
            Frame();
        return condition();
    }

    static void Frame()
    {
        UnityHost.Step(1);
        // Nothing to wait for when no grid manager has been created, as in a test that never
        // builds a board.
        if (GridManager.Singleton == null)
            return;
        var worker = GridManager.Singleton._searchWorker;
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // The worker's queue and thread are private fields read by reflection; a renamed field
        // makes GetField return null and this line throw.
        var waiting = (System.Collections.ICollection)worker.GetType().GetField("waitingTasks", flags).GetValue(worker);
        var thread = (System.Threading.Thread)worker.GetType().GetField("_thread", flags).GetValue(worker);
        // The loop keeps yielding while tasks are queued or while the thread state has neither the
        // WaitSleepJoin nor the Stopped bit. For example, a thread that is Running has state value
        // 0, so the masked test is 0 and the loop continues.
        while (waiting.Count > 0 || (thread.ThreadState & (System.Threading.ThreadState.WaitSleepJoin | System.Threading.ThreadState.Stopped)) == 0)
            System.Threading.Thread.Yield();
    }

    // The board as a defence level has it: the tile grid, the recycle pools and the crowd simulator
    // set up as the level loader sets it.
    protected static void Board()
    {
        var board = new GameObject("Board");
        board.AddComponent<JERecyclePoolManager>();
        board.AddComponent<TileSelector>();
        // The crowd simulator is a singleton that must exist before agents are added, so it is
        // created and configured before any unit is built.
        RVO.Simulator.Create();
        RVO.Simulator.Instance.setTimeStep(0.25f);
        RVO.Simulator.Instance.setAgentDefaults(15f, 10, 10f, 10f, 1.5f, 2f, new RVO.Vector2(0f, 0f));
    }

    // A prefab: kept under an inactive holder, so only its copies run.
    protected GameObject Prefab(string name)
    {
        // The holder is made once per test instance and shared by every Prefab call. Its inactive
        // state makes all children inactive in the hierarchy.
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
        }
        var go = new GameObject(name);
        go.transform.parent = prefabs.transform;
        return go;
    }

    protected static AnimationClip Clip(Animation anim, string name, float length = 1f)
    {
        // Clips are empty apart from name and length; the length, one second by default, is what
        // timing-based code reads.
        var clip = new AnimationClip { name = name, length = length };
        anim.AddClip(clip, name);
        return clip;
    }

    protected static AttackBase.AnimationClipTime ClipTime(Animation anim, AnimationTransition.Transitions transition, string name)
    {
        // Each transition entry uses a fresh clip of the given name and a time of 1.
        return new AttackBase.AnimationClipTime { transition = transition, clip = Clip(anim, name), time = 1f };
    }

    /// <summary>
    /// With no targets passed, TargetTypes becomes an empty array. Idle and Running go through
    /// animationTypes, while the walk, attack and eat clips are set on their own fields.
    /// </summary>
    protected static EnemyAttack Zombie(GameObject z, params Globals.TargetType[] targets)
    {
        var anim = z.AddComponent<Animation>();
        z.AddComponent<ActionBase>();
        z.AddComponent<HealthBase>();
        var attack = z.AddComponent<EnemyAttack>();
        attack.TargetTypes = targets;
        attack.AttackTypes = new[] { Globals.AttackType.Melee };
        attack.animationTypes.Add(ClipTime(anim, AnimationTransition.Transitions.Idle, "idle"));
        attack.animationTypes.Add(ClipTime(anim, AnimationTransition.Transitions.Running, "run"));
        attack.walkClip = Clip(anim, "walk");
        attack.attackClip = Clip(anim, "attack");
        attack.attackClipEating = Clip(anim, "eat");
        return attack;
    }

    protected static EnemyAttack Zombie(Vector3 position, params Globals.TargetType[] targets)
    {
        var z = new GameObject("Zombie");
        z.transform.position = position;
        return Zombie(z, targets);
    }

    // A survivor that stands where it is put: it sees no enemy and idles.
    protected static HumanBase Survivor(Vector3 position)
    {
        var h = new GameObject("Survivor");
        h.transform.position = position;
        var anim = h.AddComponent<Animation>();
        h.AddComponent<HumanActions>();
        h.AddComponent<HealthBase>();
        var human = h.AddComponent<HumanBase>();
        human.idleClip = Clip(anim, "idle");
        human.walkClip = Clip(anim, "walk");
        human.runClip = Clip(anim, "run");
        human.outOfBreathClip = Clip(anim, "breath");
        human.fallClip = Clip(anim, "fall");
        human.sightRange = 0f;
        human.maxIdleTime = 1000f;
        return human;
    }

    protected static float Flat(Vector3 a, Vector3 b)
    {
        // Vector3 is a struct, so zeroing y changes only these copies, not the caller's values.
        // For example, (3, 2, 4) and (0, 5, 0) give 5.
        a.y = b.y = 0f;
        return Vector3.Distance(a, b);
    }
}

public class UnitsTests : UnitsTestBase
{
    [Fact]
    public void ZombieWalksToASurvivorsSpotAndBitesAfterTheAnimationDelay()
    {
        Board();
        var survivor = Survivor(new Vector3(9f, 0f, 0f));
        var zombie = Zombie(Vector3.zero, Globals.TargetType.Human);
        zombie.damage = 7f;
        zombie.fromAnimationStartToDamageDealt = 0.5f;
        var health = survivor.GetComponent<HealthBase>();
        // Walking from the origin to a spot near x = 9 takes many frames, so the limit is
        // generous.
        Assert.True(RunUntil(() => zombie.IsAttacking, 1000));
        float attackStart = Time.time;
        Assert.True(RunUntil(() => health.CurrentHealth < 100f, 100));
        // The bite lands about fromAnimationStartToDamageDealt (0.5 s) after the attack starts.
        // The bounds allow for frame-sized steps on either side.
        Assert.InRange(Time.time - attackStart, 0.48f, 0.56f);
        // The survivor starts at 100, so one bite of 7 leaves 93.
        Assert.Equal(93f, health.CurrentHealth);
        var spots = survivor.GetComponent<HumanActions>().attackLocations;
        // The survivor offers eight attack spots, and the one claimed by this zombie lies on the
        // zombie's own grid square.
        Assert.Equal(8, spots.Count);
        Assert.Contains(spots, s => s.Attacker == (IAttacker)zombie && GridManager.AreLocationsOnSameGridSquare(s.Position, zombie.transform.position));
        Assert.True(zombie.GetComponent<Animation>().IsPlaying("attack"));
        // Overkill damage; within three frames the survivor is deactivated and the zombie drops
        // out of its attack.
        health.DoDamage(1000f);
        Run(3);
        Assert.False(survivor.gameObject.activeSelf);
        Assert.False(zombie.IsAttacking);
        Assert.Equal(0, UnityHost.Exceptions + UnityHost.Errors);
    }

    // A target whose reference gives health but no actions offers no attack space: it is passed over.
    [Fact]
    public void ZombiePassesOverATargetWithHealthButNoActions()
    {
        Board();
        var survivor = Survivor(new Vector3(9f, 0f, 0f));
        var reference = new GameObject("Reference").AddComponent<ReferenceBase>();
        reference.transform.parent = survivor.transform;
        reference.actionHolder = new GameObject("NoActions");
        reference.healthHolder = survivor.gameObject;
        var zombie = Zombie(Vector3.zero, Globals.TargetType.Human);
        // Sixty frames is enough for an attack in the first test's setup to begin walking, yet the
        // zombie never starts one here.
        Run(60);
        Assert.False(zombie.IsAttacking);
    }

    [Fact]
    public void ZombieRushesFromItsRushDistanceAndPushesTheSurvivorOver()
    {
        Board();
        var survivor = Survivor(new Vector3(10.5f, 0f, 0f));
        survivor.maxStamina = 20f;
        var zombie = Zombie(Vector3.zero, Globals.TargetType.Human);
        var anim = zombie.GetComponent<Animation>();
        zombie.RushTargetTypes = new[] { Globals.TargetType.Human };
        zombie.rushDistance = 6f;
        zombie.rushClip = Clip(anim, "rush");
        zombie.prepRushClip = Clip(anim, "preRush");
        Assert.True(RunUntil(() => zombie.rushing, 1000));
        // Distance is measured flat from x = 9, the first test's bite spot, not from the survivor
        // at 10.5. The rush must begin between 4.5 and the rushDistance of 6.
        float spot = Flat(zombie.transform.position, new Vector3(9f, 0f, 0f));
        Assert.InRange(spot, 4.5f, 6f);
        Assert.True(anim.IsPlaying("preRush"));
        Assert.True(RunUntil(() => survivor.GetComponent<Animation>().IsPlaying("fall"), 500));
        // The push drains the survivor's stamina of 20 to zero or below, which plays the fall
        // clip.
        Assert.True(survivor.CurrentStamina <= 0f);
        Assert.False(zombie.rushing);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void ZombieStandsWhilePausedAndWhileStunned()
    {
        Board();
        Survivor(new Vector3(10.5f, 0f, 0f));
        var zombie = Zombie(Vector3.zero, Globals.TargetType.Human);
        zombie.shakeOnWalk = true;
        zombie.animationTypes.Add(ClipTime(zombie.GetComponent<Animation>(), AnimationTransition.Transitions.Stun, "stun"));
        Assert.True(RunUntil(() => zombie.transform.position.x > 3f, 1000));
        // Two frames settle movement already under way, so the snapshot taken after them must hold
        // through twenty paused frames.
        JEEnginePause.SystemPaused = true;
        Run(2);
        Vector3 held = zombie.transform.position;
        Run(20);
        Assert.Equal(held, zombie.transform.position);
        JEEnginePause.SystemPaused = false;
        // A walk speed factor of 0 for half a second, with the Stun transition, freezes the zombie
        // and plays the stun clip. The 80 frames afterwards let it walk on past the held x.
        zombie.walkSpeedFactor = 0f;
        zombie.walkSpeedAffectDuration = 0.5f;
        zombie.stunAnimation = AnimationTransition.Transitions.Stun;
        Run(2);
        held = zombie.transform.position;
        Run(20);
        Assert.Equal(held, zombie.transform.position);
        Assert.True(zombie.GetComponent<Animation>().IsPlaying("stun"));
        Run(80);
        Assert.True(zombie.transform.position.x > held.x);
    }

    [Fact]
    public void SurvivorShootsTheNearestZombieInRangeOnItsReloadTimer()
    {
        Board();
        var near = Zombie(new Vector3(6f, 0f, 0f));
        // Only the near zombie has a collider for the trigger bullet to hit; the far one at x = -9
        // must end untouched at 100.
        near.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        var far = Zombie(new Vector3(-9f, 0f, 0f));
        var bullet = Prefab("Bullet");
        bullet.AddComponent<Projectile>().Speed = 30f;
        bullet.AddComponent<SphereCollider>().radius = 0.1f;
        bullet.GetComponent<SphereCollider>().isTrigger = true;
        var survivor = Survivor(Vector3.zero);
        var anim = survivor.GetComponent<Animation>();
        var gun = survivor.gameObject.AddComponent<HumanAttack>();
        gun.TargetTypes = new[] { Globals.TargetType.Zombie };
        gun.attackClip = Clip(anim, "shoot");
        gun.aimClip = Clip(anim, "aim");
        gun.projectile = bullet;
        gun.hitChance = 1f;
        gun.damage = 20f;
        gun.reloadTime = 1f;
        gun.turnSpeed = 10f;
        gun.turretBall = survivor.transform;
        gun.muzzlePosition = new GameObject("Muzzle").transform;
        gun.muzzlePosition.parent = survivor.transform;
        var health = near.GetComponent<HealthBase>();
        Assert.True(RunUntil(() => health.CurrentHealth < 100f, 300));
        // With hitChance 1, one 20-damage shot takes the near zombie from 100 to 80.
        Assert.Equal(80f, health.CurrentHealth);
        float first = Time.time;
        Assert.True(RunUntil(() => health.CurrentHealth < 80f, 100));
        // The second hit follows the first by the reloadTime of 1 s, within a frame's slack.
        Assert.InRange(Time.time - first, 0.96f, 1.04f);
        Assert.Equal(100f, far.GetComponent<HealthBase>().CurrentHealth);
        Assert.True(anim.IsPlaying("shoot") || anim.IsPlaying("aim"));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void SurvivorFleesAZombieInSightUntilOutOfBreath()
    {
        Board();
        Zombie(new Vector3(3f, 0f, 0f));
        var survivor = Survivor(Vector3.zero);
        survivor.sightRange = 10f;
        // A stamina of 1 runs out quickly, so the flight ends in the breath clip within 300
        // frames. By then the survivor is more than 3.2 from the zombie's start, having begun 3
        // away.
        survivor.maxStamina = 1f;
        survivor.TurnSpeed = 10f;
        var anim = survivor.GetComponent<Animation>();
        Assert.True(RunUntil(() => anim.IsPlaying("run"), 100));
        Assert.True(RunUntil(() => anim.IsPlaying("breath"), 300));
        Assert.True(Flat(survivor.transform.position, new Vector3(3f, 0f, 0f)) > 3.2f);
        Assert.True(survivor.CurrentStamina <= 0f);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void SurvivorWandersUntilSentToAPositionItThenHolds()
    {
        Board();
        var survivor = Survivor(Vector3.zero);
        // A short idle time makes the survivor leave its starting square on its own before it is
        // sent anywhere.
        survivor.maxIdleTime = 0.2f;
        Assert.True(RunUntil(() => !GridManager.AreLocationsOnSameGridSquare(survivor.transform.position, Vector3.zero), 500));
        Assert.True(survivor.GetComponent<HumanActions>().GoToPosition(new Vector3(6f, 0f, 3f)));
        // GoToPosition both accepts the spot and sets HoldTargetPosition, which keeps the survivor
        // on the target square instead of wandering from it.
        Assert.True(survivor.HoldTargetPosition);
        Run(300);
        Assert.True(GridManager.AreLocationsOnSameGridSquare(survivor.transform.position, new Vector3(6f, 0f, 3f)));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    // A body whose actions sit on a holder child: the death turns the holder off and the body plays
    // its death clip and stays.
    [Fact]
    public void ZoneHitsAreTakenOnceAFrameAndADeathPlaysItsTypesClipAndRegistersOnce()
    {
        Board();
        var body = new GameObject("Body");
        var anim = body.AddComponent<Animation>();
        var zones = body.AddComponent<HumanHealthZones>();
        for (int i = 0; i < 6; i++)
        {
            zones.healthZone[i] = new GameObject("Zone" + i);
            zones.healthZone[i].transform.parent = body.transform;
            zones.damageFactor[i] = 1f;
        }
        // The head zone doubles damage, and only that zone has a hit clip and a stun time.
        zones.damageFactor[0] = 2f;
        zones.animationsOnZone[0] = Clip(anim, "hitHead", 0.5f);
        zones.stunTimeOnAnimationsOnZone[0] = 0.4f;
        zones.extraAnimations.Add(new HumanHealthZones.ExtraAnimations { isDeathClip = true, deathType = Globals.DeathType.HeadShot, clip = Clip(anim, "dieHeadShot", 0.6f) });
        var holder = new GameObject("Actions");
        holder.transform.parent = body.transform;
        var actions = holder.AddComponent<ActionBase>();
        int completed = 0;
        actions.OnDeathCompleteEvent += () => completed++;
        var health = body.AddComponent<HealthBase>();
        health.healthZoneScriptObject = body;
        health.actionHolder = holder;
        Run(1);
        // Both hits are applied within one frame; health is unchanged until the next Run and then
        // reads 60.
        for (int i = 0; i < 2; i++)
        {
            var hit = health.GetHealthDamageZone(zones.healthZone[0]);
            hit.Damage = 10f;
            health.DoDamage(hit);
        }
        Assert.Equal(100f, health.CurrentHealth);
        Run(1);
        Assert.Equal(60f, health.CurrentHealth);
        Assert.True(anim.IsPlaying("hitHead"));
        Run(40);
        var kill = health.GetHealthDamageZone(zones.healthZone[0]);
        kill.Damage = 50f;
        // CarryDeath picks the HeadShot type, which is both recorded in the death descriptor and
        // matched against the extraAnimations death clip.
        kill.CarryDeath = Globals.DeathType.HeadShot;
        health.DoDamage(kill);
        Run(1);
        Assert.True(health.IsDead);
        Assert.False(holder.activeSelf);
        // The descriptor list is static and is read right after death; the later check proves that
        // extra frames add no second entry.
        Assert.Single(GlobalStatistics.AllDeathDescriptors);
        Assert.Equal(Globals.DeathType.HeadShot, GlobalStatistics.AllDeathDescriptors[0]._dt);
        Run(10);
        Assert.True(anim.IsPlaying("dieHeadShot"));
        // The 0.6 s death clip is still playing after eleven frames, so the completion event has
        // not fired. It fires once by the next forty frames and never again.
        Assert.Equal(0, completed);
        Run(40);
        Assert.Equal(1, completed);
        Run(40);
        Assert.Equal(1, completed);
        Assert.False(health.enabled);
        Assert.Single(GlobalStatistics.AllDeathDescriptors);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    // A neutral record has no death clip, so the death completes at once; zones work on a body
    // without any actions.
    [Fact]
    public void DeathWithoutAClipCompletesOnceAndZonesWorkWithoutActions()
    {
        var unit = new GameObject("Unit");
        var holder = new GameObject("Actions");
        holder.transform.parent = unit.transform;
        var actions = holder.AddComponent<ActionBase>();
        int completed = 0;
        actions.OnDeathCompleteEvent += () => completed++;
        var health = unit.AddComponent<HealthBase>();
        health.actionHolder = holder;
        var body = new GameObject("Body");
        var zones = body.AddComponent<HumanHealthZones>();
        for (int i = 0; i < 6; i++)
        {
            zones.healthZone[i] = new GameObject("Zone" + i);
            zones.damageFactor[i] = 1f;
        }
        var zoned = body.AddComponent<HealthBase>();
        zoned.healthZoneScriptObject = body;
        Run(1);
        // Without a zone, the damage applies as given; 200 kills the unit outright from 100.
        var hit = health.GetHealthDamageZone();
        hit.Damage = 200f;
        health.DoDamage(hit);
        var shot = zoned.GetHealthDamageZone(zones.healthZone[0]);
        shot.Damage = 10f;
        zoned.DoDamage(shot);
        Run(3);
        // With no death clip, completion fires within the three frames and only once, and the
        // health component disables itself.
        Assert.Equal(1, completed);
        Assert.False(health.enabled);
        // The zoned body has no actions holder, yet a factor-1 hit of 10 still takes it from 100
        // to 90.
        Assert.Equal(90f, zoned.CurrentHealth);
    }
}

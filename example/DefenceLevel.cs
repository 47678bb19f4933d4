// The defence level of the start: a board, a house with a turret, a survivor with a gun and a spawner
// sending zombies at the house, built as the level's scene would hold them (prefabs under an inactive holder).
using System.Linq;
using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// Builds the defence scene in code: Build makes an inactive holder for templates, the board and
/// the crowd simulator, then a house with a turret, an armed survivor and a spawner whose template
/// is a zombie kept under that holder. Prefab, Projectile, Clip and Zombie are helpers that Build
/// calls while it fills in components. Board, Zombie and Step are also used by the sniper level and
/// the start. The public fields keep the spawner, house and survivor so the summary can read them
/// after the frames have run.
/// </summary>
static class DefenceLevel
{
    public static SpawnSystem spawner;
    public static HealthBase house, survivor;
    /// <summary>
    /// Holder for templates, set inactive in Build, so anything parented under it stays inactive in
    /// the hierarchy instead of running as a live scene object.
    /// </summary>
    static GameObject prefabs;

    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        // Needs Build to have created prefabs first; before that, prefabs is null and this line
        // throws.
        go.transform.parent = prefabs.transform;
        return go;
    }

    internal static AnimationClip Clip(Animation anim, string name)
    {
        // Each clip is empty with a length of 1 and is added to the Animation under the same name,
        // so it can be found by name and also stored through the returned reference.
        var clip = new AnimationClip { name = name, length = 1f };
        anim.AddClip(clip, name);
        return clip;
    }

    static GameObject Projectile(string name)
    {
        var bullet = Prefab(name);
        bullet.AddComponent<Projectile>().Speed = 30f;
        return bullet;
    }

    // The board as a level holds it: the tile grid and the recycle pools.
    internal static void Board()
    {
        var board = new GameObject("Board");
        board.AddComponent<JERecyclePoolManager>();
        board.AddComponent<TileSelector>();
    }

    // A zombie on the object: animation, actions, health and a melee attack on the given targets.
    internal static EnemyAttack Zombie(GameObject zombie, Globals.TargetType target)
    {
        var zanim = zombie.AddComponent<Animation>();
        zombie.AddComponent<ActionBase>();
        zombie.AddComponent<HealthBase>();
        var attack = zombie.AddComponent<EnemyAttack>();
        attack.TargetTypes = new[] { target };
        attack.AttackTypes = new[] { Globals.AttackType.Melee };
        attack.animationTypes.Add(new AttackBase.AnimationClipTime { transition = AnimationTransition.Transitions.Idle, clip = Clip(zanim, "idle"), time = 1f });
        attack.animationTypes.Add(new AttackBase.AnimationClipTime { transition = AnimationTransition.Transitions.Running, clip = Clip(zanim, "run"), time = 1f });
        attack.walkClip = Clip(zanim, "walk");
        attack.attackClip = Clip(zanim, "attack");
        attack.attackClipEating = Clip(zanim, "eat");
        return attack;
    }

    // The path searches run on the grid's worker thread in real time: each frame gives it a moment.
    internal static void Step(int frames)
    {
        // For example, Step(1500) advances 1500 frames and, with a sleep of at least 1 ms after
        // each, lets at least 1.5 s of real time pass.
        for (int i = 0; i < frames; i++) { UnityHost.Step(); System.Threading.Thread.Sleep(1); }
    }

    public static void Build()
    {
        prefabs = new GameObject("Prefabs");
        // Made inactive before any template is parented under it, so Prefab children never start
        // as active objects.
        prefabs.SetActive(false);
        Board();
        // The crowd simulator the zombies walk in.
        RVO.Simulator.Create();
        RVO.Simulator.Instance.setTimeStep(0.25f);
        // In the RVO2 order: neighbour distance 15, at most 10 neighbours, time horizons of 10 for
        // agents and obstacles, radius 1.5, maximum speed 2 and zero initial velocity.
        RVO.Simulator.Instance.setAgentDefaults(15f, 10, 10f, 10f, 1.5f, 2f, new RVO.Vector2(0f, 0f));

        var houseObject = new GameObject("House");
        // Stays inactive while its components are added and set, and is activated on the last line
        // of this block, so they start with the values below.
        houseObject.SetActive(false);
        var placement = houseObject.AddComponent<PlacementBase>();
        placement.buildingSize = new Vector2(2f, 2f);
        // Twelve attack locations, each requiring the Eating attack type.
        placement.attackType.AddRange(Enumerable.Repeat(ActionBase.AttackLocation.RequireAttackType.Eating, 12));
        houseObject.AddComponent<BuildingActions>();
        houseObject.AddComponent<GridObject>().ObjectType = Globals.TargetType.Building;
        house = houseObject.AddComponent<HealthBase>();
        // The chained assignment starts both at 1000; at the zombie's 15 damage per hit, emptying
        // it takes 67 hits (1000 / 15 = 66.7, rounded up).
        house.MaxHealth = house.CurrentHealth = 1000f;
        var top = new GameObject("Turret");
        top.transform.parent = houseObject.transform;
        top.transform.localPosition = new Vector3(0f, 10f, 0f);
        var turret = top.AddComponent<Turret>();
        turret.projectile = Projectile("TurretBullet");
        turret.turretBall = turret.muzzlePosition = top.transform;
        turret.turnSpeed = 10f;
        turret.reloadTime = 1f;
        turret.hitChance = 1f;
        turret.damage = 25f;
        turret.sightRange = 20f;
        houseObject.SetActive(true);

        var man = new GameObject("Survivor");
        man.transform.position = new Vector3(6f, 0f, -6f);
        var anim = man.AddComponent<Animation>();
        man.AddComponent<HumanActions>();
        survivor = man.AddComponent<HealthBase>();
        var human = man.AddComponent<HumanBase>();
        human.idleClip = Clip(anim, "idle");
        human.walkClip = Clip(anim, "walk");
        human.runClip = Clip(anim, "run");
        human.outOfBreathClip = Clip(anim, "breath");
        human.fallClip = Clip(anim, "fall");
        human.sightRange = 0f;
        human.maxIdleTime = 1000f;
        var gun = man.AddComponent<HumanAttack>();
        gun.TargetTypes = new[] { Globals.TargetType.Zombie };
        gun.attackClip = Clip(anim, "shoot");
        gun.aimClip = Clip(anim, "aim");
        gun.projectile = Projectile("Bullet");
        gun.damage = 20f;
        gun.turretBall = gun.muzzlePosition = man.transform;

        var zombie = Prefab("Zombie");
        // The template hits only Building targets, the same type the house's GridObject declares,
        // for 15 damage.
        Zombie(zombie, Globals.TargetType.Building).damage = 15f;

        spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
        spawner.transform.position = new Vector3(12f, 0f, 0f);
        spawner.spawnObject = zombie;
        spawner.spawnRadius = 2f;
        spawner.spawnFrequency = 1f;
        spawner.maxAlive = 3;
        spawner.spawnMax = 5;
        // The spawner's target type is Building as well, matching the house.
        spawner.TargetTypes = new[] { Globals.TargetType.Building };
    }
}

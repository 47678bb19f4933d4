/*
 * Runs combat scenes for health bars, healing, damage over time, explosions, material effects,
 * spawners, turrets and buildings. Each test builds a minimal scene and advances frames through
 * the base class. Target makes a bare damageable unit, which later asserts show starting at 100
 * health. Queued reads a sync group's private queue through reflection, and the tests that use it
 * keep the group disabled. Tower builds a turret on a parent object; the turret test uses it as
 * is, and the defence scene turns it into a house.
 */
using System.Linq;
using Assets.Scripts.Base;
using Assets.Scripts.GUI.NGUI;
using Assets.Scripts.Health;
using Assets.Scripts.System.Common;
using Assets.Scripts.Sniper;
using UnityEngine;
using Xunit;

public class UnitsCombatTests : UnitsTestBase
{
    // A unit that only takes damage: its actions, its health and a body collider.
    static HealthBase Target(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        go.AddComponent<ActionBase>();
        return go.AddComponent<HealthBase>();
    }

    // The requests a sync group holds, one for each trigger sent through it.
    static System.Collections.IList Queued(OnTriggerSyncGroup group)
    {
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // GetValue returns the group's own list object, so its count reflects every trigger queued
        // up to that moment.
        return (System.Collections.IList)typeof(OnTriggerSyncGroup).GetField("enqueuedTrigger", flags).GetValue(group);
    }

    [Fact]
    public void HealthBarFollowsItsUnitShowsHealthAndDamageAndGoesOnDeath()
    {
        // The camera manager supplies the game camera, an orthographic UI camera and the GUI
        // anchor, and the test later finds the created bar under that anchor.
        var cameras = new GameObject("Cameras").AddComponent<JECameraManager>();
        cameras.gameCamera = new GameObject("GameCamera").AddComponent<Camera>();
        cameras.gameCamera.transform.position = new Vector3(0f, 0f, -10f);
        cameras.uiCamera = new GameObject("UICamera").AddComponent<Camera>();
        cameras.uiCamera.orthographic = true;
        cameras.guiAnchor = new GameObject("Anchor");
        var hudRoot = new GameObject("HUDRoot");
        hudRoot.AddComponent<HUDRoot>();
        var rootFollow = hudRoot.AddComponent<UIFollowTarget>();
        rootFollow.gameCamera = cameras.gameCamera;
        rootFollow.uiCamera = cameras.uiCamera;
        var bar = Prefab("Bar");
        bar.AddComponent<UISlider>();
        bar.AddComponent<JEFollowTarget>();
        var numbers = Prefab("Numbers");
        numbers.AddComponent<HUDText>();

        var health = Target("Unit", Vector3.zero);
        var text = health.gameObject.AddComponent<JETextDisplay>();
        text.prefab = numbers;
        text.textWorldLocation = health.gameObject;
        var healthbar = health.gameObject.AddComponent<Healthbar>();
        healthbar.prefab = bar;
        healthbar.useTextTrigger = true;
        // With useTextTrigger on, damage also shows as numbers through the unit's JETextDisplay,
        // at most every 0.1 seconds.
        healthbar.triggerTextEvery = 0.1f;
        Run(2);
        var shown = cameras.guiAnchor.GetComponentInChildren<UISlider>();
        Vector3 before = shown.transform.position;
        health.transform.position = new Vector3(2f, 0f, 0f);
        // 30 damage on 100 leaves 70, so the slider reads 0.7. The unit has also moved 2 to the
        // right, and the bar must follow it on screen.
        health.DoDamage(30f);
        Run(6);
        Assert.Equal(0.7f, shown.value, 3);
        Assert.True(shown.transform.position.x > before.x);
        var hud = text.hudText;
        // The damage shows as one HUD entry reading "30".
        Assert.Equal(1, hud.ActiveEntries);
        Assert.Equal("30", hud.GetComponentInChildren<UILabel>().text);

        // Hiding health globally hides the bar on the next frame and keeps it hidden. Showing it
        // again turns the bar back on.
        JEHideHealth.HealthVisible = false;
        Run(1);
        Assert.False(shown.gameObject.activeSelf);
        Run(1);
        Assert.False(shown.gameObject.activeSelf);
        JEHideHealth.HealthVisible = true;
        Run(1);
        Assert.True(shown.gameObject.activeSelf);
        // 100 damage on the remaining 70 kills the unit, and its bar goes inactive.
        health.DoDamage(100f);
        Run(1);
        Assert.False(shown.gameObject.activeSelf);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    // Without a text display only the damage numbers are off; the bar still shows the health.
    [Fact]
    public void HealthBarWithoutATextDisplayStillShowsHealth()
    {
        var bar = Prefab("Bar");
        bar.AddComponent<UISlider>();
        var health = Target("Unit", Vector3.zero);
        var healthbar = health.gameObject.AddComponent<Healthbar>();
        healthbar.prefab = bar;
        // With createNewPrefab off, the prefab object itself serves as the bar, so its slider is
        // read directly.
        healthbar.createNewPrefab = false;
        healthbar.useTextTrigger = true;
        Run(1);
        health.DoDamage(30f);
        Run(2);
        Assert.Equal(0.7f, bar.GetComponent<UISlider>().value, 3);
        // With no JETextDisplay on the unit, the bar turns useTextTrigger off and still shows 0.7.
        Assert.False(healthbar.useTextTrigger);
    }

    [Fact]
    public void AutoHealHealsUntilTheOwnerDiesButNotWhilePaused()
    {
        var health = Target("Unit", Vector3.zero);
        health.CurrentHealth = 50f;
        var heal = health.gameObject.AddComponent<JEAutoHealObject>();
        heal.objectHealthToHeal = health;
        // healPerFrame is 0, yet 50 frames still raise health from 50 into the 58–61 range.
        heal.healPerFrame = 0f;
        Run(50);
        Assert.InRange(health.CurrentHealth, 58f, 61f);
        // While SystemPaused is set, 50 frames leave health unchanged.
        JEEnginePause.SystemPaused = true;
        float held = health.CurrentHealth;
        Run(50);
        Assert.Equal(held, health.CurrentHealth);
        JEEnginePause.SystemPaused = false;
        // A killing hit sets stopHealing, and a frame later health is still at or below 0.
        health.DoDamage(1000f);
        Run(1);
        Assert.True(heal.stopHealing);
        Assert.True(health.CurrentHealth <= 0f);
    }

    [Fact]
    public void DamageOverTimeTicksItsScaledDamageAndSwitchesOffAfterItsTimeEachUse()
    {
        var health = Target("Unit", Vector3.zero);
        var burn = new GameObject("Burn");
        burn.SetActive(false);
        // The burn object is a child of the unit and starts inactive; enabling it starts the
        // effect.
        burn.transform.parent = health.transform;
        var dot = burn.AddComponent<DamageOverTime>();
        dot.damagePerTick = 10f;
        dot.factorChangePerTick = 0.5f;
        dot.tickDelta = 0.5f;
        // Trace: the first 20 frames bring no damage and no spark. By frame 32 the first tick
        // lands for the full 10 and lights the spark, leaving 90. The next tick is scaled by 0.5
        // to 5, leaving 85. By then activeTime 1.3 has run out and the object has switched itself
        // off.
        dot.delayTickDamage = 0.1f;
        dot.activeTime = 1.3f;
        dot.enablePerTick = new GameObject("Spark");
        dot.enablePerTick.SetActive(false);
        burn.SetActive(true);
        Run(20);
        Assert.False(dot.enablePerTick.activeSelf);
        Assert.Equal(100f, health.CurrentHealth);
        Run(12);
        Assert.True(dot.enablePerTick.activeSelf);
        Assert.Equal(90f, health.CurrentHealth);
        Run(40);
        Assert.Equal(85f, health.CurrentHealth);
        Assert.False(burn.activeSelf);
        // Re-enabling the object starts over at the unscaled 10, leaving 75, then 5, leaving 70,
        // and it switches off again. The 0.5 factor does not carry over between uses.
        burn.SetActive(true);
        Run(30);
        Assert.Equal(75f, health.CurrentHealth);
        Assert.True(burn.activeSelf);
        Run(40);
        Assert.Equal(70f, health.CurrentHealth);
        Assert.False(burn.activeSelf);
    }

    [Fact]
    public void HealthTicksDamageOverTimeCopiesAndShowsTheMaterialsBurningMeanwhile()
    {
        var health = Target("Unit", Vector3.zero);
        var look = health.gameObject.AddComponent<JEMaterial>();
        look.material = JEMaterialManager.MaterialType.Flesh;
        var flames = new GameObject("Flames");
        flames.SetActive(false);
        look.effects = new System.Collections.Generic.List<JEMaterial.ActionEffect> { new JEMaterial.ActionEffect { actionTrigger = Globals.AffectingAction.Fire, gameObjectToActivate = flames } };
        // A fire damage over time aimed at flesh. The asserts below show it takes 20 health in
        // all: 10 by frame 30 and 10 more by frame 60.
        var fire = new JEDamageOverTime(Globals.AffectingAction.Fire, new[] { JEMaterialManager.MaterialType.Flesh }, 1f, 20f, 0.25f);
        var queue = health.gameObject.AddComponent<OnTriggerSyncGroup>();
        // The unit's own fire trigger is routed into a disabled sync group, so the requests it
        // sends can be counted.
        queue.enabled = false;
        var own = health.gameObject.AddComponent<OnTriggerInteraction>();
        own.actionTrigger.Add(Globals.AffectingAction.Fire);
        own.syncGroup = queue;
        fire.ActivateGraphics(health, health.gameObject);
        // The first activation puts one fire trigger into the group's queue.
        Assert.Single(Queued(queue));
        fire.ActivateGraphics(health, health.gameObject);
        // A second activation adds no copy: the unit still holds one damage over time, and the
        // flesh effect has lit the Flames.
        Assert.Single(health.damageOverTime);
        Assert.True(flames.activeSelf);
        Run(30);
        Assert.Equal(90f, health.CurrentHealth);
        Assert.True(flames.activeSelf);
        Run(30);
        Assert.Equal(80f, health.CurrentHealth);
        // Once the damage is done, the Flames are switched off and the unit's list is empty.
        Assert.False(flames.activeSelf);
        Assert.Empty(health.damageOverTime);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void ExplosionDamagesEachUnitInItsRadiusOnceByItsCurvePushesAndTriggersButSkipsExcluded()
    {
        var hit = Target("Hit", new Vector3(7.5f, 0f, 0f));
        var arm = new GameObject("Arm");
        arm.AddComponent<SphereCollider>();
        // The child arm gives the unit a second collider inside the blast, yet the damage must
        // count once.
        arm.transform.parent = hit.transform;
        arm.transform.localPosition = Vector3.zero;
        var body = hit.gameObject.AddComponent<Rigidbody>();
        // Without gravity, the body's velocity shows only the blast's push.
        body.useGravity = false;
        var look = hit.gameObject.AddComponent<JEMaterial>();
        look.material = JEMaterialManager.MaterialType.Wood;
        var scorch = new GameObject("Scorch");
        scorch.SetActive(false);
        look.effects = new System.Collections.Generic.List<JEMaterial.ActionEffect> { new JEMaterial.ActionEffect { actionTrigger = Globals.AffectingAction.Explosion, gameObjectToActivate = scorch } };
        var reaction = new GameObject("Reaction");
        reaction.transform.parent = hit.transform;
        var shown = new GameObject("Shown");
        shown.SetActive(false);
        var trigger = reaction.AddComponent<OnTriggerInteraction>();
        trigger.actionTrigger.Add(Globals.AffectingAction.Explosion);
        trigger.activate = new Object[] { shown };
        var queue = hit.gameObject.AddComponent<OnTriggerSyncGroup>();
        queue.enabled = false;
        var own = hit.gameObject.AddComponent<OnTriggerInteraction>();
        own.actionTrigger.Add(Globals.AffectingAction.Explosion);
        own.syncGroup = queue;
        // At distance 12 this unit lies beyond the blast radius of 10.
        var outside = Target("Outside", new Vector3(0f, 0f, 12f));
        var friend = new GameObject("Friend");
        friend.transform.position = new Vector3(-7.5f, 0f, 0f);
        friend.AddComponent<SphereCollider>();
        var item = friend.AddComponent<ItemActions>();
        item.ObjectType = Globals.TargetType.Item;
        var friendHealth = friend.AddComponent<HealthBase>();
        Run(1);
        // The friend starts as an Item and becomes Human after its first frame, so the exclude
        // list is matched against its current type.
        item.SetTargetType(Globals.TargetType.Human);

        var blast = new GameObject("Blast");
        blast.SetActive(false);
        var explosion = blast.AddComponent<ExplosionAction>();
        explosion.radius = 10f;
        explosion.damageCenter = 100f;
        explosion.strength = 50f;
        explosion.excludes = new[] { Globals.TargetType.Human };
        explosion.affectedMaterials = new[] { JEMaterialManager.MaterialType.Wood };
        blast.SetActive(true);
        Run(2);
        // At 7.5 of the 10-unit radius the hit unit loses 50 of its 100, once despite its two
        // colliders.
        Assert.Equal(50f, hit.CurrentHealth);
        // The push sends the body away from the blast centre, along +x.
        Assert.True(body.velocity.x > 0f);
        // The explosion sets off the child's trigger, queues one request in the unit's group, and
        // lights the wood material's scorch effect.
        Assert.True(shown.activeSelf);
        Assert.Single(Queued(queue));
        Assert.True(scorch.activeSelf);
        Assert.Equal(100f, outside.CurrentHealth);
        // Neither the out-of-range unit nor the excluded Human took damage.
        Assert.Equal(100f, friendHealth.CurrentHealth);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void MaterialManagerRegistersGloballyAndMakesItsPooledHitEffectSoundAndDecal()
    {
        Board();
        var spark = Prefab("Spark");
        var thud = Prefab("Thud");
        var thudSound = thud.AddComponent<JESoundClip>();
        thudSound.audioSource = thud.AddComponent<AudioSource>();
        thudSound.clip = thudSound.audioSource.clip = new AudioClip { name = "thud", length = 1f };
        var hole = Prefab("Hole");
        var fleshObject = new GameObject("Flesh");
        fleshObject.SetActive(false);
        var flesh = fleshObject.AddComponent<JEMaterialManager>();
        flesh.material = JEMaterialManager.MaterialType.Flesh;
        flesh.action = Globals.AffectingAction.Bullet;
        flesh.particleEffects.Add(spark);
        flesh.bulletHitSounds.Add(thudSound);
        flesh.bulletDecals.Add(hole);
        // The asserted DamageModifier of 0.75 matches 1 − 25/100 for a stoppingPower of 25.
        flesh.stoppingPower = 25f;
        fleshObject.SetActive(true);
        Run(1);
        // After a frame the enabled manager is found in the global dictionary under its material
        // and action. No manager exists for wood, so that lookup gives null.
        var found = Globals.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Flesh, Globals.AffectingAction.Bullet);
        Assert.Same(flesh, found);
        Assert.Null(Globals.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Wood, Globals.AffectingAction.Bullet));
        Assert.Equal(0.75f, found.DamageModifier);

        found.InstantiateHitEffect(new Vector3(1f, 2f, 3f), Quaternion.identity);
        // The hit effect is a "(Clone)" copy of the spark, active at the given point.
        var effect = Object.FindObjectsOfType<GameObject>().Single(g => g.name == "Spark(Clone)");
        Assert.True(effect.activeSelf);
        Assert.Equal(new Vector3(1f, 2f, 3f), effect.transform.position);
        found.PlaySound(Vector3.zero);
        var sound = Object.FindObjectsOfType<JESoundClip>().Single(s => s.name == "Thud(Clone)");
        Assert.True(sound.Playing);
        var wall = new GameObject("Wall");
        var addons = new GameObject("Addons");
        addons.transform.parent = wall.transform;
        var cast = new RaycastHit { point = new Vector3(0f, 1f, 0f), normal = Vector3.up };
        // The decal is placed under the wall's child named Addons.
        found.InstantiateBulletDecal(wall, cast.point, cast, Quaternion.identity);
        Assert.Equal("Hole(Clone)", addons.transform.GetChild(0).name);
        // After 260 frames the hit effect has switched itself off.
        Run(260);
        Assert.False(effect.activeSelf);

        // A null sound is reported by the manager's own check.
        var bare = new GameObject("Bare").AddComponent<JEMaterialManager>();
        bare.bulletHitSounds.Add(null);
        Run(1);
        // A null sound in the list is reported as one logged error when PlaySound runs.
        bare.PlaySound(Vector3.zero);
        Assert.Equal(1, UnityHost.Errors);
    }

    [Fact]
    public void SpawnerSpawnsPooledZombiesOnFreeSquaresWithinItsCapsAndTakesThemBackOnDeath()
    {
        Board();
        var zombiePrefab = Prefab("ZombiePrefab");
        Zombie(zombiePrefab);
        var spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
        spawner.spawnObject = zombiePrefab;
        // The spawner spawns every 0.5 seconds within 4 units. It keeps at most 2 alive and spawns
        // 3 in all.
        spawner.spawnFrequency = 0.5f;
        spawner.maxAlive = 2;
        spawner.spawnRadius = 4f;
        spawner.spawnMax = 3;
        var hud = new GameObject("HUD").AddComponent<SniperHUDTargets>();
        hud.combineCount = 0;
        hud.combineText = new GameObject("Count").AddComponent<UILabel>();
        spawner.targetGenerator = new GameObject("Generator").AddComponent<SniperHUDTargetGenerator>();
        spawner.targetGenerator.owner = hud;
        Run(60);
        Assert.Equal("2", hud.combineText.text);
        var alive = Object.FindObjectsOfType<EnemyAttack>();
        Assert.Equal(2, alive.Length);
        Assert.Equal(2, SpawnSystem.totalAlive);
        // Each zombie is within 4 units plus one grid spacing of the spawner, and the two stand on
        // different squares.
        Assert.All(alive, z => Assert.True(Flat(z.transform.position, Vector3.zero) <= 4f + Globals.GridSpacing));
        Assert.False(GridManager.AreLocationsOnSameGridSquare(alive[0].transform.position, alive[1].transform.position));
        // 50 more frames add none, because the cap of 2 alive holds.
        Run(50);
        Assert.Equal(2, Object.FindObjectsOfType<EnemyAttack>().Length);

        var first = alive[0];
        var health = first.GetComponent<HealthBase>();
        // The kill deactivates the zombie, drops totalAlive to 1, records one death and updates
        // the HUD to "1".
        health.DoDamage(1000f);
        Run(1);
        Assert.False(first.gameObject.activeSelf);
        Assert.Equal(1, SpawnSystem.totalAlive);
        Assert.Single(GlobalStatistics.AllDeathDescriptors);
        Assert.Equal("1", hud.combineText.text);
        Run(1);
        // One frame later the same object is back as the third spawn, at full health and not dead.
        Assert.True(first.gameObject.activeSelf);
        Assert.Equal(100f, health.CurrentHealth);
        Assert.False(health.IsDead);
        Assert.Equal(2, SpawnSystem.totalAlive);
        // The second death brings the total to 2 descriptors. With spawned at spawnMax 3, the
        // spawner disables itself.
        health.DoDamage(1000f);
        Run(50);
        Assert.False(first.gameObject.activeSelf);
        Assert.Equal(2, GlobalStatistics.AllDeathDescriptors.Count);
        Assert.Equal(1, SpawnSystem.totalAlive);
        Assert.Equal(3, spawner.spawned);
        Assert.False(spawner.enabled);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void SpawnOptionSpawnsInItsTimeWindowAgainAfterTheSpawnerIsReset()
    {
        Board();
        var zombiePrefab = Prefab("ZombiePrefab");
        Zombie(zombiePrefab);
        var spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
        spawner.maxAlive = 0;
        // The spawner's maxAlive is 0, and spawning comes from this option. Its window ends at 0.5
        // seconds and it spawns every 0.3 seconds, which fits one spawn at 0.3 before the next
        // would fall due at 0.6.
        var option = new SpawnSystem.SpawnOptions { spawnObject = zombiePrefab, timeEnd = 0.5f, spawnFrequency = 0.3f, spawnRadius = 4f };
        spawner.spawnOptions.Add(option);
        Run(40);
        Assert.Equal(1, option.spawned);
        Assert.True(option.hasCompleted);
        // After Reset the option runs its window again, and 20 frames later its count reads 1.
        spawner.Reset();
        Run(20);
        Assert.Equal(1, option.spawned);
    }

    [Fact]
    public void SpawnedZombieFollowsItsPatrolPathAndWaitsAtItsNodes()
    {
        Board();
        var zombiePrefab = Prefab("ZombiePrefab");
        Zombie(zombiePrefab);
        var a = new GameObject("NodeA");
        a.transform.position = new Vector3(6f, 0f, 0f);
        var nodeA = a.AddComponent<SearchPathNode>();
        nodeA.wait = true;
        nodeA.waitAndloopAnimationFor = 1f;
        // Node A makes the walker stop and loop the "look" clip for 1 second.
        nodeA.animationTypes.Add(new AttackBase.AnimationClipTime { transition = AnimationTransition.Transitions.Special1, clip = new AnimationClip { name = "look", length = 1f }, time = 1f });
        var b = new GameObject("NodeB");
        b.transform.position = new Vector3(6f, 0f, 9f);
        var route = new GameObject("Route").AddComponent<SearchPath>();
        route.pathObjects = new[] { a, b };
        var spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
        spawner.transform.position = new Vector3(-6f, 0f, 0f);
        spawner.spawnObject = zombiePrefab;
        spawner.spawnFrequency = 0.1f;
        spawner.maxAlive = 1;
        spawner.paths = new[] { route };
        Assert.True(RunUntil(() => Object.FindObjectOfType<EnemyAttack>() != null, 20));
        var zombie = Object.FindObjectOfType<EnemyAttack>();
        // The spawned zombie holds its own path object, not the route's.
        Assert.NotSame(route.path, zombie.searchPath);
        var anim = zombie.GetComponent<Animation>();
        Assert.True(RunUntil(() => anim.IsPlaying("look"), 500));
        Assert.True(Flat(zombie.transform.position, a.transform.position) < 3f);
        // While waiting at A the zombie holds its position for 25 frames, then walks on to within
        // 1 unit of B.
        Vector3 held = zombie.transform.position;
        Run(25);
        Assert.Equal(held, zombie.transform.position);
        Assert.True(RunUntil(() => Flat(zombie.transform.position, b.transform.position) < 1f, 500));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    // A tower building with its turret on top.
    GameObject Tower(Vector3 position)
    {
        var bullet = Prefab("TurretBullet");
        bullet.AddComponent<Projectile>().Speed = 30f;
        var tower = new GameObject("Tower");
        tower.transform.position = position;
        var top = new GameObject("Turret");
        top.transform.parent = tower.transform;
        top.transform.localPosition = Vector3.zero;
        var turret = top.AddComponent<Turret>();
        turret.projectile = bullet;
        // The turret ball and muzzle are both the top transform, so the turret turns and fires
        // from its own position.
        turret.turretBall = top.transform;
        turret.muzzlePosition = top.transform;
        turret.turnSpeed = 10f;
        turret.reloadTime = 1f;
        turret.hitChance = 1f;
        return tower;
    }

    [Fact]
    public void TurretRegistersItsBuildingTurnsToTheNearestEnemyAndFiresPooledProjectilesOnItsReload()
    {
        Board();
        var tower = Tower(Vector3.zero);
        var body = new GameObject("Near");
        body.transform.position = new Vector3(6f, 0f, 0f);
        var zones = body.AddComponent<HumanHealthZones>();
        var near = Zombie(body);
        for (int i = 0; i < 6; i++)
            zones.damageFactor[i] = 2f;
        near.GetComponent<HealthBase>().healthZoneScriptObject = near.gameObject;
        var far = Zombie(new Vector3(-9f, 0f, 0f));
        Run(1);
        // After one frame the tower is listed among the grid's buildings.
        Assert.Contains(GridManager.Buildings.ToList(), b => b.gameObject == tower);
        var health = near.GetComponent<HealthBase>();
        Assert.True(RunUntil(() => health.CurrentHealth < 100f, 300));
        // The first hit leaves 91, with the turret turned within 15° of +x toward the near zombie.
        Assert.Equal(91f, health.CurrentHealth);
        Assert.True(Vector3.Angle(tower.transform.GetChild(0).forward, Vector3.right) < 15f);
        float first = Time.time;
        Assert.True(RunUntil(() => health.CurrentHealth < 91f, 100));
        // The next hit comes about one second later, matching reloadTime 1.
        Assert.InRange(Time.time - first, 0.96f, 1.04f);
        // The zombie at x = -9 is farther than the one at x = 6 and takes no damage.
        Assert.Equal(100f, far.GetComponent<HealthBase>().CurrentHealth);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    // The small defence scene: a house with a turret on the board, a survivor with a gun beside it and
    // a spawner sending zombies at the house.
    [Fact]
    public void ZombiesFromASpawnerBiteTheHouseWhileItsTurretAndASurvivorShootThem()
    {
        Board();
        var house = Tower(Vector3.zero);
        house.SetActive(false);
        var placement = house.AddComponent<PlacementBase>();
        placement.buildingSize = new Vector2(2f, 2f);
        // The house offers 12 eating attack slots around its 2 × 2 footprint.
        placement.attackType.AddRange(Enumerable.Repeat(ActionBase.AttackLocation.RequireAttackType.Eating, 12));
        house.AddComponent<BuildingActions>();
        house.AddComponent<GridObject>().ObjectType = Globals.TargetType.Building;
        var walls = house.AddComponent<HealthBase>();
        walls.MaxHealth = walls.CurrentHealth = 1000f;
        house.transform.GetChild(0).GetComponent<Turret>().damage = 25f;
        house.transform.GetChild(0).GetComponent<Turret>().sightRange = 20f;
        // The turret is raised 10 units, deals 25 per hit and sees 20 units.
        house.transform.GetChild(0).localPosition = new Vector3(0f, 10f, 0f);
        house.SetActive(true);
        var survivor = Survivor(new Vector3(6f, 0f, -6f));
        var anim = survivor.GetComponent<Animation>();
        var gun = survivor.gameObject.AddComponent<HumanAttack>();
        gun.TargetTypes = new[] { Globals.TargetType.Zombie };
        gun.attackClip = Clip(anim, "shoot");
        gun.aimClip = Clip(anim, "aim");
        gun.projectile = Prefab("Bullet");
        gun.projectile.AddComponent<Projectile>().Speed = 30f;
        gun.damage = 20f;
        gun.turretBall = survivor.transform;
        gun.muzzlePosition = survivor.transform;
        var zombiePrefab = Prefab("ZombiePrefab");
        // Spawned zombies head for buildings and bite for 15.
        Zombie(zombiePrefab, Globals.TargetType.Building).damage = 15f;
        var spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
        spawner.transform.position = new Vector3(12f, 0f, 0f);
        spawner.spawnObject = zombiePrefab;
        spawner.spawnRadius = 2f;
        spawner.spawnFrequency = 1f;
        spawner.maxAlive = 3;
        spawner.spawnMax = 5;
        spawner.TargetTypes = new[] { Globals.TargetType.Building };
        // Once a zombie is seen eating, 1000 more frames run. All 5 zombies are then spawned, the
        // walls are bitten, at least 2 zombies are gone, the survivor is unharmed, and nothing was
        // logged as an error or exception.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<Animation>().Any(a => a.IsPlaying("eat")), 1000));
        Run(1000);
        Assert.Equal(5, spawner.spawned);
        Assert.True(walls.CurrentHealth < 1000f);
        Assert.True(spawner.spawned - SpawnSystem.totalAlive >= 2);
        Assert.Equal(100f, survivor.GetComponent<HealthBase>().CurrentHealth);
        Assert.Equal(0, UnityHost.Exceptions + UnityHost.Errors);
    }

    [Fact]
    public void ZombieGoesInThroughTheDoorOfTheHouseItBrokeAndAResetFreesTheDoor()
    {
        Board();
        var house = new GameObject("House");
        house.SetActive(false);
        var placement = house.AddComponent<PlacementBase>();
        placement.buildingSize = new Vector2(2f, 2f);
        house.AddComponent<BuildingActions>();
        house.AddComponent<GridObject>().ObjectType = Globals.TargetType.Building;
        // With only 20 health the house breaks quickly, and it goes inactive when it does.
        house.AddComponent<HealthBase>().CurrentHealth = 20f;
        var door = new GameObject("Door").AddComponent<BuildingDoor>();
        door.transform.parent = house.transform;
        door.door = new GameObject("Leaf");
        // One transform serves as the enter, closed and exit points of the door.
        door.enterDoor = door.closedDoor = door.exitDoor = door.door.transform;
        door.outSideDoorLocation = new GameObject("Outside");
        door.outSideDoorLocation.transform.position = new Vector3(-1.5f, 0f, 0f);
        door.walkToLocation.Add(new GameObject("Inside"));
        house.SetActive(true);
        var zombie = Zombie(new Vector3(7.5f, 0f, 0f), Globals.TargetType.Building);
        Assert.True(RunUntil(() => !house.activeSelf, 1000));
        // The zombie then walks to the house centre and on to the outside door point at x = -1.5.
        Assert.True(RunUntil(() => Flat(zombie.transform.position, Vector3.zero) < 0.1f, 1000));
        Assert.True(RunUntil(() => Flat(zombie.transform.position, new Vector3(-1.5f, 0f, 0f)) < 0.1f, 200));
        // The entrance the zombie used is the one POI with a user, and resetting the zombie clears
        // that user.
        var entrance = house.GetComponent<BuildingActions>().poiLocations.Single(p => p.User != null);
        zombie.Reset();
        Assert.Null(entrance.User);
        Assert.Equal(0, UnityHost.Exceptions);
    }
}

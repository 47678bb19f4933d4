/*
 * Plays short scenes for action components. Each test builds its objects by hand, advances the
 * simulation with Run or RunUntil, and then asserts on positions, component fields and which
 * objects exist. Several tests create a host object inactive, set its component's fields, and only
 * then activate it, so the component's enable step already sees its settings. Most tests end by
 * checking that UnityHost recorded no exceptions during the frames they ran.
 */
using System.Linq;
using Assets.Scripts.Base;
using Assets.Scripts.Sniper;
using Assets.Scripts.System.Level;
using UnityEngine;
using Xunit;

public class UnitsActionTests : UnitsTestBase
{
    [Fact]
    public void MissileTurretTakesAnEnemyEnteringItsSphereAndFiresAHomingMissileThatExplodesOnIt()
    {
        var boom = Prefab("Boom");
        var missile = Prefab("Missile");
        // A trigger sphere of radius 0.2 gives the missile a body that can meet the enemy's
        // collider.
        missile.AddComponent<SphereCollider>().radius = 0.2f;
        missile.GetComponent<SphereCollider>().isTrigger = true;
        var homing = missile.AddComponent<Missile>();
        homing.explosion = boom;
        homing.speed = 20f;
        var turretObject = new GameObject("MissileTurret");
        var sphere = turretObject.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        // The turret's own trigger sphere of radius 8 is its detection range: an enemy is taken
        // once its collider overlaps this sphere.
        sphere.radius = 8f;
        var turret = turretObject.AddComponent<MissileTurret>();
        turret.missile = missile;
        turret.reloadTime = 1f;
        turret.turnSpeed = 5f;
        turret.pivot_Pan = new GameObject("Pan").transform;
        turret.pivot_Tilt = new GameObject("Tilt").transform;
        var muzzle = new GameObject("Muzzle");
        muzzle.transform.position = new Vector3(0f, 1f, 0f);
        turret.muzzlePositions = new[] { muzzle.transform };
        var enemy = new GameObject("Enemy");
        enemy.tag = "Enemy";
        // At x = 20 the enemy is far outside the 8-unit sphere, so the next five frames must
        // launch nothing.
        enemy.transform.position = new Vector3(20f, 0f, 0f);
        enemy.AddComponent<SphereCollider>();
        Run(5);
        Assert.Empty(Object.FindObjectsOfType<Missile>());
        // The centre distance is √(6² + 6²) ≈ 8.49, which is beyond the radius of 8. The enemy's
        // default sphere collider of radius 0.5 still reaches to about 7.99, so the two spheres
        // overlap and the turret takes the enemy.
        enemy.transform.position = new Vector3(6f, 0f, 6f);
        Run(20);
        // After 20 frames the pan pivot must face within 30° of the (1, 0, 1) diagonal toward the
        // enemy.
        Assert.True(Vector3.Angle(turret.pivot_Pan.forward, new Vector3(1f, 0f, 1f)) < 30f);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<Missile>().Length == 1, 20));
        // Unity gives instantiated copies a "(Clone)" suffix, so the explosion is found by that
        // name, and Single then requires exactly one of them.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name == "Boom(Clone)"), 50));
        var explosion = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Boom(Clone)");
        // The blast must land within 1.5 units of the enemy, which shows the missile reached it.
        Assert.True(Vector3.Distance(explosion.position, enemy.transform.position) < 1.5f);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void ThrowSendsAPooledItemOnA45DegreeArcOntoItsTargetWithASpin()
    {
        // The thrown item comes from the recycle pool, so the pool manager must exist before the
        // thrower is enabled.
        new GameObject("Pools").AddComponent<JERecyclePoolManager>();
        var can = Prefab("Can");
        can.AddComponent<Rigidbody>().drag = 0.01f;
        var start = new GameObject("Hand");
        start.transform.position = new Vector3(0f, 1f, 0f);
        var target = new GameObject("Target");
        target.transform.position = new Vector3(10f, 0f, 0f);
        var thrower = new GameObject("Thrower");
        // The thrower stays inactive while its fields are set. Activating it computes the arc and
        // releases one item at once, as the Single Rigidbody lookup shows.
        thrower.SetActive(false);
        var toss = thrower.AddComponent<JEThrowAction>();
        // Adding JEThrowAction also brings a TrajectoryRenderer, whose start object is the launch
        // point.
        toss.GetComponent<TrajectoryRenderer>().start = start;
        toss.targetLocation = target;
        toss.throwItem = can;
        thrower.SetActive(true);
        var item = Object.FindObjectsOfType<Rigidbody>().Single();
        Vector3 launch = toss.trajectory.ForcedRequired;
        // A 45° launch means the vertical speed equals the horizontal speed: y must match the
        // length of (x, z) to three decimals.
        Assert.Equal(new Vector2(launch.x, launch.z).magnitude, launch.y, 3);
        Run(1);
        // One frame after release the item's velocity is still within 0.25 of the launch vector,
        // and the item has been given a spin.
        Assert.True(Vector3.Distance(item.velocity, launch) < 0.25f);
        Assert.NotEqual(Vector3.zero, item.angularVelocity);
        // The item must fall to ground height within 200 frames and come down within 0.6 units of
        // the target at x = 10.
        Assert.True(RunUntil(() => item.transform.position.y <= 0f, 200));
        Assert.InRange(item.transform.position.x, 9.4f, 10.6f);

        // Moving the hand and target, then toggling the thrower off and on, recomputes the
        // trajectory from the new points.
        start.transform.position = new Vector3(10f, 1f, 0f);
        target.transform.position = new Vector3(12f, 1f, 0f);
        thrower.SetActive(false);
        thrower.SetActive(true);
        // The asserted total is 5 for a hand and target 2 units apart at equal height, so
        // totalDistance is not the straight gap between them.
        Assert.Equal(5f, toss.trajectory.totalDistance, 3);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void ThrowOfAnItemWithoutDragGivesItTheLaunchVelocityAndOneOntoTheHandNone()
    {
        // The setup matches the previous test, except that the can keeps its default drag and the
        // hand stays at the origin.
        new GameObject("Pools").AddComponent<JERecyclePoolManager>();
        var can = Prefab("Can");
        can.AddComponent<Rigidbody>();
        var thrower = new GameObject("Thrower");
        thrower.SetActive(false);
        var toss = thrower.AddComponent<JEThrowAction>();
        toss.GetComponent<TrajectoryRenderer>().start = new GameObject("Hand");
        toss.targetLocation = new GameObject("Target");
        toss.targetLocation.transform.position = new Vector3(10f, 0f, 0f);
        toss.throwItem = can;
        thrower.SetActive(true);
        var item = Object.FindObjectsOfType<Rigidbody>().Single();
        Run(1);
        Assert.True(Vector3.Distance(item.velocity, toss.trajectory.ForcedRequired) < 0.25f);
        // With the target moved onto the hand at the origin there is no distance to cover, and
        // Calculate must then yield an exactly zero launch vector.
        toss.trajectory.target = Vector3.zero;
        toss.trajectory.Calculate();
        Assert.Equal(Vector3.zero, toss.trajectory.ForcedRequired);
    }

    [Fact]
    public void FireAreaSetsUnitsInItsRadiusBurningWithItsSoundWhileEnabled()
    {
        Board();
        // This zombie at x = 3 is inside the 5-unit radius. The one at x = 9 is outside it and
        // must stay untouched.
        var near = Zombie(new Vector3(3f, 0f, 0f));
        var look = near.gameObject.AddComponent<JEMaterial>();
        look.material = JEMaterialManager.MaterialType.Flesh;
        var flames = new GameObject("Flames");
        flames.SetActive(false);
        // The flesh material lists a Fire effect that switches Flames on, and the burning area
        // must set it off.
        look.effects = new System.Collections.Generic.List<JEMaterial.ActionEffect> { new JEMaterial.ActionEffect { actionTrigger = Globals.AffectingAction.Fire, gameObjectToActivate = flames } };
        var far = Zombie(new Vector3(9f, 0f, 0f));
        var fire = new GameObject("Fire");
        fire.SetActive(false);
        var area = fire.AddComponent<JESphereTrigger>();
        area.radius = 5f;
        // The area checks for units only every second frame, so detection needs frames of Run and
        // does not happen on enable.
        area.nbrFramesBetweenCheck = 2;
        area.targets = new[] { Globals.TargetType.Zombie };
        area.affectedMaterials = new[] { JEMaterialManager.MaterialType.Flesh };
        // 50 damage over 10 seconds at one tick per second is 5 a tick. The later health of 95
        // matches exactly one tick. The single list entry shows the unit is not given a second
        // damage over time while it stays inside.
        area.totalTimeForAddedDamage = 10f;
        area.totalDamageRecieved = 50f;
        area.damageFrequency = 1f;
        var alarm = new GameObject("Alarm");
        alarm.SetActive(false);
        // Detection also fires this OnTriggerInteraction, whose activate list holds the inactive
        // Alarm.
        area.onDetection = new GameObject("Detection").AddComponent<OnTriggerInteraction>();
        area.onDetection.activate = new Object[] { alarm };
        var crackle = new GameObject("Crackle");
        area.backgroundSound = crackle.AddComponent<JESoundClip>();
        area.backgroundSound.audioSource = crackle.AddComponent<AudioSource>();
        // A 100-second clip outlasts the test, so Playing changes only with enable and disable.
        area.backgroundSound.audioSource.clip = new AudioClip { name = "crackle", length = 100f };
        fire.SetActive(true);
        // The background sound starts as soon as the area is enabled, before any frame runs.
        Assert.True(area.backgroundSound.Playing);
        Run(10);
        Assert.Single(near.GetComponent<HealthBase>().damageOverTime);
        Assert.Empty(far.GetComponent<HealthBase>().damageOverTime);
        Assert.True(flames.activeSelf);
        Assert.True(alarm.activeSelf);
        Run(60);
        Assert.Single(near.GetComponent<HealthBase>().damageOverTime);
        Assert.Equal(95f, near.GetComponent<HealthBase>().CurrentHealth);
        fire.SetActive(false);
        // Disabling the area object stops its sound immediately.
        Assert.False(area.backgroundSound.Playing);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void ZoneCountsUnitsOfItsTypeOnItsSquaresAndItsReactorRemovesThem()
    {
        Board();
        var hud = new GameObject("HUD").AddComponent<SniperHUDTargets>();
        hud.combineCount = 0;
        hud.combineText = new GameObject("Count").AddComponent<UILabel>();
        var generator = new GameObject("Generator").AddComponent<SniperHUDTargetGenerator>();
        generator.owner = hud;
        var zoneObject = new GameObject("Zone");
        zoneObject.transform.position = new Vector3(9f, 0f, 0f);
        zoneObject.SetActive(false);
        var zone = zoneObject.AddComponent<JEZoneTrigger>();
        // JEZoneTrigger brings its own SphereCollider, and its radius is set to 3 before
        // activation.
        zoneObject.GetComponent<SphereCollider>().radius = 3f;
        var remover = zoneObject.AddComponent<JERemoveReactor>();
        remover.targetGeneratorEnter = generator;
        // One zombie counted in the zone is enough to run the remover, which reports to the HUD
        // generator.
        zone.reactors.Add(new JEZoneTrigger.JETargetCount { tt = Globals.TargetType.Zombie, reactionCount = 1, reactor = { remover } });
        zoneObject.SetActive(true);
        // At (6, 0, -3) this zombie is √18 ≈ 4.24 from the zone centre, beyond the radius of 3, so
        // it must be neither counted nor removed.
        var outside = Zombie(new Vector3(6f, 0f, -3f));
        var crate = new GameObject("Crate");
        Run(3);
        // A crate on the zone's square is not a zombie and must not complete the zone.
        GridManager.Singleton.AddGameObjectToLocation(new Vector3(9f, 0f, 0f), crate);
        Run(3);
        Assert.False(zone.IsComplete);
        Assert.True(outside.gameObject.activeSelf);

        // The survivor at x = 10.5 draws the human-targeting walker across the board and into the
        // zone.
        Survivor(new Vector3(10.5f, 0f, 0f));
        var walker = Zombie(new Vector3(0f, 0f, 0f), Globals.TargetType.Human);
        Assert.True(RunUntil(() => zone.IsComplete, 500));
        Assert.False(walker.gameObject.activeSelf);
        // The walker is removed as it arrives: it is inactive and past x = 5.9, near the zone edge
        // at 9 − 3 = 6. Removal records no death.
        Assert.True(walker.transform.position.x > 5.9f);
        Assert.Empty(GlobalStatistics.AllDeathDescriptors);
        Run(2);
        Assert.Equal("1", hud.combineText.text);

        // Reset clears completion, and a zombie placed at the centre completes the zone again
        // within 50 frames.
        zone.Reset();
        Assert.False(zone.IsComplete);
        Zombie(new Vector3(9f, 0f, 0f));
        Assert.True(RunUntil(() => zone.IsComplete, 50));
        zone.Reset();
        // Toggling the object after Reset must leave the zone able to complete once more.
        zoneObject.SetActive(false);
        zoneObject.SetActive(true);
        Zombie(new Vector3(9f, 0f, 0f));
        Assert.True(RunUntil(() => zone.IsComplete, 50));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void CoinSpawnCreditsEveryCoinAndPushesAtMostFifteenAliveCoins()
    {
        new GameObject("Pools").AddComponent<JERecyclePoolManager>();
        // CurrentLevel must exist for the level's collected-coin count to be asserted.
        GlobalStatistics.CurrentLevel = new JELevelData("Level");
        var model = Prefab("Coin");
        model.AddComponent<Rigidbody>();
        model.AddComponent<JECoin>().prefab = model;
        // A coin already in the scene is enabled first and counts toward the alive total.
        var sceneCoin = new GameObject("SceneCoin");
        sceneCoin.SetActive(false);
        sceneCoin.AddComponent<JECoin>().prefab = model;
        sceneCoin.SetActive(true);
        var chest = new GameObject("Chest");
        chest.SetActive(false);
        var spawn = chest.AddComponent<JECoinSpawn>();
        spawn.probablityPerCoin = 1f;
        spawn.valuePerCoin = 2;
        chest.SetActive(true);
        // 40 credited at 2 per coin means 20 coins were counted, both globally and for the level.
        Assert.Equal(40, GlobalStatistics.AllaMynt);
        Assert.Equal(40, GlobalStatistics.CurrentLevel.CoinsCollected);
        // The alive total stops at 15, filled by the scene coin plus 14 spawned copies, even
        // though 20 coins were credited.
        Assert.Equal(15, JECoinSpawn.totalCoins);
        var coins = Object.FindObjectsOfType<JECoin>().Where(c => c.gameObject != sceneCoin).ToArray();
        Assert.Equal(14, coins.Length);
        Run(1);
        Assert.All(coins, c => Assert.True(c.GetComponent<Rigidbody>().velocity.y > 0f));
        Run(260);
        // After 260 frames the spawned coins have left the count, and only the scene coin remains.
        Assert.Equal(1, JECoinSpawn.totalCoins);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void CollisionActivationSwapsItsSphereForItsPartsWhileABulletPasses()
    {
        var tree = new GameObject("Tree");
        tree.AddComponent<SphereCollider>().radius = 2f;
        var swap = tree.AddComponent<JECollisionInteractionActivation>();
        // The swap's sphere is the tree itself, and the ray hits the tree's radius-2 collider
        // first.
        swap.sphere = tree;
        var branch = new GameObject("Branch");
        branch.transform.position = new Vector3(0f, 0f, 1f);
        branch.AddComponent<BoxCollider>();
        branch.SetActive(false);
        swap.activate = new[] { branch };
        var ray = new Ray(new Vector3(0f, 0f, -10f), Vector3.forward);
        RaycastHit hit;
        Assert.True(Physics.Raycast(ray, out hit, 20f));
        hit.collider.GetComponent<JECollisionInteractionActivation>().Activate();
        // After activation the same ray meets the branch inside the sphere, so the tree's sphere
        // no longer stops it.
        Assert.True(Physics.Raycast(ray, out hit, 20f));
        Assert.Equal("Branch", hit.collider.name);
        // DeActivate restores the starting state: the tree is active and the branch is inactive.
        swap.DeActivate();
        Assert.True(tree.activeSelf);
        Assert.False(branch.activeSelf);
    }

    [Fact]
    public void FirstPersonPlayerWalksOnKeysWithAHeadBobKeptOutOfWallsAndEnemies()
    {
        Board();
        var look = new GameObject("Look");
        look.AddComponent<Camera>();
        look.AddComponent<SniperMouse>();
        SniperMouse.touchController = new GameObject("LookStick").AddComponent<UIJoystick>();
        var player = new GameObject("Player");
        var walk = player.AddComponent<FPSMovementController>();
        walk.headBobFactor = 0.5f;
        // A blocked disc of radius 2 centred at z = 6 lies ahead, so walking forward must stop
        // near its edge at z = 4.
        GridManager.Singleton.BlockLocation(new ActionBase.BlockedLocation(new Vector3(0f, 0f, 6f), 2f), false);
        Run(1);
        Input.SetKey(KeyCode.W, true);
        Run(40);
        Assert.True(player.transform.position.z > 0.5f);
        Assert.True(walk.moving);
        // The head bob moves the player's height off 0 and gives a non-zero weapon sway.
        Assert.NotEqual(0f, player.transform.position.y);
        Assert.NotEqual(Vector2.zero, FPSMovementController.WeaponMovement);
        Run(150);
        // After 150 more frames the player rests between z = 4 and 4.51, at the blocked edge and
        // no further, and it occupies its grid square.
        Assert.InRange(player.transform.position.z, 4f, 4.5f + 0.01f);
        GridSquare square;
        GridManager.GetSquare(player.transform.position, out square);
        Assert.Contains(player, square.occupants.ToList());

        Input.SetKey(KeyCode.W, false);
        Run(20);
        Vector3 stop = player.transform.position;
        // A zombie is placed 2 units behind the stopped player before the player backs up with S.
        var zombie = Zombie(new Vector3(stop.x, 0f, stop.z - 2f));
        Input.SetKey(KeyCode.S, true);
        Run(100);
        // The backward walk must stop once the bodies touch: the distance moved stays under 2
        // minus both size radii, with 0.05 slack.
        Assert.True(stop.z - player.transform.position.z < 2f - zombie.sizeRadius - walk.sizeRadius + 0.05f);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void HeldJoystickSendsTheSurvivorOnAndTheCameraFollowsOnASpring()
    {
        Board();
        var survivor = Survivor(Vector3.zero);
        survivor.walkingSpeed = 3f;
        var cam = new GameObject("FollowCamera").AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 10f, -10f);
        var stick = new GameObject("Stick").AddComponent<UIJoystick>();
        var control = new GameObject("Control").AddComponent<JECharacterJoystickControl>();
        // The control is disabled while its references are set, so its enable step sees all of
        // them.
        control.enabled = false;
        control.touchController = stick;
        control.characterActionController = survivor.GetComponent<HumanActions>();
        control.followCamera = cam;
        control.enabled = true;
        Run(2);
        Assert.True(survivor.updateViaController);
        // The stick is pressed, then dragged 40 units to the right once per frame for 100 frames.
        stick.SendMessage("OnPress", true);
        for (int i = 0; i < 100; i++)
        {
            stick.SendMessage("OnDrag", new Vector2(40f, 0f));
            Run(1);
        }
        Assert.True(survivor.transform.position.x > 2f);
        Assert.True(cam.transform.position.x > 0.5f);
        stick.SendMessage("OnPress", false);
        Run(200);
        // 200 frames after release the spring has settled, and the camera matches the survivor's x
        // to the nearest whole unit.
        Assert.Equal(survivor.transform.position.x, cam.transform.position.x, 0);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void RunnerRunsOnJumpsOnItsButtonAndLandsOnTheGround()
    {
        var ground = new GameObject("Ground");
        // The ground box is 1 unit thick and centred at y = -0.5, so its top face is at y = 0.
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.transform.localScale = new Vector3(1000f, 1f, 10f);
        ground.AddComponent<BoxCollider>();
        var man = new GameObject("Runner");
        man.transform.position = new Vector3(0f, 1.5f, 0f);
        var anim = man.AddComponent<Animation>();
        // The unit box, scaled to height 3 and centred at y = 1.5, stands with its bottom on that
        // face.
        man.transform.localScale = new Vector3(1f, 3f, 1f);
        man.AddComponent<BoxCollider>();
        var body = man.AddComponent<Rigidbody>();
        var runner = man.AddComponent<JERunningManController>();
        runner.runClip = Clip(anim, "run");
        runner.runningMan = man;
        runner.body = body;
        runner.jumpForce = 6f;
        runner.buttonJump = new GameObject("Jump").AddComponent<ButtonClicked>();
        Run(10);
        Assert.Equal(1.5f, man.transform.position.y, 3);
        Assert.Equal(0.25f, anim["run"].speed, 3);
        float x = man.transform.position.x;
        // A button press lifts the runner above 1.8 within 10 frames while it moves more than 4
        // units forward.
        runner.buttonJump.isClicked = true;
        Run(10);
        Assert.True(man.transform.position.y > 1.8f);
        Assert.True(man.transform.position.x > x + 4f);
        float lowest = float.MaxValue;
        for (int i = 0; i < 100; i++)
        {
            Run(1);
            lowest = Mathf.Min(lowest, man.transform.position.y);
        }
        // Over the next 100 frames it never drops below 1.3 and ends at 1.5, so it lands on the
        // ground and does not fall through.
        Assert.True(lowest > 1.3f);
        Assert.Equal(1.5f, man.transform.position.y, 3);
        runner.buttonJump.isClicked = true;
        Run(10);
        Assert.True(man.transform.position.y > 1.8f);
    }
}

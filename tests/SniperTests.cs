using System.Linq;
using Assets.Scripts.Health;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class SniperTests : GameTest
{
    // A small sniper level as a scene holds it: the pools, a UI camera, the main camera with the
    // look script, the scope with its fire button, the player's health with a vignette, one
    // weapon with its HUD, bullet and slot binder, three HUD weapon slots and the switcher.
    class Scene
    {
        public Camera cam;
        public SniperMouse look;
        public SniperScope scope;
        public SniperFireController fire;
        public ButtonClicked fireButton;
        public SniperHealth health;
        public SniperGUIInteraction hud;
        public UISlider reloadSlider;
        public Weapon weapon;
        public SniperWeapon sniperWeapon;
        public SniperTravelBullet bullet;
        public SniperWeaponSwitcher switcher;
        public Transform ui;
    }

    /// <summary>
    /// Hides GameTest's Run. Every step checks that no exception was raised and, if one was, fails
    /// with the whole log.
    /// </summary>
    static new void Run(int frames)
    {
        UnityHost.Step(frames);
        Assert.True(UnityHost.Exceptions == 0, string.Join("\n", UnityHost.Log));
    }

    static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

    /// <summary>
    /// The object starts inactive, so components added to it get their fields set before Awake and
    /// OnEnable run when it is activated. Every builder here activates only after the wiring is
    /// done.
    /// </summary>
    static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    // One weapon of the type with its HUD, bullet and slot button (a box the UI camera can hit).
    static SniperWeapon AddWeapon(Scene s, GlobalStatistics.JEWeapon.Weapons type, float damage, int mag)
    {
        var hudGo = Inactive(type + "HUD", s.ui);
        var hud = Add<SniperGUIInteraction>(hudGo);
        hud.sniperScope = s.scope;
        var reload = new GameObject("Reload");
        reload.transform.parent = hudGo.transform;
        Add<UISlider>(reload);
        hud.reloadAnimation = reload;
        hud.bulletAnchor = new GameObject("Bullets");
        hud.bulletAnchor.transform.parent = hudGo.transform;
        hud.bulletSprite = new GameObject("Bullet");
        hud.emptyBulletSprite = new GameObject("EmptyBullet");
        hud.bulletSprite.transform.parent = hud.emptyBulletSprite.transform.parent = hudGo.transform;
        hudGo.SetActive(true);

        // A template left inactive. Shots clone it as "Projectile(Clone)", which Projectile()
        // looks up.
        var projectile = Inactive("Projectile");
        new GameObject("Tracer").transform.parent = projectile.transform;
        var weaponGo = Inactive(type.ToString());
        var weapon = Add<Weapon>(weaponGo);
        weapon.damage = damage;
        // Max and current are set together, so the weapon starts with a full magazine.
        weapon.maxBulletsInMag = weapon.bulletsInMag = mag;
        var w = Add<SniperWeapon>(weaponGo);
        w.weaponType = type;
        w.guiInteraction = hud;
        w.zoomCamera = new GameObject("ZoomCamera");
        w.zoomObject = new GameObject(type + "Scope");
        // Each zoom array holds one entry per level and must match zoomLevels = 3. Level 0 means
        // 40 field of view, sensitivity 1 and vignette alpha 0.5.
        w.ZoomLevels = new[] { 40f, 20f, 10f };
        w.zoomLevels = 3;
        w.sensitivity = new[] { 1f, 0.5f, 0.25f };
        w.vignetteZoomAlpha = new[] { 0.5f, 0.7f, 0.9f };
        w.springMovementFactorZoom = new[] { 1f, 1f, 1f };
        w.bulletCode = Add<SniperTravelBullet>(weaponGo);
        w.bulletCode.projectile = projectile;
        w.bulletCode.bulletSpeed = 500f;
        weaponGo.SetActive(true);

        var binderGo = Inactive(type + "Button", s.ui);
        var binder = Add<JEGUIWeaponBinder>(binderGo);
        binder.weaponType = type;
        binder.buttonClicked = Add<ButtonClicked>(binderGo);
        // The collider lets a tap cast through the UI camera hit the button.
        Add<BoxCollider>(binderGo);
        binderGo.SetActive(true);
        return w;
    }

    static Scene Build(float damage = 50f, int mag = 5, Weapon.FireType mode = Weapon.FireType.SingleBullet,
        GlobalStatistics.JEWeapon.Weapons[] slots = null, int hudSlots = 3, params GlobalStatistics.JEWeapon.Weapons[] weapons)
    {
        var s = new Scene();
        Add<JERecyclePoolManager>(new GameObject("Pools"));
        var ui = new GameObject("UI Camera");
        // Far below the scene, so the UI's colliders (the 150-radius limit sphere among them) sit
        // well away from the bullets, the melee sphere and the targets near the origin.
        ui.transform.position = new Vector3(0, -1000, 0);
        Add<Camera>(ui);
        Add<UICamera>(ui);

        var camGo = Inactive("Main Camera");
        s.cam = Add<Camera>(camGo);
        s.look = Add<SniperMouse>(camGo);
        camGo.SetActive(true);
        var joystick = new GameObject("Joystick");
        joystick.transform.parent = ui.transform;
        Add<UIJoystick>(joystick);

        // Stays inactive until the scope is wired to it. The scope is activated first, on the line
        // before this object.
        var fireGo = Inactive("FireControl", ui.transform);
        var buttonRoot = new GameObject("FireButtonRoot");
        buttonRoot.transform.parent = ui.transform;
        var button = new GameObject("FireButton");
        button.transform.parent = buttonRoot.transform;
        s.fireButton = Add<ButtonClicked>(button);
        s.fire = Add<SniperFireController>(fireGo);
        s.fire.buttonClicked = s.fireButton;
        s.fire.collisionButton = Add<SphereCollider>(Inactive("ButtonRadius", ui.transform));
        s.fire.collisionLimit = Add<SphereCollider>(Inactive("LimitRadius", ui.transform));
        s.fire.collisionLimit.radius = 3f;

        var scopeGo = Inactive("Scope");
        s.scope = Add<SniperScope>(scopeGo);
        // Main and scope camera are one camera, so the field of view read from s.cam shows the
        // zoom.
        s.scope.mainCamera = s.scope.scopeCamera = s.cam;
        s.scope.joystickControl = joystick;
        s.scope.guiFireButton = s.fire;
        s.fire.sniperScope = s.scope;
        scopeGo.SetActive(true);
        fireGo.SetActive(true);

        var player = Inactive("Player");
        Add<Animation>(player);
        Add<ActionBase>(player);
        Add<HealthBase>(player);
        s.health = Add<SniperHealth>(player);
        s.health.vignette = Add<UISprite>(new GameObject("Vignette"));
        player.SetActive(true);

        // Must be set before AddWeapon, which parents each HUD and slot button under it.
        s.ui = ui.transform;
        var w = AddWeapon(s, GlobalStatistics.JEWeapon.Weapons.AWPMagnum, damage, mag);
        w.weapon.fireMode = mode;
        s.weapon = w.weapon;
        s.sniperWeapon = w;
        s.hud = w.guiInteraction;
        s.reloadSlider = w.guiInteraction.reloadAnimation.GetComponent<UISlider>();
        s.bullet = w.bulletCode;
        foreach (var extra in weapons)
            AddWeapon(s, extra, damage, mag);
        if (slots != null)
            Add<JEDebugSelectedWeapons>(new GameObject("DebugWeapons")).weapons = slots;

        for (int i = 0; i < hudSlots; i++)
        {
            var slot = Inactive("WeaponSlot" + i, ui.transform);
            // Three slots sit at x = -2, 0 and 2, 10 in front of the UI camera, so each can be hit
            // on screen.
            slot.transform.localPosition = new Vector3(i * 2f - 2f, -2f, 10f);
            Add<JEHUDWeaponSlot>(slot).weaponSlot = i;
            slot.SetActive(true);
        }
        // The switcher goes on an active object, so its Awake runs at once. It must come last,
        // after the weapons, binders and HUD slots above exist.
        s.switcher = Add<SniperWeaponSwitcher>(new GameObject("Switcher"));
        return s;
    }

    // A target as simple as a scene allows: a kinematic body with a box and health.
    static HealthBase Target(string name, Vector3 at, float health = 100f, System.Action<GameObject> before = null)
    {
        var go = Inactive(name);
        // The callback runs before the collider, body and health are added and before activation.
        // Children or components it adds (a head box, an EnemyAttack) are already there when
        // HealthBase wakes.
        if (before != null) before(go);
        go.transform.position = at;
        Add<BoxCollider>(go);
        // Kinematic, so the target neither falls nor is pushed by hits between frames.
        Add<Rigidbody>(go).isKinematic = true;
        var hb = Add<HealthBase>(go);
        hb.MaxHealth = hb.CurrentHealth = health;
        go.SetActive(true);
        return hb;
    }

    /// <summary>
    /// The button is held for the given frames, then one more frame runs so the release is seen. A
    /// shot that fires on release needs that extra frame.
    /// </summary>
    static void Click(int frames = 1)
    {
        Input.SetMouseButton(0, true);
        Run(frames);
        Input.SetMouseButton(0, false);
        Run(1);
    }

    [Fact]
    public void FireButtonShootsTravellingBulletThatDamagesTarget()
    {
        // A HUD may hold fewer slots than the switcher has room for.
        var s = Build(hudSlots: 2);
        var target = Target("Zombie", new Vector3(0, 0, 30));
        target.gameObject.AddComponent<SniperCountHit>();
        // A flat falloff of 1 keeps the damage at the full 50 at any range, so 100 health ends at
        // 50.
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        int pre = 0, fired = 0;
        s.scope.OnPreFireWeapon += () => pre++;
        s.scope.OnFireWeapon += () => fired++;
        Run(3);
        Assert.True(s.scope.enableAim);
        Assert.Same(s.sniperWeapon, s.scope.CurrentWeapon);

        Click();
        Assert.Equal(1, GlobalStatistics.SniperShotsFired);
        Assert.Equal(4, s.weapon.bulletsInMag);
        Assert.Equal(1, pre);
        Assert.Equal(1, fired);
        // The shot's recoil lifts the pitch.
        Assert.True(s.look.RotationY > 0f);
        // At 10 a frame the bullet covers the 30 to the target in 3 frames; 10 leaves room.
        Run(10);
        Assert.Equal(50f, target.CurrentHealth, 3);
        Assert.Single(GlobalStatistics.HitDescriptors);
        Assert.Equal(1, GlobalStatistics.TotalHits);

        // A fire control without its button takes no input.
        s.fire.buttonClicked = null;
        Click();
        Assert.Equal(1, GlobalStatistics.SniperShotsFired);
    }

    static int ActiveChildren(Transform t)
    {
        int n = 0;
        foreach (Transform c in t) if (c.gameObject.activeSelf) n++;
        return n;
    }

    [Fact]
    public void MeleeHitsEachBodyInItsSphereOnceAndStunsIt()
    {
        var s = Build(damage: 30f);
        s.weapon.attackType = Globals.AttackType.Melee;
        s.bullet.stunTime = 2f;
        EnemyAttack attack = null;
        // The head adds a second collider to the same body. Health ends at 70 rather than 40, so
        // the body is hit once.
        var zombie = Target("Zombie", new Vector3(0, 0, 2.5f), 100f, go =>
        {
            var head = new GameObject("Head");
            head.transform.parent = go.transform;
            head.transform.localPosition = new Vector3(0, 1, 0);
            Add<BoxCollider>(head);
            attack = Add<EnemyAttack>(go);
            // Disabled so the enemy does nothing of its own. The test only reads the stun written
            // into it.
            attack.enabled = false;
        });
        var far = Target("Far", new Vector3(0, 0, 10));
        Run(3);

        Click();
        Run(2);
        Assert.Equal(70f, zombie.CurrentHealth, 3);
        Assert.Equal(100f, far.CurrentHealth);
        Assert.Single(GlobalStatistics.HitDescriptors);
        // A 2 s stun sets the walk speed factor to 0 for stunTime.
        Assert.Equal(0f, attack.walkSpeedFactor);
        Assert.Equal(2f, attack.walkSpeedAffectDuration);
    }

    [Fact]
    public void EmptyMagazineOrReloadKeyReloadsWithSliderAndAmmoSprites()
    {
        var s = Build(mag: 2);
        s.weapon.reloadTime = 0.5f;
        s.hud.reloadButton = Add<ButtonClicked>(new GameObject("ReloadButton"));
        Run(3);
        Run(1);
        Assert.Equal(2, ActiveChildren(s.hud.bulletAnchor.transform) - 0);
        Click();
        // Frames between the shots let the weapon's pause after firing pass.
        Run(15);
        Click();
        Assert.Equal(2, GlobalStatistics.SniperShotsFired);
        Assert.True(UnityHost.RunUntil(() => s.hud.IsReloading, 20));
        Assert.Equal(1, GlobalStatistics.Reloads);
        // A click while reloading fires nothing.
        Click();
        Assert.Equal(2, GlobalStatistics.SniperShotsFired);

        float last = -1f;
        while (s.hud.IsReloading)
        {
            // The reload slider never goes back while it fills.
            Assert.True(s.reloadSlider.value >= last);
            last = s.reloadSlider.value;
            Run(1);
        }
        Assert.True(last > 0.9f);
        Assert.Equal(2, s.weapon.bulletsInMag);
        Run(2);
        Assert.Equal(2, ActiveChildren(s.hud.bulletAnchor.transform));
        Click();
        Run(15);
        Assert.Equal(1, s.weapon.bulletsInMag);
        // R reloads a magazine that is only partly empty.
        Input.SetKey(KeyCode.R, true);
        Run(1);
        Input.SetKey(KeyCode.R, false);
        Run(2);
        Assert.True(s.hud.IsReloading);
        Assert.Equal(2, GlobalStatistics.Reloads);
        Run(10);
        // 10 frames of 0.02 s is 0.2 s of a 0.5 s reload, so about 0.4 of the slider; 0.2 leaves a
        // margin.
        Assert.True(s.reloadSlider.value > 0.2f);
        Assert.True(UnityHost.RunUntil(() => !s.hud.IsReloading, 100));
        Assert.Equal(2, s.weapon.bulletsInMag);
    }

    [Fact]
    public void CrosshairKicksOnShotSpreadsWithWeaponAndHidesWhileReloading()
    {
        // A magazine of 1 makes the single shot start a reload, which hides the crosshair.
        var s = Build(mag: 1);
        s.hud.centerCrosshair = new GameObject("Crosshair");
        s.hud.centerCrosshair.transform.parent = s.hud.transform;
        var part = new GameObject("Left");
        part.transform.parent = s.hud.transform;
        s.hud.crosshairParts.Add(new SniperGUIInteraction.CrosshairPart { crosshairPart = part, dir = Vector3.left, minDistance = 0.1f, maxDistance = 2f, partMovement = new AnimationCurve() });
        // A stiff spring lets the crosshair part settle within the frames run here.
        s.hud.crosshairSpring.Stiffness = 400f;
        s.weapon.spreadAmount = 0.049f;
        Run(400);
        Assert.Equal(-1f, part.transform.localPosition.x, 2);
        Input.SetMouseButton(0, true);
        Run(1);
        Input.SetMouseButton(0, false);
        Run(1);
        Run(3);
        Assert.True(part.transform.localPosition.x < -1.2f);
        Assert.True(UnityHost.RunUntil(() => s.hud.IsReloading, 20));
        Run(1);
        Assert.False(part.activeSelf);
        Assert.False(s.hud.centerCrosshair.activeSelf);
        Run(200);
        Assert.True(part.activeSelf);
        Assert.Equal(-1f, part.transform.localPosition.x, 1);
    }

    [Fact]
    public void AimEasesFieldOfViewToZoomLevelWithSensitivityBreathAndVignette()
    {
        var s = Build();
        // The levels are replaced after Build, so zoom level 0 now means 30.
        s.sniperWeapon.ZoomLevels = new[] { 30f, 20f, 10f };
        s.scope.breathInComplete = Add<JESoundClip>(new GameObject("BreathIn"));
        s.scope.breathInComplete.clip = new AudioClip { length = 1f };
        s.scope.breathOutComplete = Add<JESoundClip>(new GameObject("BreathOut"));
        s.scope.breathOutComplete.clip = new AudioClip { length = 1f };
        Run(200);
        Assert.Equal(30f, s.cam.fieldOfView, 3);
        Assert.Equal(1f, s.look.sensitivty);
        Assert.Equal(0.5f, s.health.vignette.alpha, 3);
        s.sniperWeapon.ZoomIn();
        Run(1);
        float fov = s.cam.fieldOfView;
        // One frame after ZoomIn the field of view lies between the two levels, so it is eased,
        // not set at once.
        Assert.True(fov < 30f && fov > 20f, "fov " + fov);
        Run(100);
        Assert.Equal(20f, s.cam.fieldOfView, 3);
        Assert.Equal(0.5f, s.look.sensitivty);
        Assert.Equal(0.7f, s.health.vignette.alpha, 3);
        s.sniperWeapon.ForceZoomLevel(2);
        // Level 2 is the last of the three.
        Assert.True(s.sniperWeapon.MaxZoomReached());
        Run(100);
        Assert.Equal(10f, s.cam.fieldOfView, 3);
        s.sniperWeapon.ZoomOut();
        Run(100);
        Assert.Equal(20f, s.cam.fieldOfView, 3);

        Input.SetMouseButton(0, true);
        Run(5);
        Assert.True(s.scope.holdBreath);
        // The breath builds over frames rather than all at once.
        Assert.True(s.scope.breathInOutModifier > 0f && s.scope.breathInOutModifier < 1f);
        Run(20);
        Assert.True(s.scope.breathInComplete.Playing);
        Assert.Equal(1f, s.scope.breathInOutModifier);
        // A full breath halves the zoom level's sensitivity.
        Assert.Equal(0.25f, s.look.sensitivty, 3);
        Input.SetMouseButton(0, false);
        Run(2);
        Assert.True(s.scope.breathInOutModifier < 1f);
        Run(20);
        Assert.True(s.scope.breathOutComplete.Playing);

        // A press let go while aim was taken away fires nothing when aim comes back.
        int shots = GlobalStatistics.SniperShotsFired;
        Input.SetMouseButton(0, true);
        Run(5);
        s.scope.enableAimClick = true;
        Run(3);
        Input.SetMouseButton(0, false);
        Run(3);
        s.scope.enableAimClick = true;
        Run(5);
        Assert.True(s.scope.enableAim);
        Assert.Equal(shots, GlobalStatistics.SniperShotsFired);
    }

    [Fact]
    public void HeldBreathChargesShotByCurveAndGlowsScope()
    {
        // 10 base damage against a 1000-health wall makes the charged damage easy to read.
        var s = Build(damage: 10f, mag: 5);
        var reached = Add<OnTriggerInteraction>(new GameObject("Reached"));
        var ended = Add<OnTriggerInteraction>(new GameObject("Ended"));
        var reachedMark = new GameObject("ReachedMark");
        var endedMark = new GameObject("EndedMark");
        reachedMark.SetActive(false);
        endedMark.SetActive(false);
        reached.activate = new Object[] { reachedMark };
        ended.activate = new Object[] { endedMark };
        s.sniperWeapon.powerLevels.Add(new SniperScope.PowerChargeLevels { powerLevel = 0.5f, onPowerChargedStepReached = reached, onPowerChargedStepEnded = ended });
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        var glowScope = Inactive("PowerScope");
        var power = Add<SniperPowerUpScope>(glowScope);
        power.weaponsToAutoBindOn = new[] { GlobalStatistics.JEWeapon.Weapons.AWPMagnum };
        power.glow = new GameObject("Glow");
        power.glow.SetActive(false);
        power.mainScope = new GameObject("ScopeModel");
        Add<MeshRenderer>(power.mainScope).sharedMaterial = new Material(Shader.Find("Rim"));
        glowScope.SetActive(true);
        var target = Target("Wall", new Vector3(0, 0, 30), 1000f);
        // A 40 by 40 wall leaves a charged, spread shot no room to miss.
        target.transform.localScale = new Vector3(40, 40, 1);
        Run(3);
        Assert.Same(power, s.sniperWeapon.powerUpScope);

        Input.SetMouseButton(0, true);
        Run(20);
        // No charge builds before the player's level reaches the scope's required level.
        Assert.Equal(0f, s.scope.shakeStart);
        GlobalStatistics.level = s.scope.levelReqPowerCharge;
        Run(30);
        Assert.True(s.scope.shakeStart > 0f && s.scope.shakeStart < 1f);
        Assert.True(power.lastPower > 0f);
        Run(300);
        Assert.Equal(1f, s.scope.shakeStart);
        Assert.True(reachedMark.activeSelf);
        Assert.True(power.glow.activeSelf);
        Input.SetMouseButton(0, false);
        Run(1);
        Assert.Equal(1, GlobalStatistics.SniperShotsFired);
        Assert.True(endedMark.activeSelf);
        Assert.False(power.glow.activeSelf);
        Run(5);
        // The charged shot deals between 20 and 45, 2 to 4.5 times the 10 base damage.
        Assert.True(target.CurrentHealth <= 980f && target.CurrentHealth >= 955f, "health " + target.CurrentHealth);

        // A scope listed for a weapon that is not there yet binds to it once it comes.
        var late = Add<SniperPowerUpScope>(new GameObject("OldGunScope"));
        late.weaponsToAutoBindOn = new[] { GlobalStatistics.JEWeapon.Weapons.OldGun };
        Run(2);
        var oldGun = AddWeapon(s, GlobalStatistics.JEWeapon.Weapons.OldGun, 10f, 5);
        Run(2);
        Assert.Same(late, oldGun.powerUpScope);
    }

    [Fact]
    public void MouseTurnsViewClampedWithFrameDeltaAcrossTheWrapAndDeathSpin()
    {
        var s = Build();
        Run(3);
        // 50 a frame turns far enough in 200 frames for the yaw to wrap.
        Input.SetAxis("Mouse X", 50f);
        Run(1);
        Assert.True(s.look.RotationX > 0f);
        bool wrapped = false;
        for (int i = 0; i < 200; i++)
        {
            float before = s.look.RotationX;
            Run(1);
            // The value drops once the yaw wraps.
            wrapped |= s.look.RotationX < before;
            Assert.True(s.look.FrameDelta.x < 0f, "frame " + i + " delta " + s.look.FrameDelta.x);
        }
        Assert.True(wrapped);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 50f);
        Run(30);
        // Pitch stops at 60 however long the mouse pushes.
        Assert.Equal(60f, s.look.RotationY);
        Input.SetAxis("Mouse Y", 0f);
        Run(30);
        float y = s.look.RotationY;
        SniperMouse.Death();
        Run(20);
        Assert.True(s.look.RotationY < y - 5f);
    }

    [Fact]
    public void StoredSensitivityAndGyroSettingDriveTheLook()
    {
        // Stored before Build, so SniperMouse reads both settings when it wakes.
        SniperMouse.SetSensitivity(0.8f);
        Assets.Scripts.System.Security.JEDataAccess.SetInt("GyroSetting", 1);
        var s = Build();
        var gyro = Add<JEGyroController>(new GameObject("Gyro"));
        s.look.gyroController = gyro;
        Assert.Equal(0.8f, s.look.inputSensitivity, 3);
        Assert.True(s.look.accelerometerControls);
        Assert.True(Input.gyro.enabled);
        // Gravity straight along -z is a device lying flat. Tilting it along x turns the yaw.
        Input.gyro.gravity = new Vector3(0, 0, -1);
        Run(3);
        Assert.True(gyro.GyroActive);
        Input.gyro.gravity = new Vector3(0.3f, 0, -1);
        Run(10);
        Assert.True(s.look.RotationX > 0.1f);
        SniperMouse.SetGyro(false);
        Assert.False(s.look.accelerometerControls);
    }

    // A finger tap on a UI object, sent through the UI camera as NGUI would.
    static void Tap(GameObject button)
    {
        // The screen point of the button as the UI camera sees it.
        Vector2 at = UICamera.currentCamera.WorldToScreenPoint(button.transform.position);
        Input.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
        Run(1);
        Input.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Ended });
        Run(1);
        // Clearing the touches and running a frame leaves no finger down for the next input.
        Input.SetTouches();
        Run(1);
    }

    static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        Run(1);
        Input.SetKey(key, false);
        Run(1);
    }

    [Fact]
    public void SlotButtonsAndKeysSelectWeaponCopyFactorsAndRefillOthers()
    {
        var rifleType = GlobalStatistics.JEWeapon.Weapons.HuntingRifle_LVL1;
        var s = Build(slots: new[] { GlobalStatistics.JEWeapon.Weapons.AWPMagnum, GlobalStatistics.JEWeapon.Weapons.None, rifleType }, weapons: rifleType);
        var rifle = GlobalStatistics.guiBinderWeapons[rifleType];
        // A magazine of 1 lets a single click empty it and start a reload.
        rifle.weapon.maxBulletsInMag = rifle.weapon.bulletsInMag = 1;
        // The factors are set on the scope before startup, so the switcher copies them to
        // whichever weapon is chosen.
        s.scope.DamageFactor = 1.5f;
        s.scope.ReloadSpeedFactor = 0.5f;
        s.scope.ammoLevel = 2;
        Run(3);
        Assert.Same(s.sniperWeapon, s.scope.CurrentWeapon);
        Assert.Equal(KeyCode.A, s.sniperWeapon.weaponBinder.buttonClicked.clickTrigger);
        Assert.Equal(1.5f, s.weapon.DamageFactor);
        Assert.True(s.sniperWeapon.zoomObject.activeSelf);
        Assert.False(rifle.zoomObject.activeSelf);

        Tap(rifle.weaponBinder.gameObject);
        Assert.Same(rifle, s.scope.CurrentWeapon);
        Assert.Equal(1.5f, rifle.weapon.DamageFactor);
        Assert.Equal(0.5f, rifle.weapon.ReloadSpeedFactor);
        // With a magazine of 1 and ammo level 2 the test expects 3.
        Assert.Equal(3f, rifle.weapon.internalMaxBullets);
        Assert.False(s.sniperWeapon.zoomObject.activeSelf);
        Assert.False(s.hud.enabled);
        Assert.True(rifle.zoomObject.activeSelf);

        Click();
        Assert.Equal(0, rifle.weapon.bulletsInMag);
        Assert.True(UnityHost.RunUntil(() => rifle.guiInteraction.IsReloading, 20));
        Key(KeyCode.A);
        Assert.Same(s.sniperWeapon, s.scope.CurrentWeapon);
        // The rifle finishes reloading while it is switched out: 3 rounds once it is back.
        Run(100);
        Assert.Equal(3, rifle.weapon.bulletsInMag);
        Key(KeyCode.S);
        Assert.Same(s.sniperWeapon, s.scope.CurrentWeapon);
    }

    [Fact]
    public void AnEmptyFirstSlotLeavesTheOtherWeaponsAloneUntilOneIsTapped()
    {
        var rifleType = GlobalStatistics.JEWeapon.Weapons.HuntingRifle_LVL1;
        var s = Build(slots: new[] { GlobalStatistics.JEWeapon.Weapons.None, rifleType, GlobalStatistics.JEWeapon.Weapons.None }, weapons: rifleType);
        var rifle = GlobalStatistics.guiBinderWeapons[rifleType];
        GameObject offMark;
        rifle.weaponBinder.DeActivate = Marker("RifleOff", out offMark);
        Run(3);
        // Cleared after startup, so any deactivation sent again in later frames would show.
        offMark.SetActive(false);
        Run(2);
        Assert.False(offMark.activeSelf);
        Tap(rifle.weaponBinder.gameObject);
        Assert.Same(rifle, s.scope.CurrentWeapon);
    }

    [Fact]
    public void WeaponModelSwaysOnItsSpringWithTheLookAndSettles()
    {
        var s = Build();
        var model = new GameObject("Model");
        model.transform.parent = s.weapon.transform;
        model.transform.localPosition = new Vector3(0, -0.2f, 0.5f);
        s.weapon.weaponModel = model;
        Run(3);
        Input.SetAxis("Mouse X", 5f);
        Run(3);
        Assert.True(Mathf.Abs(model.transform.localPosition.x) > 0.05f);
        Input.SetAxis("Mouse X", 0f);
        Run(400);
        // Back at rest on both axes once the mouse stops.
        Assert.Equal(0f, model.transform.localPosition.x, 2);
        Assert.Equal(-0.2f, model.transform.localPosition.y, 2);
    }

    [Fact]
    public void CameraShakeJittersAndSettlesBackToItsPose()
    {
        var s = Build();
        s.cam.transform.position = new Vector3(1, 2, 3);
        Run(3);
        // A 0.1 s shake is over within the 15 frames that follow.
        SniperScope.shake.DoShake(0f, 0.1f);
        Run(1);
        Assert.NotEqual(new Vector3(1, 2, 3), s.cam.transform.position);
        Run(15);
        Assert.False(SniperScope.shake.Shaking);
        Assert.Equal(new Vector3(1, 2, 3), s.cam.transform.position);

        var trigger = Inactive("ShakeTrigger");
        Add<JECameraShakeTrigger>(trigger).delay = 0.1f;
        trigger.SetActive(true);
        // The trigger switches its own object off at once.
        Assert.False(trigger.activeSelf);
        Run(3);
        Assert.False(SniperScope.shake.Shaking);
        // 3 frames of 0.02 s is 0.06 s, short of the 0.1 s delay; 7 frames is 0.14 s, past it.
        Run(4);
        Assert.True(SniperScope.shake.Shaking);
        Run(200);
        Assert.Equal(new Vector3(1, 2, 3), s.cam.transform.position);
    }

    // The heart prefab: a binder whose five state triggers each switch on a marker of their own.
    static GameObject HeartPrefab()
    {
        // Inactive, so each copy is wired before its binder wakes.
        var heart = Inactive("Heart");
        var binder = Add<SniperHeartBinder>(heart);
        OnTriggerInteraction State(string name)
        {
            var go = new GameObject(name);
            go.transform.parent = heart.transform;
            var mark = new GameObject(name + "Mark");
            mark.transform.parent = go.transform;
            mark.SetActive(false);
            var t = Add<OnTriggerInteraction>(go);
            t.activate = new Object[] { mark };
            return t;
        }
        binder.onFull = State("Full");
        binder.onHalf = State("Half");
        binder.onFullBeating = State("FullBeating");
        binder.onHalfBeating = State("HalfBeating");
        binder.onBrokenHeart = State("Broken");
        return heart;
    }

    static bool Marked(SniperHeartBinder heart, string state)
    {
        return heart.transform.Find(state + "/" + state + "Mark").gameObject.activeSelf;
    }

    [Fact]
    public void HeartsFollowHealthDamageFlashesAndShakesAndDeathSpins()
    {
        var s = Build();
        var hb = s.health.healthBase;
        // 90 health gives three hearts of 30 each.
        hb.MaxHealth = hb.CurrentHealth = 90f;
        s.health.prefabHeart = HeartPrefab();
        s.health.heartLocation = new GameObject("Hearts");
        s.health.heartLocation.transform.parent = s.ui;
        s.health.createHeartsInstant = true;
        Run(3);
        var hearts = s.health.heartLocation.GetComponentsInChildren<SniperHeartBinder>();
        Assert.Equal(3, hearts.Length);
        Assert.Equal(Vector3.one, hearts[0].transform.localScale);
        Assert.Equal(5, hearts[2].currentState);
        Color rest = s.health.vignette.color;

        Run(50);
        // 45 left: the third heart (60 to 90) breaks, and the second (30 to 60) holds 15 of 30, so
        // it shows half.
        hb.DoDamage(45f);
        Run(2);
        Assert.True(Marked(hearts[2], "Broken"));
        Assert.Equal(3, hearts[1].currentState);
        Assert.True(Marked(hearts[1], "Half"));
        Assert.True(s.scope.takingDamage);
        Assert.NotEqual(rest, s.health.vignette.color);
        Assert.True(SniperScope.shake.Shaking);
        Run(20);
        // A 5 point hit does not start a new shake.
        hb.DoDamage(5f);
        Run(2);
        Assert.False(SniperScope.shake.Shaking);
        Run(120);
        Assert.False(s.scope.takingDamage);

        // 10 left: the last heart shows half and beats.
        hb.DoDamage(30f);
        Run(2);
        Assert.Equal(3, hearts[0].currentState);
        Assert.True(Marked(hearts[0], "HalfBeating"));
        float y = s.look.RotationY;
        hb.DoDamage(30f);
        Run(2);
        Assert.True(hb.IsDead);
        Assert.True(Marked(hearts[0], "Broken"));
        Run(20);
        Assert.True(s.look.RotationY < y - 5f);
    }

    [Fact]
    public void HeartsRefillWhenHealthComesBackFromZero()
    {
        var s = Build();
        var hb = s.health.healthBase;
        hb.MaxHealth = hb.CurrentHealth = 90f;
        s.health.prefabHeart = HeartPrefab();
        s.health.heartLocation = new GameObject("Hearts");
        s.health.createHeartsInstant = true;
        var heal = Add<JEConsumeItem>(new GameObject("Medkit"));
        heal.healHealth = 40f;
        Run(3);
        // Death must not destroy the player, so the medkit can still heal it.
        hb.GetComponent<ActionBase>().OnDeathEventDestroy = go => { };
        hb.DoDamage(100f);
        Run(2);
        Assert.Equal(0f, hb.CurrentHealth);
        // 40 health refills the first heart (30) and puts 10 of 30 in the second.
        Assert.True(heal.Consume());
        Run(2);
        var hearts = s.health.heartLocation.GetComponentsInChildren<SniperHeartBinder>();
        Assert.True(Marked(hearts[0], "Full"));
        Assert.True(Marked(hearts[1], "Half"));
        Assert.Equal(3, hearts[1].currentState);

        // Health driven more than a heart below zero still ends the hearts' update (here: within 5 s).
        hb.AddHealth(-130f);
        // The step runs off the test thread with a 5 s wait, so hearts that never finish updating
        // fail the test instead of hanging it. Step is called without Run, so exceptions are
        // checked on the next line.
        Assert.True(System.Threading.Tasks.Task.Run(() => UnityHost.Step(2)).Wait(5000));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    static GameObject Projectile() { return GameObject.Find("Projectile(Clone)"); }

    [Fact]
    public void BulletHitAtTheEndOfItsStepCountsAndTheNextShotStartsFresh()
    {
        var s = Build();
        // No lift and no spread keep the bullet on the z axis.
        s.scope.liftFactor = 0f;
        s.weapon.spreadAmount = 0f;
        s.sniperWeapon.spreadOnCharge = new AnimationCurve(new Keyframe(0, 0));
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        // The box is 1 deep, so its near face sits 0.3 + 10 - 0.005 = 10.295 along z. The bullet
        // starts at 0.3 and moves 10 a frame, so the face lies 0.005 short of where its first step
        // ends, and the hit has to be found at the very end of that step.
        var target = Target("Zombie", new Vector3(0, 0, 0.3f + 10f - 0.005f + 0.5f));
        Run(3);
        Click();
        Run(2);
        Assert.Equal(50f, target.CurrentHealth, 3);
        Assert.Single(GlobalStatistics.HitDescriptors);
        target.gameObject.SetActive(false);
        // A bush the bullet passes swaps to its shot look only while the bullet flies.
        var bush = new GameObject("Bush");
        // The bush stands past the first step, where the bullet only flies by.
        bush.transform.position = new Vector3(0, 0, 20);
        Add<BoxCollider>(bush);
        var swap = Add<JECollisionInteractionActivation>(bush);
        swap.sphere = bush;
        swap.activate = new GameObject[0];
        Run(15);
        Click();
        // One step of 10 from its start at 0.3.
        Assert.Equal(10.3f, Projectile().transform.position.z, 2);
        Run(15);
        Assert.True(bush.activeSelf);
    }

    [Fact]
    public void BulletPiercesScaledByMaterialAndCountsOneHitPerShot()
    {
        var s = Build(damage: 50f);
        s.weapon.PiercingAbility = 1f;
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 0.5f));
        var wood = Inactive("WoodMaterial");
        var manager = Add<Assets.Scripts.Base.JEMaterialManager>(wood);
        manager.material = Assets.Scripts.Base.JEMaterialManager.MaterialType.Wood;
        // A wooden door with stopping power 50 halves what the bullet carries through, so the
        // zombie takes 50 × 0.5 × its factor.
        manager.stoppingPower = 50f;
        wood.SetActive(true);
        var door = Target("Door", new Vector3(0, 0, 20), 1000f, go =>
        {
            Add<Assets.Scripts.Base.JEMaterial>(go).material = Assets.Scripts.Base.JEMaterialManager.MaterialType.Wood;
            Add<SniperCountHit>(go);
        });
        var zombie = Target("Zombie", new Vector3(0, 0, 25), 1000f, go => Add<SniperCountHit>(go));
        // Bodies 8 by 8 across lie on any straight path of the shot.
        door.transform.localScale = zombie.transform.localScale = new Vector3(8, 8, 1);
        // The bullet moves 10 a frame: the door is hit at the end of 20, the zombie at 30.
        float near = s.sniperWeapon.damageDistanceFallOff.Evaluate(20f), far = s.sniperWeapon.damageDistanceFallOff.Evaluate(30f);
        Run(3);
        Click();
        Run(5);
        Assert.Equal(1000f - 50f * near, door.CurrentHealth, 3);
        Assert.Equal(1000f - 50f * 0.5f * far, zombie.CurrentHealth, 3);
        // One shot counts as one hit, though two bodies take damage.
        Assert.Equal(1, GlobalStatistics.TotalHits);
        Assert.Equal(2, GlobalStatistics.HitDescriptors.Count);

        int criticals = 0;
        s.scope.OnCriticalHit += () => criticals++;
        s.scope.nextHitCritical = s.scope.killShot = true;
        s.scope.criticalStrikeMin = s.scope.criticalStrikeMax = 2f;
        Run(15);
        Click();
        Run(5);
        // The test expects the critical kill shot to deal nine times the first shot's damage to
        // each body.
        Assert.Equal(1000f - 50f * near * 9f, door.CurrentHealth, 3);
        Assert.Equal(1000f - 50f * 0.5f * far * 9f, zombie.CurrentHealth, 3);
        // One critical event for each body hit.
        Assert.Equal(2, criticals);
        Assert.Equal(2, GlobalStatistics.TotalHits);
    }

    [Fact]
    public void ConnectedWeaponAimsAroundAllAxesUnlessLimitedToYaw()
    {
        var owner = new GameObject("Turret");
        var anim = Add<Animation>(owner);
        var w = Add<Weapon>(owner);
        foreach (string clip in new[] { "fire", "aim", "idle" })
            anim.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
        w.fire = anim["fire"].clip;
        w.aim = anim["aim"].clip;
        w.idle = anim["idle"].clip;
        w.muzzlePosition = owner.transform;
        w.spreadAmount = 0f;
        // The target is 10 up and 10 ahead, so the aim direction has y ≈ 0.707.
        var target = Target("Zombie", new Vector3(0, 10, 10));
        w.ConnectWithOwner(owner, 1000f, false);
        w.SetTarget(owner.transform, target);
        Run(1);
        w.Aim();
        Assert.True(owner.transform.forward.y > 0.5f);
        // Limited to yaw, the owner stays level after its rotation is reset.
        w.ConnectWithOwner(owner, 1000f, true);
        owner.transform.rotation = Quaternion.identity;
        w.Aim();
        Assert.Equal(0f, owner.transform.forward.y, 3);
    }

    static AnimationClip Clip(Animation anim, string name, float length = 0.5f)
    {
        var clip = new AnimationClip { name = name, length = length };
        anim.AddClip(clip, name);
        return clip;
    }

    static OnTriggerInteraction Marker(string name, out GameObject mark)
    {
        var go = new GameObject(name);
        mark = new GameObject(name + "Mark");
        mark.transform.parent = go.transform;
        mark.SetActive(false);
        var t = Add<OnTriggerInteraction>(go);
        t.activate = new Object[] { mark };
        t.deactivate = new Object[0];
        return t;
    }

    [Fact]
    public void HandgunAimsRecoilsTurnsCylinderAndPlaysReloadClips()
    {
        var s = Build(mag: 2);
        s.weapon.reloadTime = 0.2f;
        var go = s.weapon.gameObject;
        var anim = Add<Animation>(go);
        var hg = Add<JEWeaponHandgunTriggers>(go);
        hg.idle = Clip(anim, "idle");
        hg.idleAim = Clip(anim, "idleAim");
        hg.fire = Clip(anim, "fire");
        hg.fireAim = Clip(anim, "fireAim");
        hg.reload = Clip(anim, "reload");
        hg.reloadEnded = Clip(anim, "reloadEnded");
        hg.reloadAim = Clip(anim, "reloadAim");
        hg.reloadAimEnded = Clip(anim, "reloadAimEnded");
        hg.animationAimUp = Clip(anim, "aimUp");
        hg.animationAimDown = Clip(anim, "aimDown");
        GameObject upMark, downMark;
        hg.aimWeaponUp = Marker("AimUp", out upMark);
        hg.aimWeaponDown = Marker("AimDown", out downMark);
        var aimRoot = new GameObject("AimRoot");
        var aimButton = new GameObject("AimButton");
        aimButton.transform.parent = aimRoot.transform;
        hg.aimUpDown = Add<ButtonClicked>(aimButton);
        hg.rotationObject = new GameObject("Cylinder");
        // 60 per round: 60 after the first shot, 120 after the second.
        hg.rotationPerBulletFired = new Vector3(0, 0, 60);
        hg.trigger = new GameObject("Trigger");
        hg.triggerRotation = new Vector3(30, 0, 0);
        hg.fireTranslationPart = new GameObject("Slide");
        hg.fireTranslationDirection = new Vector3(0, 0, -1);
        // The slide moves back 0.05 at 0.1 s and is home at 0.2 s.
        hg.fireTranslationDistance = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 0.05f), new Keyframe(0.2f, 0));
        var shot = Add<JESoundClip>(new GameObject("ShellSound"));
        shot.clip = new AudioClip { length = 1f };
        var click = Add<JESoundClip>(new GameObject("ClickSound"));
        click.clip = new AudioClip { length = 1f };
        // The shell sound waits 0.1 s; the click has no delay.
        hg.commonFireEffects = new[] { new JEWeaponHandgunTriggers.Effects { sound = shot, delay = 0.1f }, new JEWeaponHandgunTriggers.Effects { sound = click } };
        hg.bulletZoomFiredEffects = new[] { new JEWeaponHandgunTriggers.BulletFiredEffect { effect = new GameObject("Smoke") } };
        s.sniperWeapon.extraTrigger = new SniperWeapon.AWeaponTrigger[] { hg };
        var zoomStick = new GameObject("ZoomStick");
        zoomStick.transform.parent = s.ui;
        s.sniperWeapon.touchZoomJoystick = Add<UIJoystick>(zoomStick);
        Run(3);
        Assert.Same(s.sniperWeapon, hg.owner);
        Assert.True(downMark.activeSelf);
        Assert.True(anim.IsPlaying("idle"));

        Input.SetMouseButton(1, true);
        Run(1);
        Input.SetMouseButton(1, false);
        Run(1);
        Assert.True(hg.stateAim);
        Assert.True(upMark.activeSelf);
        Assert.True(anim.IsPlaying("aimUp"));
        Assert.False(s.hud.crosshairActive);
        Assert.Equal(1, s.sniperWeapon.currentZoomLevel);
        Input.SetAxis("Mouse ScrollWheel", 0.5f);
        Run(1);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Run(2);
        Assert.Equal(2, s.sniperWeapon.currentZoomLevel);

        Input.SetMouseButton(0, true);
        Run(5);
        Assert.NotEqual(Quaternion.identity, hg.trigger.transform.localRotation);
        Input.SetMouseButton(0, false);
        Run(1);
        Assert.True(anim.IsPlaying("fireAim"));
        Run(2);
        // Effects without a delay come with the shot.
        Assert.True(click.Playing);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "Smoke(Clone)");
        Assert.True(hg.fireTranslationPart.transform.localPosition.z < -0.01f);
        Run(5);
        Assert.True(shot.Playing);
        Run(20);
        Assert.Equal(0f, hg.fireTranslationPart.transform.localPosition.z, 3);
        Assert.Equal(60f, hg.rotationObject.transform.localEulerAngles.z, 1);
        Assert.Equal(Quaternion.identity, hg.trigger.transform.localRotation);

        // The second round empties the magazine of 2.
        Click();
        Assert.True(UnityHost.RunUntil(() => s.hud.IsReloading, 20));
        Run(1);
        Assert.True(anim.IsPlaying("reloadAim"));
        // The aim button is hidden while reloading and comes back after.
        Assert.False(aimRoot.activeSelf);
        Assert.Equal(120f, hg.rotationObject.transform.localEulerAngles.z, 1);
        Assert.True(UnityHost.RunUntil(() => !s.hud.IsReloading, 100));
        Run(2);
        Assert.True(anim.IsPlaying("reloadAimEnded"));
        Assert.True(aimRoot.activeSelf);
    }

    [Fact]
    public void MeleeWeaponChargesWhileHeldReleasesRecoilsAndIdles()
    {
        // A magazine of 1 lets the swing start the 0.2 s reload.
        var s = Build(mag: 1);
        s.weapon.attackType = Globals.AttackType.Melee;
        s.weapon.reloadTime = 0.2f;
        var anim = Add<Animation>(s.weapon.gameObject);
        var melee = Add<JEWeaponMeleeTriggers>(s.weapon.gameObject);
        melee.weaponReady = Clip(anim, "ready", 0.1f);
        melee.weaponCharging = Clip(anim, "charge");
        melee.weaponReleaseCharging = Clip(anim, "release", 0.1f);
        melee.idle = Clip(anim, "idle");
        melee.fire = Clip(anim, "swing");
        s.sniperWeapon.extraTrigger = new SniperWeapon.AWeaponTrigger[] { melee };
        Run(3);
        float pitch = s.look.RotationY;
        Input.SetMouseButton(0, true);
        Run(3);
        Assert.True(anim.IsPlaying("charge"));
        Input.SetMouseButton(0, false);
        Run(1);
        Assert.True(anim.IsPlaying("swing"));
        // The swing's recoil drops the pitch.
        Assert.True(s.look.RotationY < pitch - 1f);
        Assert.True(UnityHost.RunUntil(() => anim.IsPlaying("ready"), 40));
        Run(2);
        Assert.True(anim.IsPlaying("idle"));
    }

    // A skill button as the HUD's skill set holds it; JEHUDSkillSlot moves the chosen ones into slots.
    static JEGUISkillBinder Skill(Transform set, GlobalStatistics.JESkill.Skills skill, GlobalStatistics.JESkill.UsageForm usage, float duration, float cooldown = 1f)
    {
        // Inactive, so the skill's fields are set before it wakes.
        var go = Inactive(skill + "Skill", set);
        var b = Add<JEGUISkillBinder>(go);
        b.skill = skill;
        b.usage = usage;
        b.duration = duration;
        b.cooldownDuration = cooldown;
        // One bullet for each use of a shot-limited skill.
        b.fireTriggerNbrBullets = 1;
        b.buttonClicked = Add<ButtonClicked>(go);
        b.durationSlider = Add<UISlider>(new GameObject("Slider"));
        b.valueLabel = Add<UILabel>(new GameObject("Value"));
        go.SetActive(true);
        return b;
    }

    static void SkillSlots(params GlobalStatistics.JESkill.Skills[] chosen)
    {
        // The chosen skills fill the slots in order. Skills not chosen stay in the set.
        Add<JEDebugSelectedSkills>(new GameObject("DebugSkills")).skill = chosen;
        for (int i = 0; i < 3; i++)
            Add<JEHUDSkillSlot>(new GameObject("SkillSlot" + i)).skillSlot = i;
    }

    [Fact]
    public void SkillKeysStartShotLimitedAndTimedSkillsThatEndAndCoolDown()
    {
        var s = Build();
        var set = Add<JEHUDSkillCompleteBinder>(new GameObject("Skills"));
        var dbl = Skill(set.transform, GlobalStatistics.JESkill.Skills.DoubleShot, GlobalStatistics.JESkill.UsageForm.Scope, 1f);
        var focus = Skill(set.transform, GlobalStatistics.JESkill.Skills.Focus, GlobalStatistics.JESkill.UsageForm.Duration, 1f, 2f);
        var crit = Skill(set.transform, GlobalStatistics.JESkill.Skills.CriticalHit, GlobalStatistics.JESkill.UsageForm.Scope, 1f);
        set.skills.AddRange(new[] { dbl, focus, crit });
        SkillSlots(GlobalStatistics.JESkill.Skills.DoubleShot, GlobalStatistics.JESkill.Skills.Focus);
        Run(3);
        Assert.Equal("SkillSlot0", dbl.transform.parent.name);
        Assert.Equal("SkillSlot1", focus.transform.parent.name);
        Assert.Same(set.transform, crit.transform.parent);
        Assert.Equal(KeyCode.Alpha1, dbl.buttonClicked.clickTrigger);
        Assert.Equal(KeyCode.Alpha2, focus.buttonClicked.clickTrigger);
        Assert.Equal("1", dbl.valueLabel.text);

        Key(KeyCode.Alpha1);
        // DoubleShot makes one click fire twice.
        Assert.Equal(2, s.scope.repeatFireTimes);
        Click();
        Assert.Equal(2, GlobalStatistics.SniperShotsFired);
        Run(1);
        Assert.Equal("0", dbl.valueLabel.text);
        Assert.True(dbl.durationSlider.value > 0.9f);
        // 26 frames of a 1 s skill at 0.02 s leaves about half of the slider.
        Run(25);
        Assert.True(dbl.durationSlider.value < 0.6f);
        Run(30);
        Assert.Equal("1", dbl.valueLabel.text);
        Click();
        Assert.Equal(3, GlobalStatistics.SniperShotsFired);

        Key(KeyCode.Alpha2);
        // Focus halves time for its duration.
        Assert.Equal(0.5f, Time.timeScale);
        Run(60);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.True(focus.durationSlider.value > 0.5f);
        // A duration of 1 s in scaled time at half speed is 100 frames; after 110 it has ended.
        Run(50);
        Assert.Equal(1f, Time.timeScale);
        Key(KeyCode.Alpha2);
        // Still cooling down: the 2 s cooldown is 100 frames.
        Assert.Equal(1f, Time.timeScale);
        Run(110);
        Key(KeyCode.Alpha2);
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void AutoAimMarksLiveEnemiesAndTurnsTowardTheNearestInItsRadius()
    {
        var s = Build();
        var ui = s.ui.gameObject;
        var cams = Inactive("Cameras");
        var manager = Add<JECameraManager>(cams);
        manager.gameCamera = s.cam;
        manager.uiCamera = ui.GetComponent<Camera>();
        manager.guiAnchor = ui;
        cams.SetActive(true);
        var lockGo = new GameObject("Lock");
        var locked = Add<UIFollowTarget>(lockGo);
        var pulse = new GameObject("Pulse");
        pulse.transform.parent = lockGo.transform;
        Add<TweenAlpha>(pulse);
        var marker = Inactive("Marker");
        var markerFollow = Add<UIFollowTarget>(marker);
        markerFollow.gameCamera = s.cam;
        markerFollow.uiCamera = manager.uiCamera;
        var group = Add<JEFollowGroup>(new GameObject("AutoAim"));
        group.connectedSkill = GlobalStatistics.JESkill.Skills.AutoAim1;
        group.createMarkers = true;
        group.autoAimAnchor = ui;
        group.autoAimTargetLockedGraphics = lockGo;
        group.autoAimGraphics = markerFollow;
        group.markerLimit = 2;
        group.autoAimRadius = 5f;
        group.autoAimStrength = 20f;
        s.scope.followGroups.Add(group);
        var set = Add<JEHUDSkillCompleteBinder>(new GameObject("Skills"));
        set.skills.Add(Skill(set.transform, GlobalStatistics.JESkill.Skills.AutoAim1, GlobalStatistics.JESkill.UsageForm.Duration, 10f));
        SkillSlots(GlobalStatistics.JESkill.Skills.AutoAim1);
        Transform Zombie(string name, float yaw)
        {
            // 40 ahead at the given yaw. Sideways that is about 1.4 at 2°, 2.8 at 4° and 20 at
            // 30°, so only the first two lie within the 5 radius.
            var hb = Target(name, Quaternion.Euler(0, yaw, 0) * new Vector3(0, 0, 40));
            var torso = new GameObject("TorsoBox");
            torso.transform.parent = hb.transform;
            torso.transform.localPosition = Vector3.zero;
            // The zombie is registered, so auto aim can find it.
            GridManager.AddObject(Globals.TargetType.Zombie, hb.gameObject);
            return torso.transform;
        }
        Zombie("Farther", 4f);
        var nearest = Zombie("Nearest", 2f);
        Zombie("Outside", 30f);
        Run(3);
        Assert.False(lockGo.activeSelf);

        Key(KeyCode.Alpha1);
        Run(1);
        Assert.True(s.scope.activateAutoAim);
        var markers = ui.GetComponentsInChildren<UIFollowTarget>(true).Where(m => m.name == "Marker(Clone)").ToArray();
        Assert.Equal(2, markers.Length);
        Assert.All(markers, m => Assert.True(m.gameObject.activeSelf && m.enabled && m.target != null));
        Assert.True(lockGo.activeSelf);
        Assert.Same(nearest, locked.target);
        Run(100);
        // The view turns toward the nearest zombie at 2° and stays short of it.
        Assert.True(s.look.RotationX > 1f && s.look.RotationX < 2.5f, "yaw " + s.look.RotationX);
        Assert.Same(nearest, locked.target);
    }

    [Fact]
    public void ReferenceManagerGivesIdsAndItsDebugMirrorFiresASecondBullet()
    {
        var s = Build();
        var net = Add<JEMultiplayerReferenceManager>(new GameObject("Net"));
        net.allWeapons.Add(s.sniperWeapon);
        net.allBullets.Add(s.bullet);
        Assert.Equal(0, JEMultiplayerReferenceManager.GetIdByWeapon(s.sniperWeapon));
        Assert.Equal(0, JEMultiplayerReferenceManager.GetIdByBullet(s.bullet));
        // An unknown weapon gets -1.
        Assert.Equal(-1, JEMultiplayerReferenceManager.GetIdByWeapon(null));
        net.debug = true;
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        var target = Target("Zombie", new Vector3(0, 0, 30));
        Run(3);
        Click();
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Projectile(Clone)"));
        Run(5);
        Assert.Equal(2, GlobalStatistics.HitDescriptors.Count);
        // The mirrored bullet hits too, but the target still takes a single 50.
        Assert.Equal(50f, target.CurrentHealth, 3);
    }

    // One item of the level (registered by JEItemBase) with the HUD button prefab of its usage.
    static GlobalStatistics.JEItem Item(GlobalStatistics.JEItem.UsageForm usage, GameObject use, SniperTravelBullet bullet, out JEGUIItemBinder button)
    {
        // Inactive, so the button prefab is fully wired before it wakes.
        var prefab = Inactive("ItemButton");
        button = Add<JEGUIItemBinder>(prefab);
        button.usage = usage;
        button.itemNbrLabel = Add<UILabel>(new GameObject("Count"));
        button.itemNbrLabel.transform.parent = prefab.transform;
        button.itemButtonSelection = Add<ButtonClicked>(prefab);
        GameObject mark;
        button.onEmpty = Marker("Empty", out mark);
        button.onEmpty.transform.parent = prefab.transform;
        prefab.SetActive(true);

        var itemGo = Inactive("Grenades");
        var item = Add<Assets.Scripts.Items.JEItemBase>(itemGo).item;
        item.itemType = GlobalStatistics.JEItem.UsableItems.Grenade;
        item.usage = usage;
        item.throwItem = use;
        item.bulletCode = bullet;
        itemGo.SetActive(true);
        return item;
    }

    static JESelectedItemDisplayer ItemHud(Scene s, int count)
    {
        var debug = Add<JEDebugSelectedItems>(new GameObject("DebugItems"));
        // Only the middle slot holds the grenade item.
        debug.selectItem = new[] { GlobalStatistics.JEItem.UsableItems.None, GlobalStatistics.JEItem.UsableItems.Grenade, GlobalStatistics.JEItem.UsableItems.None };
        debug.itemNbr = new[] { -1, count, -1 };
        debug.itemCountDoesAffectDisc = new[] { true, false, true };
        Add<SniperItemThrower>(new GameObject("Thrower"));
        var hud = Add<JESelectedItemDisplayer>(new GameObject("ItemHud"));
        hud.selectedPositions = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var at = new GameObject("ItemSlot" + i);
            at.transform.parent = s.ui;
            hud.selectedPositions.Add(at);
        }
        return hud;
    }

    [Fact]
    public void SelectedConsumableBecomesKeyedButtonThatHealsAndIsUsedUp()
    {
        var s = Build();
        var medkit = new GameObject("Medkit");
        Add<JEConsumeItem>(medkit).healHealth = 30f;
        JEGUIItemBinder prefab;
        var item = Item(GlobalStatistics.JEItem.UsageForm.Consume, medkit, null, out prefab);
        var hud = ItemHud(s, 2);
        s.health.healthBase.CurrentHealth = 50f;
        Run(5);
        Assert.Equal(0, hud.selectedPositions[0].transform.childCount);
        Assert.Equal(1, hud.selectedPositions[1].transform.childCount);
        Assert.Single(s.scope.itemsBound);
        var button = hud.selectedPositions[1].GetComponentInChildren<JEGUIItemBinder>();
        Assert.Equal(KeyCode.X, button.itemButtonSelection.clickTrigger);
        Assert.Equal("2", button.itemNbrLabel.text);

        Key(KeyCode.X);
        // 50 + 30 = 80; the next use stops at the 100 maximum.
        Assert.Equal(80f, s.health.healthBase.CurrentHealth);
        Assert.Equal(1, item.itemsOnLevel);
        Run(1);
        Assert.Equal("1", button.itemNbrLabel.text);
        Key(KeyCode.X);
        Assert.Equal(100f, s.health.healthBase.CurrentHealth);
        Assert.Equal(0, item.itemsOnLevel);
        Assert.True(button.transform.Find("Empty/EmptyMark").gameObject.activeSelf);
        // With no items left, the key uses nothing.
        Key(KeyCode.X);
        Assert.Equal(0, item.itemsOnLevel);

        // A displayer that starts again binds the item afresh.
        var again = Add<JESelectedItemDisplayer>(new GameObject("ItemHudAgain"));
        again.selectedPositions = hud.selectedPositions;
        Run(2);
        // Binding again does not add the item a second time.
        Assert.Single(s.scope.guiItemBinder);
    }

    [Fact]
    public void SelectedBulletItemReplacesTheBulletUntilUsedUp()
    {
        var s = Build(damage: 10f);
        s.sniperWeapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        var heavy = Add<SniperTravelBullet>(new GameObject("HeavyRounds"));
        heavy.projectile = s.bullet.projectile;
        heavy.bulletSpeed = 500f;
        // Three times the 10 base damage: 100 falls to 70, then by a plain 10 to 60 once the item
        // is gone.
        heavy.factorNormalDamage = 3f;
        JEGUIItemBinder prefab;
        var item = Item(GlobalStatistics.JEItem.UsageForm.None, null, heavy, out prefab);
        ItemHud(s, 1);
        var target = Target("Zombie", new Vector3(0, 0, 30));
        target.transform.localScale = new Vector3(8, 8, 1);
        Run(5);
        Key(KeyCode.X);
        Click();
        Run(3);
        Assert.Equal(70f, target.CurrentHealth, 3);
        Assert.Equal(0, item.itemsOnLevel);
        Run(15);
        Click();
        Run(3);
        Assert.Equal(60f, target.CurrentHealth, 3);
    }

    [Fact]
    public void SelectedThrowableIsAimedThenThrownOntoTheAimPoint()
    {
        var s = Build();
        var grenade = Inactive("Grenade");
        Add<Rigidbody>(grenade);
        JEGUIItemBinder prefab;
        var item = Item(GlobalStatistics.JEItem.UsageForm.ThrowItem, grenade, null, out prefab);
        ItemHud(s, 2);
        Run(5);
        Key(KeyCode.X);
        Assert.True(s.scope.throwItem);
        // The first press aims and the second throws.
        Key(KeyCode.X);
        Assert.False(s.scope.throwItem);
        Assert.Equal(1, item.itemsOnLevel);
        var thrown = GameObject.Find("Grenade(Clone)");
        Assert.NotNull(thrown);
        Assert.True(thrown.GetComponent<Rigidbody>().velocity.z > 1f);
    }

    [Fact]
    public void AutomaticWeaponFiresWhileHeldAtItsPause()
    {
        var s = Build(mag: 10, mode: Weapon.FireType.Automatic);
        Run(3);
        Input.SetMouseButton(0, true);
        Run(50);
        Input.SetMouseButton(0, false);
        Run(20);
        // Held for 50 frames, the automatic weapon fires 4 times with pauses between, using 4 of
        // 10 rounds.
        Assert.Equal(4, GlobalStatistics.SniperShotsFired);
        Assert.Equal(6, s.weapon.bulletsInMag);
    }

    static Touch Finger(Vector2 at, TouchPhase phase) { return new Touch { fingerId = 1, position = at, phase = phase }; }

    [Fact]
    public void TouchedFireButtonFiresOnReleaseAndDraggingOutCancels()
    {
        var s = Build();
        s.scope.useTouch = true;
        s.fireButton.transform.parent.localPosition = new Vector3(3, -2, 10);
        Add<SphereCollider>(s.fireButton.gameObject);
        // The radii are set so a 30 drag stays on the button and a 200 drag passes the limit.
        s.fire.collisionButton.radius = 60f;
        s.fire.collisionLimit.radius = 150f;
        Run(3);
        Vector2 at = UICamera.currentCamera.WorldToScreenPoint(s.fireButton.transform.position);
        Input.SetTouches(Finger(at, TouchPhase.Began));
        Run(1);
        Assert.True(s.fire.isPushed);
        Assert.True(s.scope.holdBreath);
        Input.SetTouches(Finger(at + new Vector2(30, 0), TouchPhase.Moved));
        Run(1);
        Input.SetTouches(Finger(at + new Vector2(30, 0), TouchPhase.Ended));
        Run(2);
        Assert.Equal(1, GlobalStatistics.SniperShotsFired);

        Run(15);
        Input.SetTouches(Finger(at, TouchPhase.Began));
        Run(1);
        Input.SetTouches(Finger(at + new Vector2(200, 0), TouchPhase.Moved));
        Run(1);
        Input.SetTouches(Finger(at + new Vector2(200, 0), TouchPhase.Stationary));
        Run(1);
        Input.SetTouches(Finger(at + new Vector2(200, 0), TouchPhase.Ended));
        Run(2);
        // Dragging past the limit cancels the shot and lets the breath go.
        Assert.Equal(1, GlobalStatistics.SniperShotsFired);
        Assert.False(s.scope.holdBreath);
    }

    [Fact]
    public void ScatterFrenzyAndGrenadeRainSkillsApplyAndRestoreTheirEffects()
    {
        var s = Build(mag: 10);
        var grenade = Inactive("Grenade");
        Add<Rigidbody>(grenade);
        JEGUIItemBinder prefab;
        Item(GlobalStatistics.JEItem.UsageForm.ThrowItem, grenade, null, out prefab);
        Add<SniperItemThrower>(new GameObject("Thrower"));
        var set = Add<JEHUDSkillCompleteBinder>(new GameObject("Skills"));
        set.skills.Add(Skill(set.transform, GlobalStatistics.JESkill.Skills.Scattershot, GlobalStatistics.JESkill.UsageForm.Scope, 1f));
        set.skills.Add(Skill(set.transform, GlobalStatistics.JESkill.Skills.GangsterFrenzy, GlobalStatistics.JESkill.UsageForm.Duration, 1f));
        set.skills.Add(Skill(set.transform, GlobalStatistics.JESkill.Skills.GrenadeRain, GlobalStatistics.JESkill.UsageForm.Duration, 2f));
        string[] saved = { "Scattershot", "GangsterFrenzy", "GrenadeRain" };
        for (int i = 0; i < 3; i++)
        {
            // Skills are chosen by name from stored settings, one per slot.
            Assets.Scripts.System.Security.JEDataAccess.SetString("selectSkillSlot" + i, saved[i]);
            Add<JEHUDSkillSlot>(new GameObject("SkillSlot" + i)).skillSlot = i;
        }
        Run(3);

        Key(KeyCode.Alpha1);
        Click();
        // Scattershot fires 5 projectiles for 1 round.
        Assert.Equal(5, GlobalStatistics.SniperShotsFired);
        Assert.Equal(9, s.weapon.bulletsInMag);
        Assert.Equal(5, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Projectile(Clone)"));

        Key(KeyCode.Alpha2);
        Assert.Equal(0.75f, Time.timeScale);
        Assert.Equal(0.75f, s.weapon.WeaponRecoveryFactor);
        Run(30);
        Click();
        Assert.Equal(6, GlobalStatistics.SniperShotsFired);
        // During GangsterFrenzy a shot uses no ammo.
        Assert.Equal(9, s.weapon.bulletsInMag);
        Run(70);
        Assert.Equal(1f, Time.timeScale);
        // Time scale, recovery factor and ammo use come back once it ends.
        Assert.Equal(1f, s.weapon.WeaponRecoveryFactor);
        Assert.True(s.scope.consumeAmmo);

        Key(KeyCode.Alpha3);
        Run(110);
        // GrenadeRain over its 2 s throws two grenades.
        Assert.Equal(2, Object.FindObjectsOfType<Rigidbody>().Count(b => b.name == "Grenade(Clone)"));
    }

    [Fact]
    public void TouchJoystickDragTurnsTheView()
    {
        var s = Build();
        s.scope.useTouch = true;
        var stick = s.scope.joystickControl;
        stick.transform.localPosition = new Vector3(-3, -2, 10);
        Add<SphereCollider>(stick);
        Run(3);
        Vector2 at = UICamera.currentCamera.WorldToScreenPoint(stick.transform.position);
        Input.SetTouches(Finger(at, TouchPhase.Began));
        Run(1);
        for (int i = 1; i <= 20; i++)
        {
            // A drag of 20 more each frame, 400 in all.
            Input.SetTouches(Finger(at + new Vector2(20 * i, 0), TouchPhase.Moved));
            Run(1);
        }
        // The stick holds its offset while pressed, so the view keeps turning with it.
        Assert.True(s.look.RotationX > 1f);
        Input.SetTouches(Finger(at + new Vector2(400, 0), TouchPhase.Ended));
        Run(1);
        float yaw = s.look.RotationX;
        Run(10);
        // With the finger up, the view stops turning.
        Assert.Equal(yaw, s.look.RotationX, 3);
    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Assets.Scripts.Health;
using UnityEngine;
using Xunit;

public class SniperTests : GameTest
{
    // GameTest's TypeInitializer.Invoke does not run an initializer twice on this runtime, so the
    // statics it nulled stay null; this calls each initializer's body again.
    public SniperTests()
    {
        foreach (Type t in typeof(JEStartFirst).Assembly.GetTypes().Concat(typeof(AdMobPlugin).Assembly.GetTypes()))
        {
            if (t.IsGenericTypeDefinition || t.TypeInitializer == null) continue;
            var dm = new DynamicMethod("cctor", typeof(void), Type.EmptyTypes, typeof(SniperTests).Module, true);
            var il = dm.GetILGenerator();
            il.Emit(OpCodes.Ldc_I8, (long)t.TypeInitializer.MethodHandle.GetFunctionPointer());
            il.Emit(OpCodes.Conv_I);
            il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, typeof(void), Type.EmptyTypes, null);
            il.Emit(OpCodes.Ret);
            ((Action)dm.CreateDelegate(typeof(Action)))();
        }
    }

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
    }

    static new void Run(int frames)
    {
        UnityHost.Step(frames);
        Assert.True(UnityHost.Exceptions == 0, string.Join("\n", UnityHost.Log));
    }

    static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

    static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    static Scene Build(float damage = 50f, int mag = 5, Weapon.FireType mode = Weapon.FireType.SingleBullet)
    {
        var s = new Scene();
        Add<JERecyclePoolManager>(new GameObject("Pools"));
        var ui = new GameObject("UI Camera");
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

        var hudGo = Inactive("WeaponHUD", ui.transform);
        s.hud = Add<SniperGUIInteraction>(hudGo);
        s.hud.sniperScope = s.scope;
        var reload = new GameObject("Reload");
        reload.transform.parent = hudGo.transform;
        s.reloadSlider = Add<UISlider>(reload);
        s.hud.reloadAnimation = reload;
        s.hud.bulletAnchor = new GameObject("Bullets");
        s.hud.bulletAnchor.transform.parent = hudGo.transform;
        s.hud.bulletSprite = new GameObject("Bullet");
        s.hud.emptyBulletSprite = new GameObject("EmptyBullet");
        s.hud.bulletSprite.transform.parent = s.hud.emptyBulletSprite.transform.parent = hudGo.transform;
        hudGo.SetActive(true);

        var projectile = Inactive("Projectile");
        new GameObject("Tracer").transform.parent = projectile.transform;
        var weaponGo = Inactive("AWP");
        s.weapon = Add<Weapon>(weaponGo);
        s.weapon.damage = damage;
        s.weapon.maxBulletsInMag = s.weapon.bulletsInMag = mag;
        s.weapon.fireMode = mode;
        s.sniperWeapon = Add<SniperWeapon>(weaponGo);
        s.sniperWeapon.weaponType = GlobalStatistics.JEWeapon.Weapons.AWPMagnum;
        s.sniperWeapon.guiInteraction = s.hud;
        s.sniperWeapon.zoomCamera = new GameObject("ZoomCamera");
        s.sniperWeapon.ZoomLevels = new[] { 40f, 20f, 10f };
        s.sniperWeapon.zoomLevels = 3;
        s.sniperWeapon.sensitivity = new[] { 1f, 0.5f, 0.25f };
        s.sniperWeapon.vignetteZoomAlpha = new[] { 0.5f, 0.7f, 0.9f };
        s.sniperWeapon.springMovementFactorZoom = new[] { 1f, 1f, 1f };
        s.bullet = Add<SniperTravelBullet>(weaponGo);
        s.bullet.projectile = projectile;
        s.bullet.bulletSpeed = 500f;
        s.sniperWeapon.bulletCode = s.bullet;
        weaponGo.SetActive(true);

        var binderGo = Inactive("AWPButton", ui.transform);
        var binder = Add<JEGUIWeaponBinder>(binderGo);
        binder.weaponType = GlobalStatistics.JEWeapon.Weapons.AWPMagnum;
        binder.buttonClicked = Add<ButtonClicked>(binderGo);
        binderGo.SetActive(true);

        for (int i = 0; i < 3; i++)
        {
            var slot = Inactive("WeaponSlot" + i, ui.transform);
            Add<JEHUDWeaponSlot>(slot).weaponSlot = i;
            slot.SetActive(true);
        }
        s.switcher = Add<SniperWeaponSwitcher>(new GameObject("Switcher"));
        return s;
    }

    // A target as simple as a scene allows: a kinematic body with a box and health.
    static HealthBase Target(string name, Vector3 at, float health = 100f)
    {
        var go = Inactive(name);
        go.transform.position = at;
        Add<BoxCollider>(go);
        Add<Rigidbody>(go).isKinematic = true;
        var hb = Add<HealthBase>(go);
        hb.MaxHealth = hb.CurrentHealth = health;
        go.SetActive(true);
        return hb;
    }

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
        var s = Build();
        var target = Target("Zombie", new Vector3(0, 0, 30));
        target.gameObject.AddComponent<SniperCountHit>();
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
        Assert.True(s.look.RotationY > 0f);
        Run(10);
        Assert.Equal(50f, target.CurrentHealth, 3);
        Assert.Single(GlobalStatistics.HitDescriptors);
        Assert.Equal(1, GlobalStatistics.TotalHits);
    }
}

// The sniper level of the start (level 1) as the game holds it. Its mission scene holds the level loader
// (JESniperAdditiveGameLoading), the player's spot on the board with its health placement, and zombies that walk in
// at it. The loader loads the two scenes it names: the control scene (SceneGameLogic: the UI camera, the main camera
// with the look script, the scope with its fire button, the player's health, one weapon in a slot with its HUD,
// bullet and button, three HUD weapon slots, the switcher, the pause button and the level list) and the menus scene
// (pause, game over, victory). Play() aims and fires as a player would, with the mouse.
using System;
using UnityEngine;

static class SniperLevel
{
    public const string ControlScene = "SceneGameLogic", MenusScene = "SceneGameLogic_Menus";
    public static Camera cam;
    public static SniperWeapon weapon;
    public static HealthBase player;
    public static HealthBase[] zombies;

    static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    // The mission scene: the loader first, as it sits at the top of the scene, then the board, the player's spot and
    // the zombies.
    public static void Build()
    {
        var loaderGo = Inactive("LevelLoader");
        var loader = loaderGo.AddComponent<JESniperAdditiveGameLoading>();
        loader.controlScene = ControlScene;
        loader.menusScene = MenusScene;
        loader.extraDataScene = string.Empty;
        loader.sniperCameraLocation = new GameObject("SniperCameraLocation");
        loader.sniperCameraLocation.transform.position = new Vector3(0f, 1.5f, 0f);
        loader.pauseTrigger = new GameObject("PauseTrigger").AddComponent<OnTriggerInteraction>();
        loader.gameoverTrigger = new GameObject("GameOverTrigger").AddComponent<OnTriggerInteraction>();
        loader.victoryTrigger = new GameObject("VictoryTrigger").AddComponent<OnTriggerInteraction>();
        loaderGo.SetActive(true);

        DefenceLevel.Board();

        // The player stands on the board as a human, so the zombies come for it; its health comes with the control
        // scene and is placed here by the loader.
        var spot = Inactive("PlayerHealthPlacement");
        spot.AddComponent<Animation>();
        spot.AddComponent<HumanActions>();
        spot.AddComponent<GridObject>().ObjectType = Globals.TargetType.Human;
        spot.AddComponent<SniperPlayerHealthPlacer>();
        var reference = new GameObject("Reference");
        reference.transform.parent = spot.transform;
        reference.AddComponent<ReferenceBase>().actionHolder = spot;
        spot.SetActive(true);

        // Zombies ahead of the player; each is a body (box and kinematic body) that counts its hits.
        var starts = new[] { new Vector3(-6f, 0f, 30f), new Vector3(5f, 0f, 36f), new Vector3(-2f, 0f, 42f), new Vector3(9f, 0f, 48f), new Vector3(-9f, 0f, 54f) };
        zombies = new HealthBase[starts.Length];
        for (int i = 0; i < starts.Length; i++)
        {
            var z = Inactive("Zombie" + i);
            z.transform.position = starts[i];
            DefenceLevel.Zombie(z, Globals.TargetType.Human).sightRange = 100f;
            zombies[i] = z.GetComponent<HealthBase>();
            var body = z.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            z.AddComponent<Rigidbody>().isKinematic = true;
            z.AddComponent<SniperCountHit>();
            z.SetActive(true);
        }
    }

    // The control scene: what the loader looks up under SceneGameLogic, and the sniper's scope, weapon and HUD.
    public static void BuildControl()
    {
        var logic = new GameObject(ControlScene);
        var ui = new GameObject("UI_Camera");
        ui.transform.parent = logic.transform;
        ui.transform.position = new Vector3(0, -1000, 0);
        ui.AddComponent<Camera>();
        ui.AddComponent<UICamera>();

        new GameObject("JEGUICamera").transform.parent = logic.transform;

        var camGo = Inactive("Main Camera", logic.transform);
        cam = camGo.AddComponent<Camera>();
        camGo.AddComponent<SniperMouse>();
        camGo.SetActive(true);
        var joystick = new GameObject("Joystick");
        joystick.transform.parent = ui.transform;
        joystick.AddComponent<UIJoystick>();

        var fireGo = Inactive("FireControl", ui.transform);
        var buttonRoot = new GameObject("FireButtonRoot");
        buttonRoot.transform.parent = ui.transform;
        var button = new GameObject("FireButton");
        button.transform.parent = buttonRoot.transform;
        var fire = fireGo.AddComponent<SniperFireController>();
        fire.buttonClicked = button.AddComponent<ButtonClicked>();
        fire.collisionButton = Inactive("ButtonRadius", ui.transform).AddComponent<SphereCollider>();
        fire.collisionLimit = Inactive("LimitRadius", ui.transform).AddComponent<SphereCollider>();
        fire.collisionLimit.radius = 3f;

        var scopeGo = Inactive("Scope");
        var scope = scopeGo.AddComponent<SniperScope>();
        scope.mainCamera = scope.scopeCamera = cam;
        scope.joystickControl = joystick;
        scope.guiFireButton = fire;
        fire.sniperScope = scope;
        scopeGo.SetActive(true);
        fireGo.SetActive(true);

        var playerGo = Inactive("SniperHealth", logic.transform);
        playerGo.AddComponent<Animation>();
        player = playerGo.AddComponent<HealthBase>();
        playerGo.AddComponent<SniperHealth>().vignette = new GameObject("Vignette").AddComponent<UISprite>();
        playerGo.SetActive(true);

        var type = GlobalStatistics.JEWeapon.Weapons.AWPMagnum;
        var hudGo = Inactive(type + "HUD", ui.transform);
        var hud = hudGo.AddComponent<SniperGUIInteraction>();
        hud.sniperScope = scope;
        var reload = new GameObject("Reload");
        reload.transform.parent = hudGo.transform;
        reload.AddComponent<UISlider>();
        hud.reloadAnimation = reload;
        hud.bulletAnchor = new GameObject("Bullets");
        hud.bulletAnchor.transform.parent = hudGo.transform;
        hud.bulletSprite = new GameObject("Bullet");
        hud.emptyBulletSprite = new GameObject("EmptyBullet");
        hud.bulletSprite.transform.parent = hud.emptyBulletSprite.transform.parent = hudGo.transform;
        hudGo.SetActive(true);

        var projectile = Inactive("Projectile");
        new GameObject("Tracer").transform.parent = projectile.transform;
        var weaponGo = Inactive(type.ToString());
        var w = weaponGo.AddComponent<Weapon>();
        w.damage = 100f;
        w.maxBulletsInMag = w.bulletsInMag = 4;
        w.reloadTime = 1f;
        weapon = weaponGo.AddComponent<SniperWeapon>();
        weapon.weaponType = type;
        weapon.guiInteraction = hud;
        weapon.zoomCamera = new GameObject("ZoomCamera");
        weapon.zoomObject = new GameObject(type + "Scope");
        weapon.ZoomLevels = new[] { 40f, 20f, 10f };
        weapon.zoomLevels = 3;
        weapon.sensitivity = new[] { 1f, 0.5f, 0.25f };
        weapon.vignetteZoomAlpha = new[] { 0.5f, 0.7f, 0.9f };
        weapon.springMovementFactorZoom = new[] { 1f, 1f, 1f };
        weapon.damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        weapon.bulletCode = weaponGo.AddComponent<SniperTravelBullet>();
        weapon.bulletCode.projectile = projectile;
        weapon.bulletCode.bulletSpeed = 500f;
        weaponGo.SetActive(true);

        var binderGo = Inactive(type + "Button", ui.transform);
        var binder = binderGo.AddComponent<JEGUIWeaponBinder>();
        binder.weaponType = type;
        binder.buttonClicked = binderGo.AddComponent<ButtonClicked>();
        binderGo.AddComponent<BoxCollider>();
        binderGo.SetActive(true);

        for (int i = 0; i < 3; i++)
        {
            var slot = Inactive("WeaponSlot" + i, ui.transform);
            slot.transform.localPosition = new Vector3(i * 2f - 2f, -2f, 10f);
            slot.AddComponent<JEHUDWeaponSlot>().weaponSlot = i;
            slot.SetActive(true);
        }
        new GameObject("Switcher").AddComponent<SniperWeaponSwitcher>();

        logic.AddComponent<JEMenuConnector>().connectPauseWithButtonOnClick = Inactive("#Pause_Button", ui.transform).AddComponent<ButtonClicked>();
        var levels = new GameObject("LevelList");
        levels.transform.parent = logic.transform;
        levels.AddComponent<JELevelListManager>().levelRelations.Add(new Assets.Scripts.System.Level.JELevelData.JELevelRelationData { levelName = "Level1", nextLevelNbr = 1 });
    }

    // The menus scene: pause, game over and victory, each with the trigger that shows it.
    public static void BuildMenus()
    {
        var menus = new GameObject(MenusScene);
        foreach (string name in new[] { "01 Prefab_Pause", "02 Prefab_GameOver", "03 Prefab_Victory" })
        {
            var show = new GameObject("Show");
            show.transform.parent = Inactive(name, menus.transform).transform;
            show.AddComponent<OnTriggerInteraction>();
        }
    }

    // The turn (yaw, pitch) from the view to the middle of the body.
    static Vector2 Error(HealthBase target)
    {
        Vector3 to = target.transform.position + new Vector3(0f, 1f, 0f) - cam.transform.position;
        Vector3 forward = cam.transform.forward;
        float yaw = Mathf.DeltaAngle(Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
        float pitch = Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg
            - Mathf.Atan2(forward.y, new Vector2(forward.x, forward.z).magnitude) * Mathf.Rad2Deg;
        return new Vector2(yaw, pitch);
    }

    // Moves the mouse for a frame by the turn still needed, lets the view settle, until on target.
    static void Aim(HealthBase target)
    {
        for (int i = 0; i < 8; i++)
        {
            Vector2 error = Error(target);
            if (Mathf.Abs(error.x) < 0.2f && Mathf.Abs(error.y) < 0.2f)
                return;
            Input.SetAxis("Mouse X", error.x * 3f);
            Input.SetAxis("Mouse Y", error.y * 3f);
            DefenceLevel.Step(1);
            Input.SetAxis("Mouse X", 0f);
            Input.SetAxis("Mouse Y", 0f);
            DefenceLevel.Step(12);
        }
    }

    public static void Play()
    {
        DefenceLevel.Step(10);
        for (int shot = 0; shot < 12; shot++)
        {
            HealthBase target = null;
            foreach (var z in zombies)
                if (!z.IsDead && z.gameObject.activeInHierarchy && (target == null || z.transform.position.z < target.transform.position.z))
                    target = z;
            if (target == null)
                break;
            while (weapon.guiInteraction.IsReloading)
                DefenceLevel.Step(1);
            Aim(target);
            Input.SetMouseButton(0, true);
            DefenceLevel.Step(5);
            Input.SetMouseButton(0, false);
            DefenceLevel.Step(15);
            Console.WriteLine("shot " + (shot + 1) + " at " + target.name + " (" + target.transform.position.z.ToString("0.0") + " m ahead): health " + target.CurrentHealth);
        }
        DefenceLevel.Step(20);
    }
}

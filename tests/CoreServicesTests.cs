/*
 * Exercises the game's settings, sound, detail, quality, equipment, material, binder and spline
 * components. Each test builds a small scene, advances frames through UnityHost and asserts on
 * shared state such as PlayerPrefs, Screen, QualitySettings and the components' own fields. Build
 * wakes a component only once its fields are set. KeyButton and Press drive a ButtonClicked
 * through a key held for one frame, and Shows wires an OnTriggerInteraction to switch on a hidden
 * object. Time runs at 0.02 s a frame unless a test sets UnityHost.FrameTime; the FPS counter
 * reading 50.00 bears this out.
 */
using System;
using System.Linq;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;

public class CoreServicesTests : GameTest
{
    // A component on an object that wakes only after its fields are set, as a scene loads it.
    static T Build<T>(string name, Action<T> set) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    static ButtonClicked KeyButton(KeyCode key)
    {
        var button = new GameObject("Button " + key).AddComponent<ButtonClicked>();
        button.clickTrigger = key;
        return button;
    }

    /// <summary>
    /// Holds the key for one frame and releases it the next, so whatever reacts to the press or to
    /// the release gets a frame with it.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Run(1);
        Input.SetKey(key, false);
        Run(1);
    }

    /// <summary>
    /// The target is hidden first, so its turning active is the trigger's visible effect; the
    /// trigger wakes with the target as its only activate entry.
    /// </summary>
    static OnTriggerInteraction Shows(GameObject target)
    {
        target.SetActive(false);
        return Build<OnTriggerInteraction>("Show " + target.name, t => t.activate = new UnityEngine.Object[] { target });
    }

    /// <summary>
    /// A looping source holds a clip of the given length, and the JESoundClip wraps that source, so
    /// volumes and playing state are read from it.
    /// </summary>
    static JESoundClip Music(string name, float length)
    {
        var go = new GameObject(name);
        var source = go.AddComponent<AudioSource>();
        source.clip = new AudioClip { length = length };
        source.loop = true;
        var clip = go.AddComponent<JESoundClip>();
        clip.audioSource = source;
        return clip;
    }

    static JESoundClipFade FadeTo(JESoundClip track)
    {
        return Build<JESoundClipFade>("Fade to " + track.name, f => f.track2 = track);
    }

    [Fact]
    public void SceneActionsQuitLoadWipeAndOpenTheLink()
    {
        int menuBuilt = 0;
        UnityHost.RegisterScene(0, "Start", () => new GameObject("Start"));
        UnityHost.RegisterScene(1, "Menu", () => { menuBuilt++; new GameObject("Menu").AddComponent<OptionsMenu>(); });
        UnityHost.RegisterScene(2, "Level", () => new GameObject("Level"));
        Application.LoadLevel(1);
        Run(1);

        // The menu's third button, "Level 3", at (20, 100) 80x20 in GUI space.
        Input.mousePosition = new Vector3(50f, Screen.height - 110f, 0f);
        Input.SetMouseButton(0, true);
        Run(1);
        Input.SetMouseButton(0, false);
        Run(1);
        // The press and release over two frames are expected to load build index 2.
        Assert.Equal(2, Application.loadedLevel);

        Application.LoadLevel("Menu");
        Run(1);
        PlayerPrefs.SetInt("coins", 50);
        new GameObject("Reset").AddComponent<JEDebugResetAllSavedData>();
        Run(1);
        Assert.False(PlayerPrefs.HasKey("coins"));
        // The menu was built by LoadLevel(1) and by LoadLevel("Menu"), so the expected count of 3
        // means the reset also reloads the current scene after wiping the saved coins.
        Assert.Equal(3, menuBuilt);

        new GameObject("Cloud").AddComponent<JECloudDataWriter>();
        Run(1);
        // One frame of the cloud writer is expected to send the game back to scene 0.
        Assert.Equal(0, Application.loadedLevel);

        var web = Build<JEOpenWebLink>("Web", w => w.activationButton = KeyButton(KeyCode.W));
        Run(1);
        Press(KeyCode.W);
        Assert.Equal(new[] { web.link }, UnityHost.OpenedUrls);

        new GameObject("Quit").AddComponent<JEApplicationQuit>();
        // The quit request is expected as soon as the component is added, before any frame runs.
        Assert.True(UnityHost.QuitRequested);
    }

    [Fact]
    public void SoundClipsPlayAtTheSetVolumesAndMusicCrossfades()
    {
        NGUITools.soundVolume = 0.4f;
        NGUITools.musicVolume = 0.5f;
        var click = Music("Click", 0.1f);
        click.audioSource.loop = false;
        click.disableOnComplete = true;
        // Sound clips play at NGUITools.soundVolume (0.4), not at musicVolume (0.5).
        click.PlayClip();
        Assert.True(click.Playing);
        Assert.Equal(0.4f, click.audioSource.volume);
        // Ten frames at 0.02 s make 0.2 s, past the clip's 0.1 s, so the non-looping clip has
        // ended and disableOnComplete has switched its object off.
        Run(10);
        Assert.False(click.gameObject.activeSelf);

        // With no AudioSource set, PlayClip is expected to give the component one that plays the
        // clip at the sound volume.
        var ngui = new GameObject("Tap").AddComponent<JESoundClip>();
        ngui.clip = new AudioClip { length = 1f };
        ngui.PlayClip();
        Assert.True(ngui.Playing);
        Assert.Equal(0.4f, ngui.audioSource.volume);

        var menuMusic = Music("Menu music", 100f);
        // A fade to a track while no other music plays starts it at volume 0. Once the fade object
        // turns itself off, the track is left at the music volume of 0.5.
        var fadeIn = FadeTo(menuMusic);
        Assert.True(menuMusic.Playing);
        Assert.Equal(0f, menuMusic.audioSource.volume);
        Assert.True(UnityHost.RunUntil(() => !fadeIn.gameObject.activeSelf, 100));
        Assert.Equal(0.5f, menuMusic.audioSource.volume);

        var gameMusic = Music("Game music", 100f);
        var crossfade = FadeTo(gameMusic);
        // Half a second in, both tracks are expected near 0.25, the middle of the 0..0.5 range,
        // one going down and the other up; at the end the old track stops.
        UnityHost.RunFor(0.5f);
        Assert.InRange(menuMusic.audioSource.volume, 0.2f, 0.3f);
        Assert.InRange(gameMusic.audioSource.volume, 0.2f, 0.3f);
        Assert.True(UnityHost.RunUntil(() => !crossfade.gameObject.activeSelf, 100));
        Assert.False(menuMusic.Playing);
        Assert.Equal(0.5f, gameMusic.audioSource.volume);

        var soundCheck = Build<JESoundCheckbox>("Sound", c => c.checkSprite = new GameObject("Check").AddComponent<UISprite>());
        var musicCheck = Build<JEMusicCheckbox>("Music", c => c.checkSprite = new GameObject("Check").AddComponent<UISprite>());
        Run(1);
        // The first pair of clicks turns sound and music off and hides both ticks. It is expected
        // to bring the crossfade object back, with the game music at 0.
        soundCheck.SendMessage("OnClick");
        musicCheck.SendMessage("OnClick");
        Run(1);
        Assert.Equal(0f, NGUITools.soundVolume);
        Assert.False(soundCheck.checkSprite.enabled);
        Assert.False(musicCheck.checkSprite.enabled);
        Assert.True(crossfade.gameObject.activeSelf);
        Assert.Equal(0f, gameMusic.audioSource.volume);
        // The second pair turns both back on. The sound volume is expected at 0.5, not the 0.4 set
        // above, and the game music at 0.35 to four places once the fade ends.
        soundCheck.SendMessage("OnClick");
        musicCheck.SendMessage("OnClick");
        Assert.True(UnityHost.RunUntil(() => !crossfade.gameObject.activeSelf, 100));
        Assert.Equal(0.5f, NGUITools.soundVolume);
        Assert.True(soundCheck.checkSprite.enabled && musicCheck.checkSprite.enabled);
        Assert.Equal(0.35f, gameMusic.audioSource.volume, 4);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void SystemMenuSlidersChangeAndStoreTheSettings()
    {
        Func<int, UISlider> slider = steps =>
        {
            var s = new GameObject("Slider").AddComponent<UISlider>();
            s.numberOfSteps = steps;
            return s;
        };
        var menu = Build<JESystemMenu>("Settings", m =>
        {
            m.musicSlider = slider(0); m.soundSlider = slider(0); m.sensitivity = slider(0);
            m.graphicsSetting = slider(4); m.gyroOnOff = slider(0); m.screenSize = slider(0);
        });
        Run(1);
        // Four steps put the slider positions at 0, 1/3, 2/3 and 1. The menu is expected to open
        // on the second of them, with sensitivity at 0.5, full screen size and the gyro off.
        Assert.Equal(1f / 3f, menu.graphicsSetting.value, 4);
        Assert.Equal(0.5f, menu.sensitivity.value);
        Assert.Equal(1f, menu.screenSize.value);
        Assert.False(Input.gyro.enabled);

        // Each assignment is expected to take effect at once, with no frame run. Graphics at the
        // last step maps to Ultra with lodBias 1.5, and screen size 0 maps to the small
        // resolution, 640 wide.
        menu.musicSlider.value = 0.2f;
        menu.soundSlider.value = 0.3f;
        menu.sensitivity.value = 0.8f;
        menu.graphicsSetting.value = 1f;
        menu.gyroOnOff.value = 1f;
        menu.screenSize.value = 0f;
        Assert.Equal(0.2f, NGUITools.musicVolume);
        Assert.Equal(0.3f, NGUITools.soundVolume);
        Assert.Equal(0.8f, SniperMouse.GetSensitivity());
        Assert.Equal((int)JELevelOfDetailObject.LODLevels.Ultra, JEDataAccess.GetInt("CurrentLOD", -1));
        Assert.Equal(1.5f, QualitySettings.lodBias);
        Assert.True(Input.gyro.enabled);
        Assert.Equal(1, JEDataAccess.GetInt("GyroSetting", 0));
        Assert.Equal(JESystemSettings.JEResolutionLevel.small, JESystemSettings.currentScreenRes);
        Assert.Equal(640, Screen.width);
    }

    [Fact]
    public void SwapInputControlsButtonSwitchesAndStoresTheControlMode()
    {
        var mouseHelp = new GameObject("Mouse help");
        var swap = Build<JESwapInputControls>("Controls", s =>
        {
            s.changeMode = KeyButton(KeyCode.M);
            s.onMouse = Shows(mouseHelp);
        });
        Run(1);
        // The mode starts on touch controls. Each press of M flips it, and mouse mode shows the
        // cursor and the mouse help object.
        Assert.True(JESwapInputControls.IsUsingTouchControls);

        Press(KeyCode.M);
        Assert.False(JESwapInputControls.IsUsingTouchControls);
        Assert.True(Cursor.visible);
        Assert.True(mouseHelp.activeSelf);

        Press(KeyCode.M);
        Assert.True(JESwapInputControls.IsUsingTouchControls);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void DetailLevelIsStoredAndSwitchesObjectsBiasAndFog()
    {
        // Ultra is stored first and overwriteLastLODLevelWithDefault is off, so the manager is
        // expected to apply the stored level on wake and log it.
        JEDataAccess.SetInt("CurrentLOD", (int)JELevelOfDetailObject.LODLevels.Ultra);
        RenderSettings.fog = false;
        Build<JELevelOfDetailManager>("Detail", m => m.overwriteLastLODLevelWithDefault = false);
        Assert.Contains("JELevelOfDetailManager changed to last detail setting Ultra", UnityHost.Log);

        var trees = new GameObject("Trees");
        var bushes = new GameObject("Bushes");
        Build<JELevelOfDetailObject>("Forest", o =>
        {
            o.reactions.Add(new JELevelOfDetailObject.LevelObjectOrTrigger { lodLevel = JELevelOfDetailObject.LODLevels.Ultra, triggerObject = trees });
            o.reactions.Add(new JELevelOfDetailObject.LevelObjectOrTrigger { lodLevel = JELevelOfDetailObject.LODLevels.Low, triggerObject = bushes });
        });
        // At Ultra only the objects listed for Ultra are on, and that level also brings lodBias
        // 1.5 and fog.
        Run(1);
        Assert.True(trees.activeSelf);
        Assert.False(bushes.activeSelf);
        Assert.Equal(1.5f, QualitySettings.lodBias);
        Assert.True(RenderSettings.fog);

        // A JELevelOfDetailSetting applies its level as it wakes, before any frame. The Low
        // objects swap in, the bias falls to 0.1, fog goes off and Low is stored. A frame later
        // the setting object has switched itself off.
        var setting = Build<JELevelOfDetailSetting>("Low", s => s.level = JELevelOfDetailObject.LODLevels.Low);
        Assert.False(trees.activeSelf);
        Assert.True(bushes.activeSelf);
        Assert.Equal(0.1f, QualitySettings.lodBias);
        Assert.False(RenderSettings.fog);
        Assert.Equal((int)JELevelOfDetailObject.LODLevels.Low, JEDataAccess.GetInt("CurrentLOD", -1));
        Run(1);
        Assert.False(setting.gameObject.activeSelf);

        // No object is listed for High, so both stay off, while fog returns.
        JELevelOfDetailManager.SetDetailLevel(JELevelOfDetailObject.LODLevels.High);
        Assert.True(RenderSettings.fog);
        Assert.False(trees.activeSelf || bushes.activeSelf);
    }

    [Fact]
    public void AdaptiveQualityLowersDetailAtOnceOrResolutionAfterConfirm()
    {
        // 50 frames a second against thresholds of 60.
        var quality = Build<JEAutoAdaptiveQualitySettings>("Quality", q =>
        {
            q.detectionDuration = 1f;
            q.fpsLowerThreshold = 60f;
            // A resolution threshold of 0 is never above the 50 frames a second, so this instance
            // is expected to lower only detail, hats and spawn limits.
            q.fpsLowerResolutionThreshold = 0f;
            q.fpsLowerHatsThreshold = 60f;
            q.fpsMediumSpawnSystemThreshold = 60f;
        });
        // Within 60 frames (1.2 s) detail drops to Medium and hats go off. Within 120 more frames
        // the medium spawn limit comes on and detail reaches Low, while the small limit stays off.
        Assert.True(UnityHost.RunUntil(() => JEDataAccess.GetInt("CurrentLOD", -1) == (int)JELevelOfDetailObject.LODLevels.Medium, 60));
        Assert.False(JEAutoAdaptiveQualitySettings.useHats);
        Assert.False(JEAutoAdaptiveQualitySettings.limitSpawnSystemsMedium);
        Assert.True(UnityHost.RunUntil(() => JEAutoAdaptiveQualitySettings.limitSpawnSystemsMedium, 120));
        Assert.Equal((int)JELevelOfDetailObject.LODLevels.Low, JEDataAccess.GetInt("CurrentLOD", -1));
        Assert.False(JEAutoAdaptiveQualitySettings.limitSpawnSystemsSmall);
        // Destroyed so that it cannot act while the second instance is watched.
        UnityEngine.Object.Destroy(quality.gameObject);

        // The second instance watches only resolution. 1920x1080 is the starting resolution, and
        // the 1440 expected after confirming is 0.75 of 1920.
        Screen.SetResolution(1920, 1080, true);
        var dialog = new GameObject("Lower the graphics?");
        Build<JEAutoAdaptiveQualitySettings>("Quality", q =>
        {
            q.detectionDuration = 1f;
            q.fpsLowerResolutionThreshold = 60f;
            q.systemWantsToLowerTheGraphics = Shows(dialog);
            q.confirmLoweringSetting = KeyButton(KeyCode.Y);
        });
        Assert.True(UnityHost.RunUntil(() => dialog.activeSelf, 60));
        // A second with the dialog open and no answer is expected to keep the resolution; only the
        // Y press lowers it.
        UnityHost.RunFor(1f);
        Assert.Equal(1920, Screen.width);
        Press(KeyCode.Y);
        Assert.Equal(JESystemSettings.JEResolutionLevel.medium, JESystemSettings.currentScreenRes);
        Assert.Equal(1440, Screen.width);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void EquipmentShowsAtMostOneWeightedPiecePerGroupOnlyWithHats()
    {
        // A fixed seed makes the random picks repeat from run to run.
        UnityEngine.Random.seed = 7;
        Func<JEEquipmentSelector> head = () =>
        {
            var go = new GameObject("Head");
            go.SetActive(false);
            Func<string, JEEquipmentItem.ItemGroupType, float, JEEquipmentItem> piece = (name, group, weight) =>
            {
                var item = new GameObject(name).AddComponent<JEEquipmentItem>();
                item.transform.parent = go.transform;
                item.item = group;
                item.probability = weight;
                return item;
            };
            piece("Cap", JEEquipmentItem.ItemGroupType.Hat, 1f);
            piece("Helmet", JEEquipmentItem.ItemGroupType.Hat, 1f);
            piece("Shades", JEEquipmentItem.ItemGroupType.Glasses, -1f);
            // The beard's group is not among selectedItemTypes, but the beard is listed in
            // activeEquipments, and the asserts expect it shown on every head.
            var beard = piece("Beard", JEEquipmentItem.ItemGroupType.Mustasch, 1f);
            var selector = go.AddComponent<JEEquipmentSelector>();
            selector.selectedItemTypes = new[] { JEEquipmentItem.ItemGroupType.Hat, JEEquipmentItem.ItemGroupType.Glasses };
            selector.activeEquipments.Add(beard);
            go.SetActive(true);
            return selector;
        };
        Func<JEEquipmentSelector, JEEquipmentItem.ItemGroupType, int> shown = (s, group) =>
            s.GetComponentsInChildren<JEEquipmentItem>().Count(i => i.item == group);

        var heads = Enumerable.Range(0, 12).Select(i => head()).ToList();
        Run(1);
        Assert.All(heads, h => Assert.InRange(shown(h, JEEquipmentItem.ItemGroupType.Hat), 0, 1));
        Assert.All(heads, h => Assert.InRange(shown(h, JEEquipmentItem.ItemGroupType.Glasses), 0, 1));
        Assert.All(heads, h => Assert.Equal(1, shown(h, JEEquipmentItem.ItemGroupType.Mustasch)));
        // Over twelve heads, both a hat and no hat are expected to turn up.
        Assert.Contains(heads, h => shown(h, JEEquipmentItem.ItemGroupType.Hat) == 1);
        Assert.Contains(heads, h => shown(h, JEEquipmentItem.ItemGroupType.Hat) == 0);

        // With hats off, each new head is expected to show just the beard.
        JEAutoAdaptiveQualitySettings.useHats = false;
        heads = Enumerable.Range(0, 12).Select(i => head()).ToList();
        Run(1);
        Assert.All(heads, h => Assert.Equal(1, h.GetComponentsInChildren<JEEquipmentItem>().Length));
    }

    [Fact]
    public void FpsCounterShowsTheRateInItsColourBand()
    {
        var counter = Build<JEFPSCounter>("FPS", c => c.displayText = new GameObject("Label").AddComponent<UILabel>());
        // A frame time of 0.02 s gives 1 / 0.02 = 50 frames a second, shown with two decimals in
        // green. 0.05 s gives 20 in yellow, and 0.2 s gives 5 in red.
        UnityHost.RunFor(0.6f);
        Assert.Equal("50.00", counter.displayText.text);
        Assert.Equal(Color.green, counter.displayText.color);
        UnityHost.FrameTime = 0.05f;
        UnityHost.RunFor(1.2f);
        Assert.Equal("20.00", counter.displayText.text);
        Assert.Equal(Color.yellow, counter.displayText.color);
        UnityHost.FrameTime = 0.2f;
        UnityHost.RunFor(2.4f);
        Assert.Equal("5.00", counter.displayText.text);
        Assert.Equal(Color.red, counter.displayText.color);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void RandomMaterialsShareOneIndexAndRenderQueueGetsItsOwnMaterial()
    {
        UnityEngine.Random.seed = 3;
        var zombie = new GameObject("Zombie");
        zombie.SetActive(false);
        var parts = new[] { "Head", "Body", "Legs" }.Select(part =>
        {
            var go = new GameObject(part);
            go.transform.parent = zombie.transform;
            var child = go.AddComponent<JERandomMaterialChild>();
            child.renderer = go.AddComponent<MeshRenderer>();
            // Each part gets three materials named after it with index 0, 1 or 2, so the last
            // character of a material name is its index.
            for (int i = 0; i < 3; i++) child.materialsForRenderer.Add(new Material(Shader.Find("Diffuse")) { name = part + " " + i });
            return child;
        }).ToList();
        zombie.AddComponent<JERandomMaterialHead>();
        // Joins those indexes, as in "2,2,2"; Single on the distinct characters other than commas
        // means that all three parts took the same index.
        Func<string> picked = () => string.Join(",", parts.Select(p => p.renderer.sharedMaterial.name.Last()));
        var seen = new System.Collections.Generic.HashSet<string>();
        // Each reactivation is expected to pick again, so over eight of them more than one
        // combination shows up.
        for (int i = 0; i < 8; i++)
        {
            zombie.SetActive(true);
            Assert.Single(picked().Distinct().Where(c => c != ','));
            seen.Add(picked());
            zombie.SetActive(false);
        }
        Assert.True(seen.Count > 1);

        var shared = new Material(Shader.Find("Particles")) { name = "Smoke" };
        var other = new GameObject("Other smoke").AddComponent<MeshRenderer>();
        other.sharedMaterial = shared;
        var smoke = new GameObject("Smoke");
        var renderer = smoke.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = shared;
        // SetRenderQueue works on its own copy. The smoke renderer's material ends at queue 3100,
        // while the shared one keeps 2000 and the other renderer still holds it.
        smoke.AddComponent<SetRenderQueue>().renderQueue = 3100;
        Run(1);
        Material own = renderer.sharedMaterial;
        Assert.Equal(3100, own.renderQueue);
        Assert.Equal(2000, shared.renderQueue);
        Assert.Same(shared, other.sharedMaterial);
        UnityEngine.Object.Destroy(smoke);
        Run(2);
        // The == here is UnityEngine.Object's, so the assert expects the copy to be destroyed
        // along with the smoke object.
        Assert.True(own == null);
    }

    [Fact]
    public void SetupComponentsApplyTheirSettingsOnWake()
    {
        var runner = new GameObject("Runner");
        var run = new AnimationClip { name = "Run", length = 1f };
        runner.AddComponent<Animation>().AddClip(run, "Run");
        // AnimationSpeed is expected to set the speed of the Run clip's state to 2.
        runner.AddComponent<AnimationSpeed>().clipToChange = run;
        runner.GetComponent<AnimationSpeed>().speed = 2f;

        var crates = new GameObject("Crates");
        crates.SetActive(false);
        for (int i = 0; i < 2; i++)
        {
            var crate = new GameObject("Crate " + i);
            crate.transform.parent = crates.transform;
            crate.AddComponent<Rigidbody>();
            // Crate 1 stays inactive; the assert below also reads inactive children and expects
            // both bodies asleep.
            crate.SetActive(i == 0);
        }
        crates.AddComponent<StartAllChildrenSleeping>();
        crates.SetActive(true);

        // GetComponent<Camera> relies on a Camera being on the object once
        // EnableCameraDepthInForward is added, and its depth mode is expected to be Depth.
        var camera = new GameObject("Camera").AddComponent<EnableCameraDepthInForward>().GetComponent<Camera>();
        Build<JECameraManager>("Cameras", m => m.gameCamera = camera);

        Func<JEAtlasSwitcher.AtlasRef> change = () => new JEAtlasSwitcher.AtlasRef
        {
            CurrentAtlas = new GameObject("Reference").AddComponent<UIAtlas>(),
            ReplacementAtlas = new GameObject("HD").AddComponent<UIAtlas>()
        };
        var atStart = change();
        Build<JEAtlasSwitcher>("Atlas", a => a.atlasChanges = new[] { atStart });
        var beforeLoad = change();
        // Without runBeforeLevelLoad the switcher sets the replacement atlas on wake. With it,
        // nothing changes until RunBeforeLevelSwitch.
        Build<JEAtlasSwitcher>("Atlas later", a => { a.atlasChanges = new[] { beforeLoad }; a.runBeforeLevelLoad = true; });
        Run(1);

        Assert.Equal(2f, runner.GetComponent<Animation>()["Run"].speed);
        Assert.All(crates.GetComponentsInChildren<Rigidbody>(true), body => Assert.True(body.IsSleeping()));
        Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);
        Assert.Same(camera, JECameraManager.GameCamera);
        Assert.Same(atStart.ReplacementAtlas, atStart.CurrentAtlas.replacement);
        Assert.Null(beforeLoad.CurrentAtlas.replacement);
        JEAtlasSwitcher.RunBeforeLevelSwitch();
        Assert.Same(beforeLoad.ReplacementAtlas, beforeLoad.CurrentAtlas.replacement);
    }

    [Fact]
    public void SearchCacheKeepsItsFirstLookups()
    {
        var zombie = new GameObject("Zombie");
        var arm = new GameObject("Arm");
        arm.transform.parent = zombie.transform;
        var armBody = arm.AddComponent<Rigidbody>();
        // The first lookups fix the answers, so the null for BoxCollider stays after Leg gets one.
        Assert.Null(zombie.GetCachedComponentInChildren<BoxCollider>());
        Assert.Same(armBody, zombie.GetCachedComponentInChildren<Rigidbody>());

        var leg = new GameObject("Leg");
        leg.transform.parent = zombie.transform;
        leg.AddComponent<Rigidbody>();
        leg.AddComponent<BoxCollider>();
        Assert.Null(zombie.GetCachedComponentInChildren<BoxCollider>());
        // Writing into the returned array leaves the cache intact, so each call hands out its own
        // array. The cached list keeps Leg's body after Leg is deactivated, and only one
        // JESearchCache is added to the object.
        Rigidbody[] bodies = zombie.GetCachedComponentsInChildren<Rigidbody>();
        bodies[0] = null;
        Assert.Equal(new[] { armBody, leg.GetComponent<Rigidbody>() }, zombie.GetCachedComponentsInChildren<Rigidbody>());
        leg.SetActive(false);
        Assert.Equal(2, zombie.GetCachedComponentsInChildren<Rigidbody>().Length);
        Assert.Single(zombie.GetComponents<JESearchCache>());
    }

    [Fact]
    public void ObjectTweenFadesOverItsDurationThroughTheSwappedShader()
    {
        var ghost = new GameObject("Ghost");
        ghost.SetActive(false);
        var body = ghost.AddComponent<MeshRenderer>();
        body.sharedMaterial = new Material(Shader.Find("Diffuse"));
        var swap = ghost.AddComponent<JEShaderSwap>();
        swap.swapShader = new Material(Shader.Find("Transparent/Diffuse"));
        var fadeIn = ghost.AddComponent<JEObjectTween>();
        fadeIn.swapShader = swap;
        fadeIn.duration = 1f;
        ghost.SetActive(true);
        // On wake the swap puts the transparent shader in place and the fade in starts at alpha 0.
        // Halfway through the 1 s duration, alpha is near 0.5.
        Assert.Equal("Transparent/Diffuse", body.sharedMaterial.shader.name);
        Assert.Equal(0f, body.sharedMaterial.color.a);
        UnityHost.RunFor(0.5f);
        Assert.InRange(body.sharedMaterial.color.a, 0.45f, 0.55f);
        // At the end the tween disables itself, with alpha at 1 and the original shader back.
        Assert.True(UnityHost.RunUntil(() => !fadeIn.enabled, 40));
        Assert.Equal(1f, body.sharedMaterial.color.a);
        Assert.Equal("Diffuse", body.sharedMaterial.shader.name);

        var corpse = Build<JEObjectTween>("Corpse", t =>
        {
            t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            t.fadeDirection = JEObjectTween.FadeDirection.FadeOut;
            t.duration = 0.5f;
        });
        var skin = corpse.GetComponent<MeshRenderer>();
        // The fade out ends at alpha 0, and enabling again restarts it from 1. With duration 0,
        // one frame takes it to 0 and disables it.
        Assert.True(UnityHost.RunUntil(() => !corpse.enabled, 40));
        Assert.Equal(0f, skin.sharedMaterial.color.a);
        corpse.enabled = true;
        Assert.Equal(1f, skin.sharedMaterial.color.a);
        corpse.duration = 0f;
        corpse.enabled = false;
        corpse.enabled = true;
        Run(1);
        Assert.Equal((0f, false), (skin.sharedMaterial.color.a, corpse.enabled));

        // A swap that keeps no renderers still has the fade coloured in.
        var shade = new GameObject("Shade");
        shade.SetActive(false);
        var cloth = shade.AddComponent<MeshRenderer>();
        cloth.sharedMaterial = new Material(Shader.Find("Diffuse"));
        var swapNow = shade.AddComponent<JEShaderSwap>();
        swapNow.swapShader = new Material(Shader.Find("Transparent/Diffuse"));
        swapNow.swapWithoutTween = true;
        var fadeNow = shade.AddComponent<JEObjectTween>();
        fadeNow.swapShader = swapNow;
        fadeNow.duration = 1f;
        shade.SetActive(true);
        UnityHost.RunFor(0.5f);
        Assert.InRange(cloth.sharedMaterial.color.a, 0.45f, 0.55f);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void BindersFollowTheTargetKeepToTheGroundAndHoldTheSpine()
    {
        var player = new GameObject("Player");
        var shadow = Build<JEBindToObjectByPositionOnly>("Shadow", b =>
        {
            // The shadow starts at (1, 2, 0) with the player at the origin. Keeping that offset
            // after the player moves to (5, 0, 0) gives (6, 2, 0), and the player's 90° turn is
            // not copied.
            b.transform.position = new Vector3(1f, 2f, 0f);
            b.boundTo = player;
            b.useStartUpDelta = true;
        });
        var ground = new GameObject("Ground");
        ground.SetActive(false);
        ground.transform.position = new Vector3(0f, 2f, 0f);
        // Terrain.SampleHeight answers 0 relative to the terrain's position, so the surface lies
        // at the ground's y of 2. The can at y 0.5 is expected lifted to 2, its onGround trigger
        // shows Landed, and TerrainBinder is expected to put the ground on Globals.TerrainLayer.
        ground.AddComponent<Terrain>();
        ground.AddComponent<TerrainBinder>();
        ground.SetActive(true);
        var landed = new GameObject("Landed");
        var can = Build<JEOnGroundLimiter>("Can", g =>
        {
            g.transform.position = new Vector3(3f, 0.5f, 0f);
            g.onGround = Shows(landed);
        });
        var spine = new GameObject("Spine").AddComponent<rotateSpine>();
        Run(1);
        player.transform.position = new Vector3(5f, 0f, 0f);
        player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Run(1);

        Assert.Equal(new Vector3(6f, 2f, 0f), shadow.transform.position);
        Assert.Equal(Quaternion.identity, shadow.transform.rotation);
        Assert.Equal(Globals.TerrainLayer, ground.layer);
        Assert.Equal(2f, can.transform.position.y);
        Assert.True(landed.activeSelf);
        // The spine's rotation is compared with the given angles to within 0.01°.
        Assert.True(Quaternion.Angle(Quaternion.Euler(284f, -372f, -345f), spine.transform.rotation) < 0.01f);
    }

    [Fact]
    public void CubicSplinePassesThroughItsKnots()
    {
        var knots = new[] { Vector3.zero, new Vector3(1f, 2f, 0f), new Vector3(3f, 3f, 1f), new Vector3(6f, 1f, 0f) };
        // The spline gets its own copy of the knots, so the comparisons use untouched values
        // whatever the spline does to its array.
        var spline = new CubicSpline.Spline(3, (Vector3[])knots.Clone());
        Assert.True(spline.Valid);
        // Three segments join four knots: segment i is expected to start at knot i at parameter 0
        // and end at knot i + 1 at parameter 1.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Vector3.Distance(knots[i], spline.Points[i].GetPointOnSpline(0f)) < 1e-4f);
            Assert.True(Vector3.Distance(knots[i + 1], spline.Points[i].GetPointOnSpline(1f)) < 1e-4f);
        }
        // The first distance is the straight one from (0, 0, 0) to (1, 2, 0), √(1 + 4) ≈ 2.236,
        // and walking that far along the spline lands on knot 1.
        Assert.Equal(Vector3.Distance(knots[0], knots[1]), spline.distances[0], 4);
        Assert.True(Vector3.Distance(knots[1], spline.PointOnSpline(spline.distances[0])) < 1e-4f);
        // Built with 1 and two points, the spline is expected to be invalid.
        Assert.False(new CubicSpline.Spline(1, new[] { Vector3.zero, Vector3.one }).Valid);
    }
}

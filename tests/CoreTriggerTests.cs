/*
 * Drives the game's trigger, button, dialog, pause and hide components through a test host and
 * checks what ends up switched on or off. Each test builds objects in code, advances frames with
 * Run, and fakes mouse and key input. EnableProbe objects count firings: a trigger whose activate
 * list holds a probe switches it on, and the probe switches itself off again in LateUpdate. Build
 * keeps an object inactive while its fields are filled, so startup code sees them. Widget, Press,
 * Release and Click place colliders in front of a single NGUI camera and click them by screen
 * position.
 */
using UnityEngine;
using Xunit;

public class CoreTriggerTests : GameTest
{
    // Counts how often a trigger switched it on; it switches itself off again at the end of the frame.
    class EnableProbe : MonoBehaviour
    {
        public int enables;
        /// <summary>
        /// Counts only transitions from disabled to enabled, so firings that land in the same frame
        /// before LateUpdate add one, not two; tests call Run(1) between firings for this reason.
        /// </summary>
        void OnEnable() { enables++; }
        void LateUpdate() { enabled = false; }
    }

    // Adds a component to an inactive object, lets setup fill its fields as the inspector would, then activates it.
    static T Build<T>(string name, System.Action<T> setup = null, bool active = true) where T : Component
    {
        // Unity holds back Awake and OnEnable on an inactive object, so the component's startup
        // code runs only at SetActive below and already sees the fields setup assigned; passing
        // active false leaves the object for the test to switch on later.
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        if (setup != null) setup(c);
        go.SetActive(active);
        return c;
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // A trigger that switches the probe on each time it fires.
    static OnTriggerInteraction Firing(EnableProbe probe)
    {
        return Build<OnTriggerInteraction>("Fires " + probe.name, t => t.activate = new Object[] { probe });
    }

    static EnableProbe Probe(string name)
    {
        // AddComponent on an active object enables the probe at once, so OnEnable has already
        // counted one; it is switched off and the count cleared so every probe starts at zero and
        // disabled.
        var probe = new GameObject(name).AddComponent<EnableProbe>();
        probe.enabled = false;
        probe.enables = 0;
        return probe;
    }

    // An NGUI camera at the origin looking along z; widgets stand in front of it with a box collider.
    static void UiCamera()
    {
        new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
    }

    static T Widget<T>(string name, float x, System.Action<T> setup = null) where T : Component
    {
        return Build<T>(name, c =>
        {
            // z is 10 so the widget stands in front of the camera at the origin; tests place
            // widgets 3 units apart on x, so a click at one widget's screen point does not hit a
            // neighbour's collider.
            c.transform.position = new Vector3(x, 0f, 10f);
            c.gameObject.AddComponent<BoxCollider>();
            if (setup != null) setup(c);
        });
    }

    static void Press(Component widget)
    {
        // Projects the widget's centre to the screen with the first camera found; tests that click
        // create exactly one camera, through UiCamera.
        Input.mousePosition = Object.FindObjectOfType<Camera>().WorldToScreenPoint(widget.transform.position);
        Input.SetMouseButton(0, true);
        // One frame lets the NGUI camera see the button go down before anything else is checked.
        Run(1);
    }

    static void Release()
    {
        Input.SetMouseButton(0, false);
        Run(1);
    }

    static void Click(Component widget)
    {
        Press(widget);
        Release();
    }

    [Fact]
    public void TriggerSequenceSwitchesEachEntryAfterItsDelayInUnscaledTimeAndResetsUndoIt()
    {
        var panel = Inactive("Panel");
        var shown = new GameObject("Shown");
        var box = new GameObject("Box").AddComponent<BoxCollider>();
        box.enabled = false;
        var mesh = box.gameObject.AddComponent<MeshRenderer>();
        mesh.enabled = false;
        var body = box.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        var door = new GameObject("Door").AddComponent<Animation>();
        door.enabled = false;
        // A trigger in the activate list is fired in turn; its panel's appearance shows the chain.
        var chained = Build<OnTriggerInteraction>("Chained", t => t.activate = new Object[] { Inactive("Chained Panel") });
        var follower = Build<OnTriggerInteraction>("Follower", t => t.activate = new Object[] { Inactive("Follower Panel") });
        // The clip in the activate list is expected to start playing on the Animation child of the
        // sequence, which the IsPlaying check below confirms.
        var run = new AnimationClip { name = "Run", length = 1f };
        var seq = Build<OnTriggerInteraction>("Sequence", t =>
        {
            t.duration = 1f;
            t.activate = new Object[] { panel, box, mesh, body, door, run, chained };
            // Delays pair with activate entries by index: the panel switches at once, the other
            // six entries after 0.5 s.
            t.delayActivate = new[] { 0f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
            t.deactivate = new Object[] { shown };
            t.delayDeactivate = new[] { 0.8f };
        });
        var model = new GameObject("Model").AddComponent<Animation>();
        model.AddClip(run, "Run");
        model.transform.parent = seq.transform;
        Run(1);
        // With time scale zero, the delayed entries still switching on below shows they are timed
        // in unscaled time.
        Time.timeScale = 0f;

        seq.OnTrigger();
        // Enqueued after the sequence has started: the follower's panel must stay absent while
        // IsRunning is true and appear only once the one-second run ends.
        seq.enqueued.Add(follower);
        Assert.True(panel.activeSelf);
        // Twenty frames fall short of the 0.5 s delay and thirty reach it; the asserts depend on
        // this frame timing.
        Run(20);
        // Activating the Rigidbody entry makes it non-kinematic, which is why the test checks
        // !isKinematic alongside the enabled flags.
        Assert.False(box.enabled || mesh.enabled || door.enabled || !body.isKinematic);
        Run(10);
        Assert.True(box.enabled && mesh.enabled && door.enabled && !body.isKinematic);
        Assert.True(model.IsPlaying("Run"));
        // GameObject.Find returns only active objects, so a non-null result means the chained
        // trigger switched its panel on.
        Assert.True(GameObject.Find("Chained Panel") != null);
        Assert.True(shown.activeSelf);
        // At 45 frames the 0.8 s deactivate delay has passed, but the 1 s duration has not, so
        // IsRunning is still true.
        Run(15);
        Assert.False(shown.activeSelf);
        Assert.True(seq.IsRunning);
        Assert.Null(GameObject.Find("Follower Panel"));
        Run(10);
        Assert.False(seq.IsRunning);
        Assert.NotNull(GameObject.Find("Follower Panel"));

        // Reset undoes the undelayed entries at once and the delayed ones after their delays.
        seq.Reset();
        // Reset undoes the zero-delay panel at once while the box, delayed by 0.5 s, is still on.
        Assert.False(panel.activeSelf);
        Assert.True(box.enabled);
        Run(30);
        Assert.False(box.enabled || mesh.enabled || door.enabled || !body.isKinematic);
        Assert.Null(GameObject.Find("Chained Panel"));
        // Reset reverses deactivation as well, re-enabling the shown object after its own 0.8 s
        // delay, so it is still off at 30 frames and back on by 45.
        Assert.False(shown.activeSelf);
        Run(15);
        Assert.True(shown.activeSelf);
        Run(10);

        // An instant reset undoes all at once and stops the run.
        seq.OnTrigger();
        Run(30);
        // Called mid-run, after the delayed entries fired: everything flips back in one call, and
        // the later 60-frame run shows none of the pending steps comes back.
        seq.ResetInstant();
        Assert.False(panel.activeSelf || box.enabled || mesh.enabled || door.enabled || !body.isKinematic);
        Assert.True(shown.activeSelf);
        Assert.False(seq.IsRunning);
        Run(60);
        Assert.False(panel.activeSelf || box.enabled);

        // Unassigned triggers are skipped.
        OnTriggerInteraction none = null;
        // Calling these on a null reference without a NullReferenceException is possible only
        // because they are extension methods that tolerate a null target.
        none.Trigger();
        none.ResetTrigger();
        none.ResetTriggerInstant();
    }

    [Fact]
    public void SystemPausedTriggerWaitsForThePauseAndScaledTime()
    {
        var shown = new GameObject("Shown");
        var seq = Build<OnTriggerInteraction>("Paused", t =>
        {
            // This flag makes the trigger hold its delays while the system pause is set and count
            // them in scaled time; both halves are checked below.
            t.isPausedBySystem = true;
            t.deactivate = new Object[] { shown };
            t.delayDeactivate = new[] { 0.2f };
        });
        Run(1);
        JEEnginePause.SystemPaused = true;
        seq.OnTrigger();
        // Twenty frames would exceed the 0.2 s delay, but the system pause holds it.
        Run(20);
        Assert.True(shown.activeSelf);
        JEEnginePause.SystemPaused = false;
        Time.timeScale = 0f;
        // Pause lifted but time scale zero: scaled time does not advance, so the object stays on.
        Run(20);
        Assert.True(shown.activeSelf);
        Time.timeScale = 1f;
        // With normal time scale, 11 frames are enough to finish the 0.2 s delay.
        Run(11);
        Assert.False(shown.activeSelf);
    }

    [Fact]
    public void SyncGroupRunsQueuedRequestsInOrderAfterTheRunningOne()
    {
        var group = new GameObject("Group").AddComponent<OnTriggerSyncGroup>();
        var panel = Inactive("Panel");
        var seq = Build<OnTriggerInteraction>("Menu", t =>
        {
            t.syncGroup = group;
            t.duration = 0.5f;
            t.activate = new Object[] { panel };
        });
        Run(1);
        // Trigger, reset and trigger again go through the sync group; each request waits for the
        // previous one's 0.5 s run.
        seq.OnTrigger();
        seq.Reset();
        seq.OnTrigger();
        Run(20);
        // The first activation took effect; by 30 frames its run is over and the queued reset has
        // switched the panel off.
        Assert.True(panel.activeSelf);
        Run(10);
        Assert.False(panel.activeSelf);
        Run(20);
        Assert.False(panel.activeSelf);
        Run(10);
        // The reset's own 0.5 s run must finish before the second trigger fires, so the panel
        // stays off at 50 frames and comes on again by 60.
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void StarterFiresOnEnableThenEveryIntervalUpToItsTimesAndNotWhilePaused()
    {
        var probe = Probe("Probe");
        var fires = Firing(probe);
        var starter = Build<JEOnTriggerStarter>("Starter", s =>
        {
            s.onTriggersToActivate.Add(fires);
            s.activateEverySeconds = 0.5f;
            s.activateTimes = 3;
        });
        // The starter fires as soon as it is enabled, before any frame runs.
        Assert.Equal(1, probe.enables);
        JEEnginePause.SystemPaused = true;
        Run(50);
        // Fifty frames would pass the 0.5 s interval, but the system pause holds the repeats.
        Assert.Equal(1, probe.enables);
        JEEnginePause.SystemPaused = false;
        Run(100);
        // activateTimes counts the firing on enable as well: one on enable plus two repeats makes
        // three, after which the starter switches itself off.
        Assert.Equal(3, probe.enables);
        Assert.False(starter.enabled);

        // Enabled again it starts counting afresh.
        starter.enabled = true;
        Run(100);
        // Re-enabling restarts the count: three more firings, 3 + 3 = 6.
        Assert.Equal(6, probe.enables);
        Assert.False(starter.enabled);

        // With no repeats it fires only on enable.
        starter.activateTimes = 0;
        starter.enabled = true;
        Run(100);
        // With activateTimes 0, only the firing on enable happens: 6 + 1 = 7.
        Assert.Equal(7, probe.enables);
    }

    [Fact]
    public void PlatformResolutionAndTimeOutStartersFireOnTheirCondition()
    {
        var probe = Probe("Probe");
        var fires = Firing(probe);
        // Both platform triggers fire into the same probe in one frame, so the count below stays
        // at one whichever of them fires.
        Build<JEPlatformTrigger>("Android", p => { p.trigger = fires; p.platform = JEPlatformTrigger.Platform.Android; });
        Build<JEPlatformTrigger>("IOS", p => { p.trigger = fires; p.platform = JEPlatformTrigger.Platform.IOS; });
        Assert.Equal(1, probe.enables);
        // Lets the probe switch itself off so the detector's firing below counts separately.
        Run(1);

        var detector = Build<JEResolutionDetector>("Detector", d => d.ipadResolutionDetected = fires);
        Assert.Equal(1, probe.enables);
        // At the starting resolution the detector fires nothing and switches itself off.
        Assert.False(detector.enabled);
        Screen.SetResolution(1024, 768, true);
        // After the resolution change, re-enabling the detector fires the trigger at once, without
        // a frame in between.
        detector.enabled = true;
        Assert.Equal(2, probe.enables);

        var popup = new GameObject("Popup");
        Build<OnTimeOut>("TimeOut", o => { o.timeout = 0.5f; o.deactivate = popup; });
        // 22 frames fall short of the 0.5 s timeout and 27 reach it.
        Run(22);
        Assert.True(popup.activeSelf);
        Run(5);
        Assert.False(popup.activeSelf);
        // Switching the popup back on leads to a second timeout, so the timer keeps working after
        // the first one.
        popup.SetActive(true);
        Run(20);
        Assert.True(popup.activeSelf);
        Run(8);
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void CutscenesStartAndCompleteOnceOnClickOrAfterTheirDuration()
    {
        var started = Probe("Started");
        var completed = Probe("Completed");
        var onStart = Firing(started);
        var onComplete = Firing(completed);
        var skip = new GameObject("Skip").AddComponent<ButtonClicked>();
        Build<JECutSceneByButtonClick>("ByClick", c => { c.onStart = onStart; c.onComplete = onComplete; c.reactOn = skip; });
        Run(5);
        // The click-driven cutscene fires onStart on enable; nothing completes until the button is
        // clicked.
        Assert.Equal(1, started.enables);
        Assert.Equal(0, completed.enables);
        skip.OnClick();
        Run(5);
        // The second click does not fire onComplete again.
        skip.OnClick();
        Run(5);
        Assert.Equal(1, completed.enables);

        Build<JECutsceneWithTimeout>("Timed", c => { c.onStart = onStart; c.onComplete = onComplete; c.duration = 1f; });
        // The timed cutscene starts at once (2 starts in total) and has not completed after 45
        // frames of its 1 s duration.
        Run(45);
        Assert.Equal(2, started.enables);
        Assert.Equal(1, completed.enables);
        Run(100);
        Assert.Equal(2, completed.enables);
    }

    [Fact]
    public void SystemTriggerReachesReceiversAndIsReplayedToLaterOnes()
    {
        var levels = Inactive("Levels");
        var first = new GameObject("First Screen");
        var receiver = Build<JESystemTriggerReceiver>("Show Levels", r =>
        {
            r.triggerReaction = JESystemTrigger.Triggers.ShowLevels;
            r.enableOnActivation.Add(levels);
            r.disableOnActivation.Add(first);
        });
        // The sender is built after the receiver and fires when it is enabled: the receiver swaps
        // the two objects at once, and the sender then switches itself off.
        var sender = Build<JESystemTrigger>("Levels Sender", s => s.trigger = JESystemTrigger.Triggers.ShowLevels);
        Assert.True(levels.activeSelf);
        Assert.False(first.activeSelf);
        Assert.False(sender.enabled);

        // A persistent trigger sent by a button before any receiver exists reaches every later receiver.
        var shop = new GameObject("Shop Button").AddComponent<ButtonClicked>();
        Build<JESystemTrigger>("Shop Sender", s => { s.trigger = JESystemTrigger.Triggers.ShowItemsShop; s.triggerOnClick = shop; s.persistant = true; });
        // The click sends the persistent trigger while no receiver for it exists yet.
        shop.OnClick();
        var probe = Probe("Probe");
        var fires = Firing(probe);
        for (int i = 0; i < 2; i++)
        {
            Build<JESystemTriggerReceiver>("Items Shop", r => { r.triggerReaction = JESystemTrigger.Triggers.ShowItemsShop; r.onActivation = fires; });
            // One frame between receivers lets the probe switch off, so each receiver's replay is
            // counted separately.
            Run(1);
        }
        Assert.Equal(2, probe.enables);

        // A plain one is replayed only to the first receiver; a receiver can click a button in turn.
        Build<JESystemTrigger>("Hide Sender", s => s.trigger = JESystemTrigger.Triggers.HideLevels);
        var back = new GameObject("Back").AddComponent<ButtonClicked>();
        for (int i = 0; i < 2; i++)
        {
            Build<JESystemTriggerReceiver>("Hide Levels", r => { r.triggerReaction = JESystemTrigger.Triggers.HideLevels; r.onActivation = fires; r.triggerClickOnButton = back; });
            Run(1);
        }
        // Only the first of the two receivers got the plain trigger, so the count rises from 2 to
        // 3.
        Assert.Equal(3, probe.enables);
        Assert.True(back.isClicked);
    }

    [Fact]
    public void SystemTriggerReceiversOfAnUnloadedSceneLeaveTheRegistry()
    {
        // The host builds a scene's receivers each time that scene loads, by its index.
        UnityHost.RegisterScene(0, "Menu", () => Build<JESystemTriggerReceiver>("Menu Receiver", r => r.triggerReaction = JESystemTrigger.Triggers.ShowLevels));
        UnityHost.RegisterScene(1, "Level", () => Build<JESystemTriggerReceiver>("Level Receiver", r =>
        {
            r.triggerReaction = JESystemTrigger.Triggers.ShowLevels;
            r.enableOnActivation.Add(Inactive("Level Menu"));
        }));
        // Loading Menu, Level and Menu again must leave one registered receiver, the current Menu
        // one; the Level and earlier Menu receivers are dropped as their scenes unload.
        Application.LoadLevel(0);
        Application.LoadLevel(1);
        Application.LoadLevel(0);
        Run(1);
        Assert.Single(JESystemTriggerReceiver.receivers["ShowLevels"]);
    }

    [Fact]
    public void ButtonRunsItsTriggersOnNguiPressReleaseClickAndSecondClickAndOnItsKey()
    {
        UiCamera();
        var pressed = Probe("Pressed");
        var released = Probe("Released");
        var clicked = Probe("Clicked");
        var clickedAgain = Probe("Clicked Again");
        int fullClicks = 0;
        var button = Widget<ButtonClicked>("Zoom", 0f, b =>
        {
            b.onPress = Firing(pressed);
            b.onRelease = Firing(released);
            b.onClick = Firing(clicked);
            b.onSecondClick = Firing(clickedAgain);
            // The shortcut key counts as a click on this button.
            b.clickTrigger = KeyCode.Z;
        });
        // Counts every full click on this button; the expected total of 3 below is the two mouse
        // clicks plus the key click.
        button.OnFullButtonClick += (sender, on) => fullClicks++;
        var other = Widget<ButtonClicked>("Other", 3f);
        Run(1);

        Press(button);
        Assert.Equal(1, pressed.enables);
        Assert.True(button.isPushed);
        Assert.Equal(0, released.enables);
        Release();
        // Release and click triggers are checked a frame after the button went up.
        Run(1);
        Assert.Equal(1, released.enables);
        Assert.Equal(1, clicked.enables);
        Assert.False(button.isPushed);
        // The second full click goes to onSecondClick instead of onClick: clicked stays at 1 while
        // clickedAgain becomes 1.
        Click(button);
        Run(1);
        Assert.Equal(2, pressed.enables);
        Assert.Equal(1, clicked.enables);
        Assert.Equal(1, clickedAgain.enables);

        // The shortcut key clicks it on release; a press elsewhere does not.
        Input.SetKey(KeyCode.Z, true);
        Run(1);
        // Holding the key does nothing yet; the click comes only when the key is released.
        Assert.Equal(1, clicked.enables);
        Input.SetKey(KeyCode.Z, false);
        Run(2);
        // After the second click, the key click is routed to onClick again, raising it to 2.
        Assert.Equal(2, clicked.enables);
        Click(other);
        Run(1);
        // Clicking the other widget reaches only that widget: this button's pressed count and
        // full-click count do not change.
        Assert.Equal(2, pressed.enables);
        Assert.Equal(3, fullClicks);
        Assert.True(other.isClicked);
    }

    [Fact]
    public void EscapeReachesOnlyTheLastEnabledBackButtonOncePerPress()
    {
        int menuBacks = 0, dialogBacks = 0;
        // Both back buttons are active together; the one built later is the one expected to get
        // the Escape key.
        var menuBack = Build<ButtonClicked>("Menu Back", b => b.reactOnBackButton = true);
        EventDelegate.Add(menuBack.gameObject.AddComponent<JEBackButton>().onBack, () => menuBacks++);
        var dialogBack = Build<ButtonClicked>("Dialog Back", b => b.reactOnBackButton = true);
        EventDelegate.Add(dialogBack.gameObject.AddComponent<JEBackButton>().onBack, () => dialogBacks++);
        Run(1);

        Input.SetKey(KeyCode.Escape, true);
        // The key is held for five frames but counts once, and only for the dialog's back button.
        Run(5);
        Assert.Equal(0, menuBacks);
        Assert.Equal(1, dialogBacks);
        Assert.True(dialogBack.isClicked);
        Input.SetKey(KeyCode.Escape, false);
        Run(1);
        // With the dialog's button inactive, the next Escape press goes to the menu's back button.
        dialogBack.gameObject.SetActive(false);
        Input.SetKey(KeyCode.Escape, true);
        Run(1);
        Assert.Equal(1, menuBacks);
        Assert.Equal(1, dialogBacks);
    }

    [Fact]
    public void ButtonGroupLetsOneClickThroughPerIntervalAndThePauseButtonShowsItsAd()
    {
        UiCamera();
        var group = new GameObject("Group").AddComponent<ButtonClickedGroup>();
        var paused = Probe("Paused");
        var shopped = Probe("Shopped");
        var pause = Widget<ButtonClicked>("#Pause_Button", 0f, b => { b.groupOwner = group; b.onClick = Firing(paused); });
        var shop = Widget<ButtonClicked>("Shop", 3f, b => { b.groupOwner = group; b.onClick = Firing(shopped); });
        Run(1);

        // Three clicks in quick succession go through the shared group: only the first gets
        // through to its onClick, so the pause fires once and the shop click is blocked.
        Click(pause);
        Click(shop);
        Click(pause);
        Run(1);
        Assert.Equal(1, paused.enables);
        Assert.Equal(0, shopped.enables);
        // The ad service records two entries, even though only one click got through to its
        // onClick.
        Assert.Equal(new[] { "10", "10" }, Adunion4Unity.Instance.FullScreenAdsShown);
        // After 15 frames the group's interval has passed and the shop click fires.
        Run(15);
        Click(shop);
        Run(1);
        Assert.Equal(1, shopped.enables);
    }

    [Fact]
    public void RecordButtonsStepForwardAndBackThroughMenuPages()
    {
        UiCamera();
        new GameObject("Button Manager").AddComponent<JEGUIButtonManager>();
        var main = new GameObject("Main Menu");
        var levels = Inactive("Levels Menu");
        var shop = Inactive("Shop Menu");
        // Each step swaps one menu page for the next over a 0.2 s run, and the record buttons keep
        // the manager's list of steps taken.
        var toLevels = Build<OnTriggerInteraction>("To Levels", t => { t.duration = 0.2f; t.activate = new Object[] { levels }; t.deactivate = new Object[] { main }; });
        var toShop = Build<OnTriggerInteraction>("To Shop", t => { t.duration = 0.2f; t.activate = new Object[] { shop }; t.deactivate = new Object[] { levels }; });
        var play = Widget<JERecordButton>("Play", 0f, b => b.onClick = toLevels);
        var buy = Widget<JERecordButton>("Shop", 3f, b => b.onClick = toShop);
        var back = Widget<JERecordButton>("Back", -3f, b => { b.onClick = toShop; b.OnlyBackIfLastRecorded = true; });
        Run(1);

        // The second step waits until the first page has finished its run.
        Click(play);
        // Clicked while To Levels is still running, so To Shop is held back: levels is on and shop
        // is still off.
        Click(buy);
        Assert.True(levels.activeSelf);
        Assert.False(main.activeSelf || shop.activeSelf);
        Run(10);
        Assert.True(shop.activeSelf);
        Assert.False(levels.activeSelf);
        // The manager lists the recorded steps in the order they ran.
        Assert.Equal(new[] { toLevels, toShop }, Object.FindObjectOfType<JEGUIButtonManager>().onTriggers);

        Run(10);
        // This back button names To Shop, the last recorded step, so clicking it undoes that step,
        // bringing levels back and removing it from the list.
        Click(back);
        Assert.True(levels.activeSelf);
        Assert.False(shop.activeSelf);
        Run(12);
        Assert.Equal(new[] { toLevels }, Object.FindObjectOfType<JEGUIButtonManager>().onTriggers);

        // Back on the first page returns to the main menu.
        var backToMain = Widget<JERecordButton>("Back To Main", 6f, b => { b.onClick = toLevels; b.OnlyBackIfLastRecorded = true; });
        // To Levels is now the last recorded step, so undoing it brings back the main menu and
        // leaves the list empty.
        Click(backToMain);
        Run(12);
        Assert.True(main.activeSelf);
        Assert.False(levels.activeSelf);
        Assert.Empty(Object.FindObjectOfType<JEGUIButtonManager>().onTriggers);

        // A record button without actions says so and queues nothing: the next record click still steps.
        var empty = Widget<JERecordButton>("Empty", 9f);
        Press(empty);
        // The button goes up, and UnityHost.Step advances one frame, in which the empty record
        // button raises one exception and logs the message below.
        Input.SetMouseButton(0, false);
        UnityHost.Step(1);
        Assert.Equal(1, UnityHost.Exceptions);
        Assert.Contains(UnityHost.Log, l => l.Contains("Do not use recordbutton if there are no actions"));
        // The exception was expected; the counter is cleared before the test carries on.
        UnityHost.Exceptions = 0;
        Click(play);
        // The failed click queued nothing, so Play still takes effect at once.
        Assert.True(levels.activeSelf);
    }

    // A closed dialog whose close button and panel are its children; onClose switches it off.
    static JEModalDialog Dialog(string name, float x, bool excludePanel, EnableProbe focused)
    {
        // The panel is a bare collider at the dialog's x, and the close button sits one unit to
        // its right; both are built outside the dialog and moved under it below, keeping their
        // world positions.
        var panel = new GameObject(name + " Panel").AddComponent<BoxCollider>().transform;
        panel.position = new Vector3(x, 0f, 10f);
        var close = Widget<ButtonClicked>(name + " Close", x + 1f);
        var dialog = Build<JEModalDialog>(name, d =>
        {
            d.onFocus = Firing(focused);
            d.onClose = Build<OnTriggerInteraction>(name + " Closing", t => t.deactivate = new Object[] { d.gameObject });
            d.closeButtons.Add(close);
            if (excludePanel)
                d.exludedClosePresses.AddRange(new[] { panel.gameObject, close.gameObject });
        }, false);
        panel.parent = dialog.transform;
        close.transform.parent = dialog.transform;
        return dialog;
    }

    [Fact]
    public void ModalDialogTakesFocusAndClosesByItsButtonOrAPressOutside()
    {
        UiCamera();
        var modalOn = Probe("Modal On");
        var allClosed = Probe("All Closed");
        var quitFocused = Probe("Quit Focused");
        var manager = Build<JEModalDialogManager>("Dialogs", m => { m.onActiveModal = Firing(modalOn); m.onAllClosed = Firing(allClosed); });
        var fire = Widget<ButtonClicked>("Fire", 6f);
        var quit = Dialog("Quit", 0f, true, quitFocused);
        var info = Dialog("Info", -3f, false, Probe("Info Focused"));
        Run(1);

        quit.gameObject.SetActive(true);
        // Activating a dialog hands it focus and fires the manager's and the dialog's own focus
        // triggers.
        Assert.Equal(quit, manager.hasFocus);
        Assert.Equal(1, modalOn.enables);
        Assert.Equal(1, quitFocused.enables);
        Click(quit.transform.Find("Quit Panel"));
        // The panel is listed as excluded, so pressing it leaves the dialog open.
        Assert.True(quit.gameObject.activeSelf);
        Click(quit.transform.Find("Quit Close"));
        Assert.False(quit.gameObject.activeSelf);
        Assert.Null(manager.hasFocus);
        Assert.Equal(1, allClosed.enables);

        Run(1);
        quit.gameObject.SetActive(true);
        Click(fire);
        // A press on another widget closes the focused dialog and still reaches that widget.
        Assert.False(quit.gameObject.activeSelf);
        Assert.Equal(2, allClosed.enables);
        Assert.True(fire.isClicked);

        // A dialog opened over another one gets the presses; closing it gives focus back.
        Run(1);
        quit.gameObject.SetActive(true);
        Run(1);
        // The frame between opening the two dialogs lets the probes switch off, so each opening is
        // counted on its own.
        info.gameObject.SetActive(true);
        Click(info.transform.Find("Info Close"));
        Assert.False(info.gameObject.activeSelf);
        Assert.True(quit.gameObject.activeSelf);
        // Closing the top dialog leaves the dialog below it open and gives focus back to it.
        Assert.Equal(quit, manager.hasFocus);
        Run(1);
        // The quit dialog has gained focus four times: three openings plus getting it back from
        // info.
        Assert.Equal(4, quitFocused.enables);
        // Opening info over the already-open quit dialog did not fire onActiveModal again; the
        // three counts are the three openings of quit.
        Assert.Equal(3, modalOn.enables);
        // The quit dialog is still open, so onAllClosed has not fired for closing info.
        Assert.Equal(2, allClosed.enables);
        Click(fire);
        Assert.False(quit.gameObject.activeSelf);
        Assert.Equal(3, allClosed.enables);
        Click(fire);
        // With no dialog open, a press outside fires onAllClosed no more.
        Assert.Equal(3, allClosed.enables);
    }

    [Fact]
    public void HideAndShowObjectsSwitchTheManagersObjectsAndHealthBars()
    {
        var hud = new GameObject("HUD");
        var scope = new GameObject("Scope");
        Build<JEHideManager>("Hide Manager", m => m.objectsToHide = new[] { hud, scope });
        var hide = Build<JEHideSceneObject>("Hide", h => h.state = JEHideSceneObject.State.Hide, false);
        var show = Build<JEHideSceneObject>("Show", h => h.state = JEHideSceneObject.State.Show, false);
        // Activating the hide or show object is what switches the manager's objects; the triggers
        // only switch those objects on.
        var openMenu = Build<OnTriggerInteraction>("Open Menu", t => t.activate = new Object[] { hide.gameObject });
        var closeMenu = Build<OnTriggerInteraction>("Close Menu", t => t.activate = new Object[] { show.gameObject });
        Run(1);
        Assert.True(hud.activeSelf && scope.activeSelf);

        openMenu.OnTrigger();
        Assert.False(hud.activeSelf || scope.activeSelf);
        // After hiding, the hide object switches itself off again.
        Assert.False(hide.gameObject.activeSelf);
        Run(1);
        closeMenu.OnTrigger();
        Assert.True(hud.activeSelf && scope.activeSelf);
        Run(1);
        openMenu.OnTrigger();
        Assert.False(hud.activeSelf);

        // A manager that starts while the scene is hidden hides its objects at once.
        var radar = new GameObject("Radar");
        // This manager starts while the scene is hidden, so it hides its object at once.
        var radarManager = Build<JEHideManager>("Radar Manager", m => m.objectsToHide = new[] { radar });
        Run(1);
        Assert.False(radar.activeSelf);
        radarManager.enabled = false;
        // Turning the manager off and on again does not lose track of the hidden state; closeMenu
        // below still shows its object.
        radarManager.enabled = true;
        Run(1);
        closeMenu.OnTrigger();
        Assert.True(radar.activeSelf);

        Build<JEHideHealth>("Hide Health", h => h.visible = false);
        var bar = new GameObject("Zombie").AddComponent<Healthbar>();
        // A health bar created while health is hidden starts hidden.
        Assert.True(bar.hiddenHealth);
        bar.enabled = false;
        Build<JEHideHealth>("Show Health", h => h.visible = true);
        // The bar picks up the new visibility when it is enabled again.
        bar.enabled = true;
        Assert.False(bar.hiddenHealth);
    }

    [Fact]
    public void PauseStopsTimeAndAimUntilResumeEachTime()
    {
        var scope = new GameObject("Sniper Scope").AddComponent<SniperScope>();
        scope.enabled = false;
        var pauseMenu = Build<JEPauseResume>("Pause Menu", p => { p.pause = true; p.sniperScope = scope; }, false).gameObject;
        var playing = Build<JEPauseResume>("Resume", p => { p.pause = false; p.sniperScope = scope; }, false).gameObject;
        var pause = Build<OnTriggerInteraction>("Pause", t => { t.activate = new Object[] { pauseMenu }; t.deactivate = new Object[] { playing }; });
        var resume = Build<OnTriggerInteraction>("Resume Game", t => { t.activate = new Object[] { playing }; t.deactivate = new Object[] { pauseMenu }; });
        Run(1);

        // Two rounds check that pausing and resuming work again after the first resume.
        for (int i = 0; i < 2; i++)
        {
            // Set before each pause, so the assert below shows that pausing clears it and resuming
            // restores it.
            scope.enableAim = true;
            pause.OnTrigger();
            Run(1);
            Assert.False(scope.enableAim);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(JEEnginePause.SystemPaused);
            Run(2);
            resume.OnTrigger();
            Run(1);
            Assert.True(scope.enableAim);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(JEEnginePause.SystemPaused);
            Run(2);
        }
    }
}

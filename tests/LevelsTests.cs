// Levels, goals, score and progress: waves, HUD goals, the timer and the score, run as a level scene runs them.
using System.Linq;
using Assets.Scripts.Sniper;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Builds small level scenes from GameObjects in code and drives them with UnityHost ticks to check
/// wave order, fail handling, HUD target goals, HUD timers and the score with its streak bonuses.
/// The static helpers create each component with only the fields a test wires, and the tests read
/// the results from component state, GlobalStatistics and UnityHost.Exceptions. Most roots are
/// built inactive and activated once every field is set, so Unity runs Awake and OnEnable on fully
/// wired components. Coins and death or hit descriptors live in GlobalStatistics, which the tests
/// read as totals.
/// </summary>
public class LevelsTests : GameTest
{
    /// <summary>
    /// Creates a fresh GameObject per call and returns the added component. With a null parent the
    /// object stays at the scene root.
    /// </summary>
    internal static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The activate array lists the objects the tests later expect to be activated or enabled when
    /// this interaction fires, such as a marker object or an Award.
    /// </summary>
    internal static OnTriggerInteraction Trigger(string name, GameObject parent, params Object[] activate)
    {
        var trigger = Add<OnTriggerInteraction>(name, parent);
        trigger.activate = activate;
        return trigger;
    }

    // A JEAwards left disabled in the scene: each trigger that enables it grants its coins once.
    internal static JEAwards Award(int coins)
    {
        // The object is inactive while the component is added, so Unity defers the component's
        // Awake until coinsAwarded is set.
        var go = new GameObject("Award");
        go.SetActive(false);
        var award = go.AddComponent<JEAwards>();
        // Disabled before reactivation, so activating the object grants nothing; the coins come
        // when a trigger enables the component, as the first test's count of 1 coin shows.
        award.enabled = false;
        award.coinsAwarded = coins;
        go.SetActive(true);
        return award;
    }

    /// <summary>
    /// Used both as a goal that completes after time seconds and as a spawner's countdown.
    /// </summary>
    internal static SniperHUDTimer Timer(string name, GameObject parent, float time)
    {
        var timer = Add<SniperHUDTimer>(name, parent);
        timer.time = time;
        return timer;
    }

    // A unit as the units code makes one: its action names its kind, its health takes the damage.
    internal static HealthBase Zombie(string name, Globals.DeathType death = Globals.DeathType.Normal)
    {
        var go = new GameObject(name);
        var action = go.AddComponent<ItemActions>();
        action.ObjectType = Globals.TargetType.Zombie;
        action.SetDeathType(death);
        var health = go.AddComponent<HealthBase>();
        // Health is 10, so each DoDamage(50f) in these tests is more than the unit has, and the
        // tests treat that single hit as a kill.
        health.MaxHealth = health.CurrentHealth = 10f;
        return health;
    }

    /// <summary>
    /// The anchor is a separate root object that holds the icons, and it is returned so ActiveIcons
    /// can count them. The sprite is the icon template, and the label shows the combined count.
    /// </summary>
    static SniperHUDTargets Targets(out GameObject anchor)
    {
        anchor = new GameObject("Anchor");
        var targets = Add<SniperHUDTargets>("Targets");
        targets.targetAnchor = anchor;
        targets.targetSprite = Add<UISprite>("Icon").gameObject;
        targets.combineText = Add<UILabel>("Count");
        return targets;
    }

    /// <summary>
    /// Counts only direct children that are activeSelf. Hidden icons stay under the anchor but are
    /// not counted, as the later GetChild(0) check shows.
    /// </summary>
    static int ActiveIcons(GameObject anchor)
    {
        int count = 0;
        foreach (Transform icon in anchor.transform)
            if (icon.gameObject.activeSelf) count++;
        return count;
    }

    [Fact]
    public void WavesRunInOrderArmTheirSpawnersAndAchieveTheGoalsOnce()
    {
        var root = new GameObject("Waves");
        root.SetActive(false);
        var manager = root.AddComponent<JEWaveManager>();
        manager.waveLabel = Add<UILabel>("WaveLabel", root);
        manager.waveText = new[] { "Wave 1", "Wave 2" };

        var wave0 = Add<JEWave>("Wave0", root);
        var wave1 = Add<JEWave>("Wave1", root);
        // Wave 1 starts hidden. Its own activated trigger is the only thing here that shows it.
        wave1.gameObject.SetActive(false);
        wave0.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal0", wave0.gameObject, 1f) };
        wave1.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal1", wave1.gameObject, 1f) };
        var waveStartAward = Award(1);
        wave0.activated = Trigger("Wave0Activated", wave0.gameObject, waveStartAward);
        // Wave 1's activated trigger activates wave 1's own object, so it appearing proves wave 1
        // was started.
        wave1.activated = Trigger("Wave1Activated", null, wave1.gameObject);
        var done0 = new GameObject("Wave0Done");
        done0.SetActive(false);
        wave0.completed = Trigger("Wave0Completed", null, done0);

        // Wave 0 arms a spawner on a 3 s countdown and binds its target generator to the wave's HUD targets.
        var spawner = Add<SpawnSystem>("Spawner", wave0.gameObject);
        // The countdown starts at 60 s and disabled. The test expects the wave to enable it and
        // reset it to 3 s, so either value staying unchanged shows the wave did not arm it.
        spawner.timer = Timer("SpawnCountdown", spawner.gameObject, 60f);
        spawner.timer.enabled = false;
        var targets = Add<SniperHUDTargets>("Targets", wave0.gameObject);
        var generator = Add<SniperHUDTargetGenerator>("Generator", wave0.gameObject);
        wave0.triggerSpawnSystems = new[] { spawner };
        // countdowns and nbrToSpawn are read by index alongside triggerSpawnSystems. Entry 0 gives
        // the spawner its 3 s countdown and a spawnMax of 4.
        wave0.countdowns = new[] { 3f };
        wave0.nbrToSpawn = new[] { 4 };

        // The level's own goal never completes, so only the last wave achieves the goals.
        manager.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Add<JESpawnGoalValidator>("Validator", root) };
        var goalsAward = Award(100);
        manager.onGoalsAchieved = Trigger("GoalsAchieved", null, goalsAward);
        manager.wave = new[] { wave0, wave1 };
        // Activated only after every field is wired, so the manager and waves start with their
        // final setup.
        root.SetActive(true);
        Run(2);

        Assert.Equal("Wave 1", manager.waveLabel.text);
        Assert.Equal(1, GlobalStatistics.AllaMynt);
        Assert.False(spawner.enabled);
        Assert.True(spawner.timer.enabled);
        Assert.Equal(3f, spawner.timer.time);
        Assert.Same(spawner, generator.spawnSystem);
        Assert.Same(targets, generator.owner);
        Assert.Equal(4, spawner.spawnMax);
        Assert.False(targets.IsComplete);

        // Wave 0's 1 s goal completes within 1.6 s. Its completed trigger shows done0, wave 1
        // starts, and the label moves to the second text. Coins stay at 1 because wave 0 is not
        // the last wave.
        UnityHost.RunFor(1.6f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(done0.activeSelf);
        Assert.False(wave0.enabled);
        Assert.True(wave1.gameObject.activeSelf);
        Assert.Equal("Wave 2", manager.waveLabel.text);
        Assert.Equal(1, GlobalStatistics.AllaMynt);

        // Wave 1's 1 s goal completes, so the goals-achieved trigger enables the 100-coin award: 1
        // + 100 = 101.
        UnityHost.RunFor(3f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.Equal(101, GlobalStatistics.AllaMynt);
    }

    [Fact]
    public void AFailStopsTheWavesInTheTickItHappens()
    {
        var root = new GameObject("Waves");
        root.SetActive(false);
        var manager = root.AddComponent<JEWaveManager>();
        var wave0 = Add<JEWave>("Wave0", root);
        var wave1 = Add<JEWave>("Wave1", root);
        wave0.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal0", wave0.gameObject, 1f) };
        // Wave 1's 60 s goal cannot finish in this test. wave1Shown only records whether wave 1
        // was ever started.
        wave1.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal1", wave1.gameObject, 60f) };
        var wave1Shown = new GameObject("Wave1Shown");
        wave1Shown.SetActive(false);
        wave1.activated = Trigger("Wave1Activated", null, wave1Shown);
        // One fail scenario of the wave that never completes, one (the base defended for 1 s) that does.
        wave0.failScenarios = new JEWaveManager.WaveGoalBehaviour[] { Add<JESpawnGoalValidator>("Never", root), Timer("BaseLost", root, 1f) };
        var failed = new GameObject("Failed");
        failed.SetActive(false);
        manager.onFailed = Trigger("Failed", null, failed);
        manager.wave = new[] { wave0, wave1 };
        root.SetActive(true);

        // At 0.9 s neither wave 0's goal nor the BaseLost fail has reached 1 s.
        UnityHost.RunFor(0.9f);
        Assert.False(failed.activeSelf);
        // Both 1 s timers run out in this step. The test expects the fail to win: the fail trigger
        // fires, the manager disables, and wave 1 is never activated even though wave 0's goal
        // also finished.
        UnityHost.RunFor(1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(failed.activeSelf);
        Assert.False(manager.enabled);
        Assert.False(wave1Shown.activeSelf);
    }

    [Fact]
    public void TargetGoalShowsAnIconPerLiveTargetOrTheCountAndCompletesWhenAllDied()
    {
        GameObject anchor;
        var targets = Targets(out anchor);
        // combineCount 3 means that at three or more live targets one icon shows with the number,
        // and below three each target gets its own icon.
        targets.combineCount = 3;
        targets.combineTextGraphics = new GameObject("CountBack");
        var done = new GameObject("Done");
        done.SetActive(false);
        targets.onComplete = Trigger("TargetsDone", null, done);
        var zombies = new HealthBase[4];
        for (int i = 0; i < zombies.Length; i++)
        {
            zombies[i] = Zombie("Zombie" + i);
            // Setting owner is all that links a unit to the goal. The first check expects the
            // count to be 4 after two ticks.
            zombies[i].gameObject.AddComponent<SniperHUDTargetObject>().owner = targets;
        }
        Run(2);
        Assert.Equal(1, ActiveIcons(anchor));
        Assert.True(targets.combineText.enabled);
        Assert.Equal("4", targets.combineText.text);

        // The first target dies while the count still shows; then below combineCount each live target has its icon.
        zombies[0].DoDamage(50f);
        // Three live targets is still at combineCount, so the count view stays with "3".
        Run(2);
        Assert.Equal("3", targets.combineText.text);
        zombies[1].DoDamage(50f);
        Run(2);
        // Two live targets is below 3, so two per-target icons show. The anchor's first child, the
        // text, and its graphics are hidden.
        Assert.Equal(2, ActiveIcons(anchor));
        Assert.False(anchor.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(targets.combineText.enabled);
        Assert.False(targets.combineTextGraphics.activeSelf);
        Assert.False(targets.IsComplete);

        // A new target brings the count back to combineCount: the count shows again with its graphics.
        var late = Zombie("Zombie4");
        late.gameObject.AddComponent<SniperHUDTargetObject>().owner = targets;
        Run(2);
        // Back to 3 live targets (zombies 2 and 3 plus the late one), so the count view returns
        // with its graphics.
        Assert.Equal("3", targets.combineText.text);
        Assert.True(targets.combineTextGraphics.activeSelf);

        zombies[2].DoDamage(50f);
        zombies[3].DoDamage(50f);
        late.DoDamage(50f);
        Run(2);
        Assert.Equal(0, ActiveIcons(anchor));
        Assert.True(targets.IsComplete);
        Assert.True(done.activeSelf);
        // One death descriptor is recorded per killed unit: the four zombies plus the late one
        // make 5.
        Assert.Equal(5, GlobalStatistics.AllDeathDescriptors.Count);
    }

    [Fact]
    public void GeneratedTargetsCompleteAtTheSpawnCountAfterTheTimerSteps()
    {
        GameObject anchor;
        var targets = Targets(out anchor);
        targets.combineCount = 2;
        // With showLimitInLabel the label reads the count over this limit, so three generated
        // targets show "3/3".
        targets.completeWhenSpawnReached = 3;
        targets.showLimitInLabel = true;
        var duration = Add<SniperHUDTargetsCompletionDuration>("Hold");
        targets.durationBeforeComplete = duration;
        var steps = new[] { new GameObject("Step1"), new GameObject("Step2") };
        foreach (GameObject step in steps)
        {
            step.SetActive(false);
            // Each step activates its object after its own duration, one step after another, so
            // completion waits 1 + 1 = 2 s in total.
            duration.timerSteps.Add(new SniperHUDTargetsCompletionDuration.TimerInstance { activate = step, duration = 1f });
        }
        var generator = Add<SniperHUDTargetGenerator>("Generator");
        generator.generateTargetsWithoutSpawnSystem = true;
        generator.totalTargets = 3;
        generator.owner = targets;
        Run(3);
        Assert.Equal("3/3", targets.combineText.text);
        // Three targets is at least combineCount 2, so a single icon carries the count.
        Assert.Equal(1, ActiveIcons(anchor));
        Assert.False(targets.IsComplete);

        // At 1.1 s only the first step has elapsed. The goal stays incomplete even though the
        // spawn count was reached.
        UnityHost.RunFor(1.1f);
        Assert.True(steps[0].activeSelf);
        Assert.False(steps[1].activeSelf);
        Assert.False(targets.IsComplete);
        // After another second the second step fires and the goal completes.
        UnityHost.RunFor(1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(steps[1].activeSelf);
        Assert.True(targets.IsComplete);
    }

    [Fact]
    public void TargetsGeneratedBySpawnLeaveWithTheirOwnEnemy()
    {
        GameObject anchor;
        var targets = Targets(out anchor);
        var spawner = Add<SpawnSystem>("Spawner");
        var generator = Add<SniperHUDTargetGenerator>("Generator");
        generator.generateTargetsWithoutSpawnSystem = true;
        generator.generateBySpawn = true;
        generator.spawnSystem = spawner;
        generator.totalTargets = 2;
        generator.owner = targets;
        Run(1);
        // After one tick the generator has registered itself with the spawner and set spawnMax to
        // totalTargets, 2.
        Assert.Same(generator, spawner.targetGenerator);
        Assert.Equal(2, spawner.spawnMax);

        // Two enemies wired as SpawnSystem wires the ones it spawns.
        var zombies = new[] { Zombie("Zombie0"), Zombie("Zombie1") };
        foreach (HealthBase zombie in zombies)
        {
            // The death event is routed to the spawner, so the test expects the spawner to remove
            // the target attached to that enemy.
            zombie.GetComponent<ActionBase>().OnDeathEvent += spawner.OnZombieDeathEvent;
            // GenerateTarget is called through spawner.targetGenerator, which the assertion above
            // showed is this generator. Its result is attached to the enemy.
            spawner.targetGenerator.GenerateTarget().AttachToGameObject(zombie.gameObject);
        }
        Run(2);
        Assert.Equal(2, ActiveIcons(anchor));

        // Killing the second enemy removes only its own icon, and one target still keeps the goal
        // open.
        zombies[1].DoDamage(50f);
        Run(2);
        Assert.Equal(1, ActiveIcons(anchor));
        Assert.False(targets.IsComplete);
        zombies[0].DoDamage(50f);
        Run(2);
        Assert.True(targets.IsComplete);
    }

    /// <summary>
    /// Compares RGB with a 0.05 tolerance per channel and ignores alpha.
    /// </summary>
    static bool Near(Color a, Color b) { return Mathf.Abs(a.r - b.r) < 0.05f && Mathf.Abs(a.g - b.g) < 0.05f && Mathf.Abs(a.b - b.b) < 0.05f; }

    [Fact]
    public void TimerGoalCountsDownPinnedOverItsTargetAndCompletes()
    {
        Add<JERecyclePoolManager>("Pools");
        var cameras = Add<JECameraManager>("Cameras");
        cameras.gameCamera = Add<Camera>("GameCamera");
        cameras.uiCamera = Add<Camera>("UICamera");
        cameras.guiAnchor = new GameObject("GUIAnchor");
        var gui = new GameObject("TimerGUI");
        // The GUI template is inactive. The test later finds the timer's instance under the GUI
        // anchor, following the bomb.
        gui.SetActive(false);
        gui.AddComponent<JEFollowTarget>();
        Add<UILabel>("Text", gui);
        var bomb = new GameObject("Bomb");
        bomb.transform.position = new Vector3(0f, 0f, 10f);

        var root = new GameObject("Timers");
        root.SetActive(false);
        var timer = Timer("Defuse", root, 10f);
        timer.prefabGUI = gui;
        timer.prefabGUITarget = bomb;
        timer.outOfScreenLock = JEFollowTarget.Screenlocation.Edge;
        timer.textBeforeTimer = "Defuse ";
        var boom = new GameObject("Boom");
        boom.SetActive(false);
        timer.onComplete = Trigger("Boom", null, boom);
        var upTimer = Timer("Survive", root, 2f);
        upTimer.timeDir = SniperHUDTimer.TimeDirection.CountUp;
        upTimer.timeFormat = Globals.TimeFormat.SS;
        // The count-up timer has its own label, so its "SS" text can be checked apart from the GUI
        // instance.
        upTimer.combineText = Add<UILabel>("SurviveText");
        root.SetActive(true);
        Run(1);

        var label = timer.combineText;
        // textBeforeTimer is the prefix. After one tick, a fraction under 10 s remaining reads as
        // 00:09.
        Assert.Equal("Defuse 00:09", label.text);
        // The instance is parented to the camera manager's guiAnchor, and its follow component
        // gets the bomb and the Edge lock from the timer.
        Assert.Same(cameras.guiAnchor.transform, timer.prefab.transform.parent);
        var follow = timer.prefab.GetComponent<JEFollowTarget>();
        Assert.Same(bomb.transform, follow.target);
        Assert.Equal(JEFollowTarget.Screenlocation.Edge, follow.outOfScreenLock);
        Color start = label.color;

        UnityHost.RunFor(1.1f);
        // The count-up timer has run just over 1 s, shown in SS format as "01", and it completes
        // after its 2 s.
        Assert.Equal("01", upTimer.combineText.text);
        Assert.False(upTimer.IsComplete);
        UnityHost.RunFor(1f);
        Assert.True(upTimer.IsComplete);
        // About 4.9 s have now passed, so the defuse timer reads 00:05 and its label has turned
        // yellow from its starting color.
        UnityHost.RunFor(2.8f);
        Assert.Equal("Defuse 00:05", label.text);
        Assert.True(Near(Color.yellow, label.color));
        Assert.False(Near(start, label.color));
        Assert.False(timer.IsComplete);

        // Past 10 s the timer completes: boom is activated, the GUI instance is hidden, and the
        // timer disables itself.
        UnityHost.RunFor(5.1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(timer.IsComplete);
        Assert.True(boom.activeSelf);
        Assert.False(timer.prefab.activeSelf);
        Assert.False(timer.enabled);
    }

    [Fact]
    public void TimerGraphicsWithoutAnAnchorNameTheMissingAnchor()
    {
        var timer = Timer("Defuse", null, 10f);
        // Graphics are set without a targetAnchor. The first tick is expected to log exactly one
        // UnityException that names the timer's object.
        timer.combineTextGraphics = new GameObject("Clock");
        UnityHost.Step(1);
        Assert.Equal(1, UnityHost.Exceptions);
        Assert.Contains(UnityHost.Log, line => line.Contains("UnityException: Missing targetAnchor on: Defuse"));
    }

    [Fact]
    public void ScoreCountsKillsAndHitsWithStreakBonusesIntoTheLevel()
    {
        GlobalStatistics.CurrentLevel = new Assets.Scripts.System.Level.JELevelData("Level1");
        var root = new GameObject("Score");
        root.SetActive(false);
        var score = root.AddComponent<SniperHighScore>();
        score.highscoreLabel = Add<UILabel>("ScoreLabel");
        // 100.9 per zombie. The label later reads "200" for two kills, so each kill counts as 100.
        score.scoreList.Add(new SniperHighScore.ScoreInstance { targetType = Globals.TargetType.Zombie, score = 100.9f });
        var hits = Add<SniperHighScoreConsecutiveHits>("HitStreak", root);
        // A bonus of 50 after three consecutive hits on a zombie in any zone.
        hits.consecutiveHits = 3;
        hits.targetType = Globals.TargetType.Zombie;
        hits.hitZone = Globals.HitZones.NotSpecific;
        hits.hitScoreBonus = 50f;
        hits.activitateOnTargetReached = new GameObject("HitStreakShown");
        // Parented under root and inactive. The test later expects an activated "(Clone)" of it
        // under root rather than this object.
        hits.activitateOnTargetReached.transform.parent = root.transform;
        hits.activitateOnTargetReached.SetActive(false);
        var kills = Add<SniperHighScoreKillsOverTime>("DoubleKill", root);
        kills.nbrkillsGoal = 2;
        // Two headshot zombie kills within 1 s of the first kill earn 200 more.
        kills.timeFromFirstKill = 1f;
        kills.targetType = Globals.TargetType.Zombie;
        kills.deathType = Globals.DeathType.HeadShot;
        kills.hitScoreBonus = 200f;
        kills.activitateOnTargetReached = new GameObject("DoubleKillShown");
        kills.activitateOnTargetReached.SetActive(false);
        var condition = Add<SniperHighscoreCondition>("Over420");
        condition.highscoreThreshold = 420;
        condition.onComplete = Trigger("Over420Reached", null, Award(25));
        root.SetActive(true);

        var first = Zombie("Zombie0", Globals.DeathType.HeadShot);
        var second = Zombie("Zombie1", Globals.DeathType.HeadShot);
        Run(1);
        first.DoDamage(50f);
        // The ten ticks between the kills stay inside the 1 s window, as the awarded bonus shows.
        Run(10);
        second.DoDamage(50f);
        Run(2);
        // The label shows only the per-kill scores (2 × 100). The level total adds the 200 bonus:
        // 400. The second kill's descriptor holds 100 + 200 = 300.
        Assert.Equal("200", score.highscoreLabel.text);
        Assert.Equal(400, GlobalStatistics.CurrentLevel.currentHighScore);
        Assert.Equal(300, GlobalStatistics.AllDeathDescriptors[1].score);
        Assert.True(kills.activitateOnTargetReached.activeSelf);
        // 400 is still below the threshold of 420.
        Assert.False(condition.IsComplete);

        var target = Zombie("Zombie2").gameObject;
        Run(1);
        for (int i = 0; i < 3; i++)
        {
            // Each call records a hit on the zombie. The third hit completes the streak and adds
            // 50, which is stored on that hit's descriptor.
            GlobalStatistics.SniperHit(target, null);
            Run(1);
        }
        // 400 + 50 = 450 passes 420, so the condition completes and its trigger enables the
        // 25-coin award.
        Assert.Equal(450, GlobalStatistics.CurrentLevel.currentHighScore);
        Assert.Equal(50, GlobalStatistics.HitDescriptors[2].score);
        Assert.True(condition.IsComplete);
        var shown = root.GetComponentsInChildren<Transform>(true).Where(t => t.name == "HitStreakShown(Clone)").Single().gameObject;
        Assert.True(shown.activeSelf);

        // Within 1.1 s both shown objects are hidden again. The label still reads "200" because
        // the streak bonus did not change it.
        UnityHost.RunFor(1.1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.False(shown.activeSelf);
        Assert.False(kills.activitateOnTargetReached.activeSelf);
        Assert.Equal("200", score.highscoreLabel.text);
        Assert.Equal(25, GlobalStatistics.AllaMynt);
    }
}

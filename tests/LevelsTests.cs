// Levels, goals, score and progress: waves, HUD goals, the timer and the score, run as a level scene runs them.
using Assets.Scripts.Sniper;
using UnityEngine;
using Xunit;

public class LevelsTests : GameTest
{
    static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static OnTriggerInteraction Trigger(string name, GameObject parent, params Object[] activate)
    {
        var trigger = Add<OnTriggerInteraction>(name, parent);
        trigger.activate = activate;
        return trigger;
    }

    // A JEAwards left disabled in the scene: each trigger that enables it grants its coins once.
    static JEAwards Award(int coins)
    {
        var go = new GameObject("Award");
        go.SetActive(false);
        var award = go.AddComponent<JEAwards>();
        award.enabled = false;
        award.coinsAwarded = coins;
        go.SetActive(true);
        return award;
    }

    static SniperHUDTimer Timer(string name, GameObject parent, float time)
    {
        var timer = Add<SniperHUDTimer>(name, parent);
        timer.time = time;
        return timer;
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
        wave1.gameObject.SetActive(false);
        wave0.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal0", wave0.gameObject, 1f) };
        wave1.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Timer("Goal1", wave1.gameObject, 1f) };
        var waveStartAward = Award(1);
        wave0.activated = Trigger("Wave0Activated", wave0.gameObject, waveStartAward);
        wave1.activated = Trigger("Wave1Activated", null, wave1.gameObject);
        var done0 = new GameObject("Wave0Done");
        done0.SetActive(false);
        wave0.completed = Trigger("Wave0Completed", null, done0);

        // Wave 0 arms a spawner on a 3 s countdown and binds its target generator to the wave's HUD targets.
        var spawner = Add<SpawnSystem>("Spawner", wave0.gameObject);
        spawner.timer = Timer("SpawnCountdown", spawner.gameObject, 60f);
        spawner.timer.enabled = false;
        var targets = Add<SniperHUDTargets>("Targets", wave0.gameObject);
        var generator = Add<SniperHUDTargetGenerator>("Generator", wave0.gameObject);
        wave0.triggerSpawnSystems = new[] { spawner };
        wave0.countdowns = new[] { 3f };
        wave0.nbrToSpawn = new[] { 4 };

        // The level's own goal never completes, so only the last wave achieves the goals.
        manager.goalScenarios = new JEWaveManager.WaveGoalBehaviour[] { Add<JESpawnGoalValidator>("Validator", root) };
        var goalsAward = Award(100);
        manager.onGoalsAchieved = Trigger("GoalsAchieved", null, goalsAward);
        manager.wave = new[] { wave0, wave1 };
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

        UnityHost.RunFor(1.6f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(done0.activeSelf);
        Assert.False(wave0.enabled);
        Assert.True(wave1.gameObject.activeSelf);
        Assert.Equal("Wave 2", manager.waveLabel.text);
        Assert.Equal(1, GlobalStatistics.AllaMynt);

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

        UnityHost.RunFor(0.9f);
        Assert.False(failed.activeSelf);
        UnityHost.RunFor(1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(failed.activeSelf);
        Assert.False(manager.enabled);
        Assert.False(wave1Shown.activeSelf);
    }
}

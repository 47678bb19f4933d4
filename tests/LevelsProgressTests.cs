// Levels, goals, score and progress: results, level records, unlocks, XP, achievements and the level's bootstrap.
using System.IO;
using System.Linq;
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;
using static LevelsTests;

public class LevelsProgressTests : GameTest
{
    /// <summary>
    /// Casts the active social platform to the local one, whose scores and achievements lists
    /// record each post, so the tests can check exactly what was sent.
    /// </summary>
    static LocalSocialPlatform Cloud { get { return (LocalSocialPlatform)Social.Active; } }

    /// <summary>
    /// Signs the local user in with no callback; in these tests, scores and achievements reach the
    /// cloud only after this call.
    /// </summary>
    static void SignIn() { Social.localUser.Authenticate(null); }

    /// <summary>
    /// Builds one result row on an inactive object, fills in its slot number, mode and two labels
    /// (plus a target group when one is given), then activates it so the component starts up fully
    /// set.
    /// </summary>
    static JELevelSuccessSlotItem Row(int slot, JELevelSuccessSlotItem.TypeOfSuccessSlot type, Globals.TargetType group = Globals.TargetType.None)
    {
        var row = new GameObject("Row" + slot);
        row.SetActive(false);
        var item = row.AddComponent<JELevelSuccessSlotItem>();
        item.slotNbr = slot;
        item.typeOfMode = type;
        item.number = Add<UILabel>("Number", row);
        item.score = Add<UILabel>("Score", row);
        if (group != Globals.TargetType.None)
            item.groups.Add(new JELevelSuccessSlotItem.GroupList { group = group });
        row.SetActive(true);
        return item;
    }

    /// <summary>
    /// Makes one level-list entry; the board and achievement ids default to empty, and these tests
    /// leave them that way wherever no cloud post is checked.
    /// </summary>
    static JELevelData.JELevelRelationData Relation(string name, int next, string board = "", string achievement = "")
    {
        return new JELevelData.JELevelRelationData { levelName = name, nextLevelNbr = next, gameServiceHighScoreID = board, levelCompletedAchievementID = achievement };
    }

    [Fact]
    public void LevelCompleteAddsTheRowsAndGivesStarsByScoreTimeAndGoals()
    {
        var level = GlobalStatistics.CurrentLevel = new JELevelData("Level1");
        level.currentPlayTime = 100f;
        level.currentHighScore = 3000;
        GlobalStatistics.SniperShotsFired = 10;
        GlobalStatistics.TotalHits = 8;
        GlobalStatistics.RegisterDeath(new GlobalStatistics.DeathDescriptor(Globals.TargetType.Human, Globals.DeathType.Normal, Globals.TargetExactType.None));
        // The rows are created before the victory object, so they are already in place when the
        // level-complete component looks for them.
        var accuracy = Row(0, JELevelSuccessSlotItem.TypeOfSuccessSlot.Accuracy);
        var timeLeft = Row(1, JELevelSuccessSlotItem.TypeOfSuccessSlot.Timer);
        var hostages = Row(2, JELevelSuccessSlotItem.TypeOfSuccessSlot.Defend, Globals.TargetType.Human);
        hostages.nbrToDefend = 3;
        var zombies = Row(3, JELevelSuccessSlotItem.TypeOfSuccessSlot.Group, Globals.TargetType.Zombie);
        Run(1);
        // Before the level is complete, a row is hidden even after a frame has run.
        Assert.False(accuracy.gameObject.activeSelf);

        var victory = new GameObject("Victory");
        victory.SetActive(false);
        var complete = victory.AddComponent<JELevelComplete>();
        // With PlayTimeMustBeLess, a shorter play time earns more stars: 100 s is under the 120 s
        // three-star limit.
        complete.timeMode = JELevelComplete.Times.PlayTimeMustBeLess;
        complete.timeForOneStar = 300f;
        complete.timeForTwoStars = 200f;
        complete.timeForThreeStars = 120f;
        // Score and time reach three stars, but the three-star goal (never met) holds it at two.
        complete.completedScenariosThreeStars = new JEWaveManager.WaveGoalBehaviour[] { Add<JESpawnGoalValidator>("AllHostagesSaved") };
        // The limits and goals are set while the object is inactive, so they are already in place
        // when it starts.
        victory.SetActive(true);
        Run(1);

        // Completing the level pauses the game.
        Assert.True(JEEnginePause.SystemPaused);
        Assert.True(level.LevelCompleted);
        Assert.Equal(100f, level.completionTime);
        // The new score is the starting 3000 plus each row's score: accuracy is 80 * 55 = 4400,
        // the term 260 * 35 goes with the 260 s left of the 300 s one-star limit, and the two
        // surviving hostages give 2 * 255 = 510.
        Assert.Equal(3000 + 80 * 55 + 260 * 35 + 2 * 255, level.currentHighScore);
        Assert.Equal(2, level.starsAchieved);
        Assert.True(accuracy.gameObject.activeSelf && zombies.gameObject.activeSelf);
        Assert.Equal("(8/10) 80%", accuracy.number.text);
        Assert.Equal("4400", accuracy.score.text);
        // 300 - 100 = 260 seconds left, shown as minutes and seconds: 04:20.
        Assert.Equal("04:20", timeLeft.number.text);
        // Three hostages had to be defended and one Human died, which leaves x2.
        Assert.Equal("x2", hostages.number.text);
        Assert.Equal("510", hostages.score.text);
        // No Zombie deaths were registered, so the group row shows x0 but is still shown.
        Assert.Equal("x0", zombies.number.text);

        // A new record with the same name reads back what completing the level stored.
        var saved = new JELevelData("Level1");
        Assert.True(saved.LevelCompleted);
        Assert.Equal(2, saved.starsAchieved);
        Assert.Equal(level.currentHighScore, saved.bestHighScore);
        Assert.Equal(100f, saved.bestCompletionTime);
        // The global star total gains the two stars, and the whole seconds of play time go into
        // the all-game time.
        Assert.Equal(2, GlobalStatistics.Stjarnor);
        Assert.Equal(100, GlobalStatistics.AllGameTime);
    }

    [Fact]
    public void LevelRecordsKeepTheBestAddNewStarsOnceAndPostWhenSignedIn()
    {
        var level = new JELevelData("Level1") { highScoreID = "board-1", achievementID = "ach-1" };
        // A level that has never been finished reports -1 as its best time.
        Assert.Equal(-1f, level.bestCompletionTime);
        level.currentHighScore = 7000;
        level.currentPlayTime = 95f;
        level.LevelCompleted = true;
        level.starsAchieved = 2;
        level.WriteAllData(true);
        // This publish happens while signed out, so nothing is posted.
        level.PublishBestHighScoreAndAchivment();
        Assert.Empty(Cloud.scores);
        // The first write of a level that had no stars before adds its two stars to the total.
        Assert.Equal(2, GlobalStatistics.Stjarnor);

        var replay = new JELevelData("Level1") { highScoreID = "board-1", achievementID = "ach-1" };
        // The second record loads the completion, stars, best score and best time that the first
        // one wrote.
        Assert.Equal(new object[] { true, 2, 7000, 95f }, new object[] { replay.LevelCompleted, replay.starsAchieved, replay.bestHighScore, replay.bestCompletionTime });
        replay.currentHighScore = 5000;
        replay.currentPlayTime = 80.5f;
        replay.LevelCompleted = true;
        replay.starsAchieved = 3;
        SignIn();
        // Signed in, each write posts the current score of 5000, even though it is below the
        // stored best.
        replay.WriteAllData(true);
        replay.WriteAllData(true);
        // The total goes from 2 to 3, not to 5 or 8: only the stars beyond the stored two are
        // added, and writing the same result a second time adds nothing.
        Assert.Equal(3, GlobalStatistics.Stjarnor);
        // Both writes posted 5000, one score each.
        Assert.Equal(new long[] { 5000, 5000 }, Cloud.scores.Select(s => s.value));
        // The achievement is posted only once across the two writes.
        Assert.Equal("ach-1", Cloud.achievements.Single().id);

        // The best score, once, as posting the level's record does when signed in.
        replay.PublishBestHighScoreAndAchivment();
        replay.PublishBestHighScoreAndAchivment();
        // Publishing twice added a single post of the stored best, 7000.
        Assert.Equal(new long[] { 5000, 5000, 7000 }, Cloud.scores.Select(s => s.value));

        var stored = new JELevelData("Level1");
        // The lower 5000 does not replace the best of 7000, the stars rise to 3, and the faster
        // time replaces 95 but comes back as 80, not 80.5.
        Assert.Equal(new object[] { true, 3, 7000, 80f }, new object[] { stored.LevelCompleted, stored.starsAchieved, stored.bestHighScore, stored.bestCompletionTime });
    }

    [Fact]
    public void LevelListFindsLevelsByTheirWholeNameAndCarriesThemThroughTheSave()
    {
        var list = Add<JELevelListManager>("LevelList");
        // "Level10" comes first, so a lookup of "Level1" that matched by prefix would return the
        // wrong entry.
        list.levelRelations.AddRange(new[] { Relation("Level10", 2), Relation("Level1", 2), Relation("Level2", 1) });
        list.extraLevels.Add(Relation("Bonus1", 0));
        // Adding the list component registers it as the global level list.
        Assert.Same(list, GlobalStatistics.levelList);
        // "Level1" finds the entry at index 1 and skips "Level10", so names must match in full.
        Assert.Same(list.levelRelations[1], list.GetCurrentLevel("Level1"));
        // A name that is not in the main relations is looked up in the extra levels as well.
        Assert.Same(list.extraLevels[0], list.GetCurrentLevel("Bonus1"));
        // Level2's nextLevelNbr of 1 indexes the relations from zero, which gives "Level1" rather
        // than "Level10".
        Assert.Equal("Level1", list.GetNextLevel("Level2").levelName);
        // A name that is only a prefix finds nothing and returns null.
        Assert.Null(list.GetCurrentLevel("Level"));

        new JELevelData("Level2").WriteData(3, 12000, true, 61);
        new JELevelData("Bonus1").WriteData(1, 800, true, 30);
        var save = new byte[256];
        int end = list.SerializeAllLevels(save, 0);
        // The end offset is 4 + 3 * 13 for the three relations and 4 + 13 for the one extra level,
        // so each level takes 13 bytes after a 4-byte part per list.
        Assert.Equal(4 + 3 * 13 + 4 + 13, end);

        PlayerPrefs.DeleteAll();
        // After every stored value is deleted, the load reads the same number of bytes the save
        // wrote and returns the same end.
        Assert.Equal(end, list.DeSerializeAllLevels(save, 0));
        var level2 = new JELevelData("Level2");
        Assert.Equal(new object[] { true, 3, 12000, 61f }, new object[] { level2.LevelCompleted, level2.starsAchieved, level2.bestHighScore, level2.bestCompletionTime });
        Assert.Equal(800, new JELevelData("Bonus1").bestHighScore);
        // Level1 was never written before the save, so it loads as not completed.
        Assert.False(new JELevelData("Level1").LevelCompleted);
        // The load restores the level records but leaves the star total at zero.
        Assert.Equal(0, GlobalStatistics.Stjarnor);
    }

    [Fact]
    public void UnlockFiresOnceItsLevelIsCompletedAndTheXpLevelReached()
    {
        GlobalStatistics.levelShifts = new[] { 100, 200 };
        var list = Add<JELevelListManager>("LevelList");
        list.levelRelations.Add(Relation("Level1", 0, "board-1", "ach-1"));
        var unlocked = new GameObject("Level2Unlocked");
        unlocked.SetActive(false);
        var lockGo = new GameObject("Level2Lock");
        lockGo.SetActive(false);
        var unlock = lockGo.AddComponent<JELevelCompletedTrigger>();
        // The unlock needs both conditions: this level completed and XP level 1 reached.
        unlock.requiredlevelName = "Level1";
        unlock.requiredXPLevel = 1;
        unlock.completedTriggers = new[] { Trigger("Unlock", null, unlocked) };
        lockGo.SetActive(true);
        Run(1);
        // Level1 is not completed yet, so the unlock target stays off.
        Assert.False(unlocked.activeSelf);

        // A loaded save completes Level1; the checks run again after the load.
        new JELevelData("Level1").WriteData(3, 9000, true, 70);
        var save = new byte[64];
        list.SerializeAllLevels(save, 0);
        PlayerPrefs.DeleteAll();
        list.DeSerializeAllLevels(save, 0);
        SignIn();
        // The loaded save is not picked up until the checks are run again by hand.
        JELevelCompletedTrigger.ReRunAllChecks();
        Run(1);
        // The level is now completed but the XP level is still 0, so the target stays locked; the
        // check still posts Level1's stored score and achievement because the user is signed in.
        Assert.False(unlocked.activeSelf);
        Assert.Equal(9000, Cloud.scores.Single().value);
        Assert.Equal("ach-1", Cloud.achievements.Single().id);

        // With level shifts of 100 and 200, 150 XP reaches XP level 1.
        GlobalStatistics.AddXp(150);
        JELevelCompletedTrigger.ReRunAllChecks();
        Run(1);
        // Both conditions now hold, so the unlock trigger activates its target.
        Assert.True(unlocked.activeSelf);
        // This second check posted no further score.
        Assert.Single(Cloud.scores);

        // The lock goes with its scene, and with it its check.
        Object.Destroy(lockGo);
        Run(1);
        // Destroying the lock also removes its entry from the static list of checks, so later
        // re-runs do not reach an object that no longer exists.
        Assert.Empty(JELevelCompletedTrigger.levelCompleteChecks);
    }

    /// <summary>
    /// Returns a new object left inactive, so a later assertion can see whether a trigger switched
    /// it on.
    /// </summary>
    static GameObject Shown(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    [Fact]
    public void KillsGiveTheMostSpecificXpAndRaiseTheLevel()
    {
        var level = GlobalStatistics.CurrentLevel = new JELevelData("Level1");
        var xpLevels = new GameObject("XpLevels");
        xpLevels.SetActive(false);
        // The XP thresholds are copied into the global level shifts once the object starts.
        xpLevels.AddComponent<JEXPLevels>().levelXpAmounts = new[] { 100, 250, 500 };
        var experience = xpLevels.AddComponent<JEExperienceManager>();
        experience.experiences.Add(new JEExperienceManager.JEExperience { _tt = Globals.TargetType.Zombie, xp = 10 });
        // Both entries match a Zombie kill; the entry that also names the death type wins for head
        // shots, so a head shot gives 40 and a normal kill gives 10.
        experience.experiences.Add(new JEExperienceManager.JEExperience { _tt = Globals.TargetType.Zombie, _dt = Globals.DeathType.HeadShot, xp = 40 });
        var ranks = new[] { Shown("Rank1"), Shown("Rank2") };
        for (int i = 0; i < ranks.Length; i++)
        {
            // One level-change watcher is added per rank, each one switching on its rank object
            // when its level is reached.
            var change = xpLevels.AddComponent<JEOnLevelChange>();
            change.level = i + 1;
            change.onLevelReached = Trigger("Rank" + (i + 1), null, ranks[i]);
        }
        xpLevels.SetActive(true);
        Run(1);
        Assert.Equal(new[] { 100, 250, 500 }, GlobalStatistics.levelShifts);

        var kills = new[] { Zombie("Walker"), Zombie("Head0", Globals.DeathType.HeadShot), Zombie("Head1", Globals.DeathType.HeadShot), Zombie("Head2", Globals.DeathType.HeadShot) };
        Run(1);
        kills[0].DoDamage(50f);
        kills[1].DoDamage(50f);
        Run(2);
        // One normal kill and one head shot give 10 + 40 = 50 XP, below the first threshold of
        // 100, so the level stays 0.
        Assert.Equal(50, GlobalStatistics.CurrentXp);
        Assert.Equal(0, GlobalStatistics.level);
        kills[2].DoDamage(50f);
        kills[3].DoDamage(50f);
        Run(2);
        Assert.Equal(130, GlobalStatistics.CurrentXp);
        // Two more head shots give 50 + 80 = 130, which is at least 100 but below 250, so the
        // level becomes 1.
        Assert.Equal(1, GlobalStatistics.level);
        Assert.True(level.levelUp);
        Assert.Equal(130, level.xpCollected);
        Assert.True(ranks[0].activeSelf);
        // Only the first rank's trigger has fired; the second waits for 250.
        Assert.False(ranks[1].activeSelf);

        var debugUp = new GameObject("DebugXpUp");
        debugUp.SetActive(false);
        debugUp.AddComponent<JEDebugXpChange>().addXp = 150;
        debugUp.SetActive(true);
        Run(1);
        Assert.Equal(280, GlobalStatistics.CurrentXp);
        // 130 + 150 = 280 passes 250, so the level becomes 2 and the second rank fires.
        Assert.Equal(2, GlobalStatistics.level);
        Assert.True(ranks[1].activeSelf);
        // XP added through the debug component is not counted in the level's collected XP, which
        // stays at 130.
        Assert.Equal(130, level.xpCollected);

        var debugDown = new GameObject("DebugXpDown");
        debugDown.SetActive(false);
        debugDown.AddComponent<JEDebugXpChange>().addXp = -200;
        debugDown.SetActive(true);
        // These values are checked with no frame run, so the change applies as soon as the
        // component is enabled; 280 - 200 = 80 is below 100, so the level drops to 0.
        Assert.Equal(80, GlobalStatistics.CurrentXp);
        Assert.Equal(0, GlobalStatistics.level);
    }

    /// <summary>
    /// Adds a numbered kill challenge under the manager that counts Zombie kills until the required
    /// number is reached.
    /// </summary>
    static JEChallangeKill KillChallenge(GameObject manager, int nbr, int required)
    {
        var challenge = Add<JEChallangeKill>("Kills" + nbr, manager);
        challenge.challengeNbr = nbr;
        challenge.nbrRequired = required;
        challenge.killsToCount.Add(new JEGUIStatisticsScreen.Group { _tt = Globals.TargetType.Zombie });
        return challenge;
    }

    [Fact]
    public void AchievementsCountKillsShowProgressSaveAwardAndReport()
    {
        GlobalStatistics.CurrentLevel = new JELevelData("Level1");
        var manager = new GameObject("Level1Achievements");
        manager.SetActive(false);
        manager.AddComponent<JEAchievementManager>();
        var kills = KillChallenge(manager, 1, 3);
        kills.achievement = JEAchievementManager.Achievements.Achievement01;
        kills.achievementID = "ach-kills";
        var award = new GameObject("Award");
        award.SetActive(false);
        kills.award = award.AddComponent<JEAwards>();
        // The award is disabled so that it does not pay out when its object is activated; here
        // only the challenge pays it.
        kills.award.enabled = false;
        kills.award.coinsAwarded = 50;
        kills.award.itemGroups.Add(new JEAwards.ItemAmount { itemType = GlobalStatistics.JEItem.UsableItems.Grenade, nbrItems = 2 });
        // awardOnce with a unique identifier stops a later challenge that shares this award from
        // paying again.
        kills.award.awardOnce = true;
        kills.award.uniqueIdentifier = "Level1Kills";
        award.SetActive(true);
        var speedrun = Add<JEChallangeTime>("Speedrun", manager);
        speedrun.challengeNbr = 2;
        speedrun.levelCompletionTime = 60f;

        var gui = new GameObject("KillsGUI");
        gui.SetActive(false);
        var binder = gui.AddComponent<JEGUIAchievementBinder>();
        binder.achievement = JEAchievementManager.Achievements.Achievement01;
        binder.progress = Add<UILabel>("Progress", gui);
        binder.completed = Add<UILabel>("Completed", gui);
        binder.progressSlider = Add<UISlider>("Slider", gui);
        var firstTime = Shown("FirstTime");
        // onCompleteOnce fires the first time the challenge shows as complete.
        binder.onCompleteOnce = Trigger("FirstTime", null, firstTime);
        gui.SetActive(true);
        SignIn();
        // The manager is activated last, after its challenges and the signed-in user are in place.
        manager.SetActive(true);

        var zombies = Enumerable.Range(0, 3).Select(i => Zombie("Zombie" + i)).ToArray();
        Run(1);
        zombies[0].DoDamage(50f);
        zombies[1].DoDamage(50f);
        // The checks run on a period of about two seconds, so the runs here go just past two
        // seconds before the results are read.
        UnityHost.RunFor(2.2f);
        // Two of the three kills show as "2/3", and the slider shows the same fraction.
        Assert.Equal("2/3", binder.progress.text);
        Assert.Equal(2f / 3f, binder.progressSlider.value, 3);
        Assert.False(kills.IsComplete);
        Assert.False(speedrun.IsComplete);

        zombies[2].DoDamage(50f);
        UnityHost.RunFor(2.1f);
        Assert.Equal(0, UnityHost.Exceptions);
        Assert.True(kills.IsComplete);
        // The completion is stored under the manager's name followed by the challenge number.
        Assert.True(JEDataAccess.GetBool("Level1Achievements1"));
        Assert.Equal("Complete", binder.completed.text);
        Assert.False(binder.progress.gameObject.activeSelf);
        Assert.True(firstTime.activeSelf);
        // The award paid 50 coins and 2 grenades, and the grenade count is stored under its item
        // key.
        Assert.Equal(50, GlobalStatistics.AllaMynt);
        Assert.Equal(2, JEDataAccess.GetInt("totItemsGrenade"));
        Assert.Equal("ach-kills", Cloud.achievements.Single().id);

        GlobalStatistics.CurrentLevel.currentPlayTime = 55f;
        GlobalStatistics.CurrentLevel.LevelCompleted = true;
        UnityHost.RunFor(2.1f);
        // 55 s is under the 60 s limit and the level is complete, so the timed challenge completes
        // at the next check.
        Assert.True(speedrun.IsComplete);

        // The save section carries the completions; a replay loads them and awards nothing again.
        var save = new byte[128];
        int end = JEAchievementManager.Serialize("Level1Achievements", save, 0);
        Assert.Equal(4 + 60, end);
        // The stored flag is cleared first, so the true value checked later can only come from the
        // load.
        JEDataAccess.SetBool("Level1Achievements1", false);
        Assert.Equal(end, JEAchievementManager.Deserialize("Level1Achievements", save, 0));
        Object.Destroy(manager);
        Run(1);
        var replay = new GameObject("Level1Achievements");
        replay.SetActive(false);
        replay.AddComponent<JEAchievementManager>();
        var replayKills = KillChallenge(replay, 1, 3);
        replayKills.award = kills.award;
        replay.SetActive(true);
        Run(1);
        // The new challenge with the same manager name and number starts out complete from the
        // stored flag.
        Assert.True(replayKills.IsComplete);
        // The shared award does not pay again: the coins stay at 50.
        Assert.Equal(50, GlobalStatistics.AllaMynt);
    }

    [Fact]
    public void ATimedKillChallengeOpensAFreshWindowAfterOneCloses()
    {
        GlobalStatistics.CurrentLevel = new JELevelData("Level1");
        var manager = new GameObject("Level1Achievements");
        manager.SetActive(false);
        manager.AddComponent<JEAchievementManager>();
        var fast = KillChallenge(manager, 1, 2);
        fast.timerUsed = true;
        // The timer sets the window's length: the second kill has to come within 3 s of the window
        // opening.
        fast.timer = new Assets.Scripts.System.Common.JETimer(3f);
        manager.SetActive(true);
        var zombies = Enumerable.Range(0, 3).Select(i => Zombie("Zombie" + i)).ToArray();
        Run(1);

        // One kill opens a window (at the next check, 2 s on) that closes 3 s later with no second kill.
        zombies[0].DoDamage(50f);
        UnityHost.RunFor(6.5f);
        // Two more kills 2 s apart: the window the first opens is still open at the second.
        zombies[1].DoDamage(50f);
        UnityHost.RunFor(2f);
        zombies[2].DoDamage(50f);
        UnityHost.RunFor(2.1f);
        Assert.Equal(0, UnityHost.Exceptions);
        // The second and third kills fall in the same window, which reaches the two kills
        // required.
        Assert.True(fast.IsComplete);
    }

    // The level scene (its bootstrap first, as it sits at the top of the scene), the control scene it loads with the
    // camera, health, pause button, level list and XP levels, and the menus scene with pause, game over and victory.
    static void RegisterLevelScenes()
    {
        UnityHost.RegisterScene(1, "Level1", () =>
        {
            var boot = new GameObject("LevelLoader");
            boot.SetActive(false);
            var loading = boot.AddComponent<JESniperAdditiveGameLoading>();
            loading.controlScene = "SceneGameLogic";
            loading.menusScene = "SceneGameLogic_Menus";
            // The extra data scene is set to an empty string.
            loading.extraDataScene = string.Empty;
            loading.sniperCameraLocation = new GameObject("SniperCameraLocation");
            loading.sniperCameraLocation.transform.position = new Vector3(1f, 2f, 3f);
            loading.maximumX = 45f;
            // The three triggers get the menu objects they activate only once the menus scene has
            // loaded.
            loading.pauseTrigger = Add<OnTriggerInteraction>("PauseTrigger");
            loading.gameoverTrigger = Add<OnTriggerInteraction>("GameOverTrigger");
            loading.victoryTrigger = Add<OnTriggerInteraction>("VictoryTrigger");
            var placement = new GameObject("HealthPlacement");
            placement.AddComponent<SniperPlayerHealthPlacer>();
            // The reference's health holder is filled in later; the bootstrap test expects it to
            // be the control scene's SniperHealth, moved under this placement object.
            Add<ReferenceBase>("Reference", placement).actionHolder = placement;
            boot.SetActive(true);
        });
        UnityHost.RegisterScene(2, "SceneGameLogic", () =>
        {
            var logic = new GameObject("SceneGameLogic");
            new GameObject("SniperHealth").transform.parent = logic.transform;
            Add<Camera>("UI_Camera", logic);
            new GameObject("JEGUICamera").transform.parent = logic.transform;
            Add<SniperMouse>("SniperCamera", logic);
            // The scope (sniper play, not built here) hands the mouse its touch joystick.
            SniperMouse.touchController = Add<UIJoystick>("Joystick", logic);
            // The pause button's click is later wired to the bootstrap's pause trigger.
            logic.AddComponent<JEMenuConnector>().connectPauseWithButtonOnClick = Add<ButtonClicked>("#Pause_Button", logic);
            var list = Add<JELevelListManager>("LevelList", logic);
            list.levelRelations.Add(Relation("Level1", 0, "board-1", "ach-1"));
            // The first XP level needs 20, so the 30 XP in the game-over test counts as a
            // level-up.
            Add<JEXPLevels>("XpLevels", logic).levelXpAmounts = new[] { 20, 100 };
        });
        UnityHost.RegisterScene(3, "SceneGameLogic_Menus", () =>
        {
            var menus = new GameObject("SceneGameLogic_Menus");
            // Each menu starts inactive with its own Show trigger, and the pause trigger is
            // expected to activate both the menu and that trigger.
            foreach (string name in new[] { "01 Prefab_Pause", "02 Prefab_GameOver", "03 Prefab_Victory" })
            {
                var menu = new GameObject(name);
                menu.transform.parent = menus.transform;
                menu.SetActive(false);
                Add<OnTriggerInteraction>("Show", menu);
            }
            var gameOverMenu = menus.transform.Search("02 Prefab_GameOver").gameObject;
            var gameOver = gameOverMenu.AddComponent<JELevelGameOver>();
            gameOver.xpCollected = Add<UILabel>("Xp", gameOverMenu);
            gameOver.coinsCollected = Add<UILabel>("Coins", gameOverMenu);
            gameOver.levelUp = Add<OnTriggerInteraction>("LevelUp", gameOverMenu);
            // The level-up trigger activates the banner, which the game-over screen shows once a
            // level-up has happened.
            gameOver.levelUp.activate = new Object[] { Add<UILabel>("LevelUpBanner", gameOverMenu).gameObject };
            var retry = new GameObject("#Retry");
            retry.transform.parent = gameOverMenu.transform;
            retry.SetActive(false);
            // Retry sits on an inactive object; its reset runs only when that object is activated.
            retry.AddComponent<JEResetCurrentLevel>();
            menus.transform.Search("03 Prefab_Victory").gameObject.AddComponent<JELevelComplete>();
        });
    }

    [Fact]
    public void LevelBootstrapLoadsItsPartsStartsTheLevelAndWiresTheMenus()
    {
        RegisterLevelScenes();
        GlobalStatistics.RegisterDeath(new GlobalStatistics.DeathDescriptor(Globals.TargetType.Zombie, Globals.DeathType.Normal, Globals.TargetExactType.None));
        GlobalStatistics.SniperShotsFired = 12;
        // A death and some shots are recorded before the load, so the assertions show that
        // starting the level clears them.
        Application.LoadLevel("Level1");
        Run(2);

        var loading = JESniperAdditiveGameLoading.active;
        Assert.NotNull(loading);
        // The current level's name and its board and achievement ids come from the relation that
        // has the same name in the loaded level list.
        Assert.Equal("Level1", GlobalStatistics.CurrentLevel.name);
        Assert.Equal("board-1", GlobalStatistics.CurrentLevel.highScoreID);
        Assert.Equal("ach-1", GlobalStatistics.CurrentLevel.achievementID);
        Assert.Empty(GlobalStatistics.AllDeathDescriptors);
        Assert.Empty(GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.Zombie, Globals.TargetExactType.None, Globals.DeathType.None));
        Assert.Equal(0, GlobalStatistics.SniperShotsFired);
        // Starting the level also creates the RVO simulator instance.
        Assert.NotNull(RVO.Simulator.Instance);

        var logic = GameObject.Find("SceneGameLogic");
        var mouse = logic.GetComponentInChildren<SniperMouse>();
        // The sniper camera is moved to the camera location and takes the bootstrap's maximumX.
        Assert.Equal(new Vector3(1f, 2f, 3f), mouse.transform.position);
        Assert.Equal(45f, mouse.maximumX);
        var placement = Object.FindObjectOfType<SniperPlayerHealthPlacer>();
        var health = placement.GetComponentInChildren<ReferenceBase>().healthHolder;
        Assert.Equal("SniperHealth", health.name);
        Assert.Same(placement.transform, health.transform.parent);
        var menus = GameObject.Find("SceneGameLogic_Menus");
        // The menus scene is parented under the UI camera of the control scene.
        Assert.Same(logic.transform.Search("UI_Camera"), menus.transform.parent);
        var pause = menus.transform.Search("01 Prefab_Pause").gameObject;
        Assert.Equal(new Object[] { pause, pause.GetComponentInChildren<OnTriggerInteraction>(true) }, loading.pauseTrigger.activate);
        // The pause button now fires the same trigger that shows the pause menu.
        Assert.Same(loading.pauseTrigger, logic.GetComponent<JEMenuConnector>().connectPauseWithButtonOnClick.onClick);
        Assert.Same(menus.transform.Search("02 Prefab_GameOver").gameObject, loading.gameoverTrigger.activate[0]);
        var victory = menus.transform.Search("03 Prefab_Victory").gameObject;
        Assert.Same(victory, loading.victoryTrigger.activate[0]);

        // Play time runs while playing; after a resume time comes back to full speed in about two seconds.
        UnityHost.RunFor(1f);
        Assert.Equal(1f, GlobalStatistics.CurrentLevel.currentPlayTime, 1);
        Time.timeScale = 0f;
        loading.resumeFromPause = true;
        UnityHost.RunFor(1f);
        // After a resume, the time scale rises from 0 to about 0.5 in one second and reaches 1
        // just after two seconds, and then the resume flag is cleared.
        Assert.Equal(0.5f, Time.timeScale, 1);
        UnityHost.RunFor(1.1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(loading.resumeFromPause);

        // Victory ends the play time.
        loading.victoryTrigger.Trigger();
        Run(2);
        Assert.True(victory.activeSelf);
        Assert.True(GlobalStatistics.CurrentLevel.LevelCompleted);
        float played = GlobalStatistics.CurrentLevel.currentPlayTime;
        Run(10);
        // Ten more frames after victory leave the play time unchanged, and the completion has been
        // saved under the level's name.
        Assert.Equal(played, GlobalStatistics.CurrentLevel.currentPlayTime);
        Assert.True(new JELevelData("Level1").LevelCompleted);
    }

    [Fact]
    public void GameOverCountsTheLossAndRetryReloadsTheLevel()
    {
        RegisterLevelScenes();
        Application.LoadLevel("Level1");
        Run(2);
        var loading = JESniperAdditiveGameLoading.active;
        var pickup = new GameObject("Pickup");
        pickup.SetActive(false);
        var award = pickup.AddComponent<JEAwards>();
        award.coinsAwarded = 5;
        award.xpAward = 30;
        // Activating the award gives 5 coins and 30 XP to the current level.
        pickup.SetActive(true);
        UnityHost.RunFor(2f);

        loading.gameoverTrigger.Trigger();
        Run(2);
        var menu = GameObject.Find("SceneGameLogic_Menus").transform.Search("02 Prefab_GameOver");
        Assert.Equal(1, GlobalStatistics.AllLevelsGameOver);
        // Game over counts one loss and adds the two seconds of play time to the all-game time.
        Assert.Equal(2, GlobalStatistics.AllGameTime);
        Assert.Equal("5", menu.Search("Coins").GetComponent<UILabel>().text);
        Assert.Equal("30", menu.Search("Xp").GetComponent<UILabel>().text);
        // 30 XP passes the first XP level of 20, so the level-up banner is shown.
        Assert.True(menu.Search("LevelUpBanner").gameObject.activeSelf);
        // Game over saves the stored values to the PlayerPrefs file.
        Assert.Contains("AllLevelsGameOver", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));

        menu.Search("#Retry").gameObject.SetActive(true);
        // Activating Retry shows one full-screen ad and counts a reset before any frame runs.
        Assert.Equal(new[] { "12" }, Adunion4Unity.Instance.FullScreenAdsShown);
        Assert.Equal(1, GlobalStatistics.AllLevelResets);
        // The reset adds the current play time of 2 s again, taking the all-game time from 2 to 4.
        Assert.Equal(4, GlobalStatistics.AllGameTime);
        Assert.Contains("AllLevelResets", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
        Run(2);
        // The reload brings a new bootstrap instance, with no coins and no play time, and only one
        // bootstrap exists afterwards.
        Assert.NotSame(loading, JESniperAdditiveGameLoading.active);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(0, GlobalStatistics.CurrentLevel.CoinsCollected);
        Assert.True(GlobalStatistics.CurrentLevel.currentPlayTime < 0.1f);
        Assert.Single(Object.FindObjectsOfType<JESniperAdditiveGameLoading>());
    }

    /// <summary>
    /// Holds the key for one frame and then releases it for one frame, so a single click is seen.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Run(1);
        Input.SetKey(key, false);
        Run(1);
    }

    [Fact]
    public void SubMenusLoadOnTheirFirstClickThenShowAndHide()
    {
        UnityHost.RegisterScene(5, "Talents", () =>
        {
            var scene = new GameObject("GUIScene_Talents");
            var content = new GameObject("Content");
            content.transform.parent = scene.transform;
            content.SetActive(false);
            new GameObject("UI Root (2D)").transform.parent = content.transform;
            Add<ButtonClicked>("#Done_Button", content).clickTrigger = KeyCode.D;
        });
        var root = new GameObject("MainMenu");
        root.SetActive(false);
        var menus = root.AddComponent<JESniperAdditiveMenuLoading>();
        menus.gameModes = new GameObject("GameModes");
        menus.loadingScreen = Shown("LoadingScreen");
        menus.loadingSlider = Add<UISlider>("LoadingSlider");
        var title = new GameObject("Title");
        // Objects in this list are switched off as soon as a load is clicked.
        menus.deactivateOnLoadClick = new System.Collections.Generic.List<GameObject> { title };
        var talents = new JESniperAdditiveMenuLoading.SubMenu { scene = "Talents", scenePlacement = Shown("TalentsPlacement") };
        talents.activationButton = Add<ButtonClicked>("TalentsButton");
        talents.activationButton.clickTrigger = KeyCode.T;
        var background = new GameObject("Background");
        // This object stays hidden for as long as the sub-menu is shown.
        talents.sceneActiveHidden.Add(background);
        menus.subMenues.Add(talents);
        root.SetActive(true);
        Run(1);

        Press(KeyCode.T);
        // The first click shows the loading screen and hides the title before the scene has
        // finished loading.
        Assert.True(menus.loadingScreen.activeSelf);
        Assert.False(title.activeSelf);
        Run(1);
        // One frame into the load, the slider shows partial progress, strictly between 0 and 1.
        Assert.True(menus.loadingSlider.value > 0f && menus.loadingSlider.value < 1f);
        Run(2);
        Assert.False(menus.loadingScreen.activeSelf);
        var loaded = GameObject.Find("GUIScene_Talents");
        // The loaded scene root is moved under the sub-menu's placement object.
        Assert.Same(talents.scenePlacement.transform, loaded.transform.parent);
        Assert.True(loaded.transform.GetChild(0).gameObject.activeSelf);
        // The first child of the loaded root is activated, but its "UI Root (2D)" is left
        // inactive.
        Assert.False(loaded.transform.Search("UI Root (2D)").gameObject.activeSelf);
        Assert.True(talents.scenePlacement.activeSelf);
        Assert.False(menus.gameModes.activeSelf);
        Assert.False(background.activeSelf);

        // The Done button inside the loaded scene hides the sub-menu and brings back the game
        // modes and the background.
        Press(KeyCode.D);
        Assert.False(talents.scenePlacement.activeSelf);
        Assert.True(menus.gameModes.activeSelf);
        Assert.True(background.activeSelf);

        Press(KeyCode.T);
        Run(3);
        Assert.True(talents.scenePlacement.activeSelf);
        Assert.False(menus.loadingScreen.activeSelf);
        // The second click shows the scene that is already loaded and does not load it again: only
        // one Done button exists.
        Assert.Single(Object.FindObjectsOfType<ButtonClicked>().Where(b => b.name == "#Done_Button"));
    }
}

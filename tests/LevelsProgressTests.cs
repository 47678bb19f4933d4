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
    public LevelsProgressTests() { RerunStaticInitializers(); }

    static LocalSocialPlatform Cloud { get { return (LocalSocialPlatform)Social.Active; } }

    static void SignIn() { Social.localUser.Authenticate(null); }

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
        var accuracy = Row(0, JELevelSuccessSlotItem.TypeOfSuccessSlot.Accuracy);
        var timeLeft = Row(1, JELevelSuccessSlotItem.TypeOfSuccessSlot.Timer);
        var hostages = Row(2, JELevelSuccessSlotItem.TypeOfSuccessSlot.Defend, Globals.TargetType.Human);
        hostages.nbrToDefend = 3;
        var zombies = Row(3, JELevelSuccessSlotItem.TypeOfSuccessSlot.Group, Globals.TargetType.Zombie);
        Run(1);
        Assert.False(accuracy.gameObject.activeSelf);

        var victory = new GameObject("Victory");
        victory.SetActive(false);
        var complete = victory.AddComponent<JELevelComplete>();
        complete.timeMode = JELevelComplete.Times.PlayTimeMustBeLess;
        complete.timeForOneStar = 300f;
        complete.timeForTwoStars = 200f;
        complete.timeForThreeStars = 120f;
        // Score and time reach three stars, but the three-star goal (never met) holds it at two.
        complete.completedScenariosThreeStars = new JEWaveManager.WaveGoalBehaviour[] { Add<JESpawnGoalValidator>("AllHostagesSaved") };
        victory.SetActive(true);
        Run(1);

        Assert.True(JEEnginePause.SystemPaused);
        Assert.True(level.LevelCompleted);
        Assert.Equal(100f, level.completionTime);
        Assert.Equal(3000 + 80 * 55 + 260 * 35 + 2 * 255, level.currentHighScore);
        Assert.Equal(2, level.starsAchieved);
        Assert.True(accuracy.gameObject.activeSelf && zombies.gameObject.activeSelf);
        Assert.Equal("(8/10) 80%", accuracy.number.text);
        Assert.Equal("4400", accuracy.score.text);
        Assert.Equal("04:20", timeLeft.number.text);
        Assert.Equal("x2", hostages.number.text);
        Assert.Equal("510", hostages.score.text);
        Assert.Equal("x0", zombies.number.text);

        var saved = new JELevelData("Level1");
        Assert.True(saved.LevelCompleted);
        Assert.Equal(2, saved.starsAchieved);
        Assert.Equal(level.currentHighScore, saved.bestHighScore);
        Assert.Equal(100f, saved.bestCompletionTime);
        Assert.Equal(2, GlobalStatistics.Stjarnor);
        Assert.Equal(100, GlobalStatistics.AllGameTime);
    }

    [Fact]
    public void LevelRecordsKeepTheBestAddNewStarsOnceAndPostWhenSignedIn()
    {
        var level = new JELevelData("Level1") { highScoreID = "board-1", achievementID = "ach-1" };
        Assert.Equal(-1f, level.bestCompletionTime);
        level.currentHighScore = 7000;
        level.currentPlayTime = 95f;
        level.LevelCompleted = true;
        level.starsAchieved = 2;
        level.WriteAllData(true);
        level.PublishBestHighScoreAndAchivment();
        Assert.Empty(Cloud.scores);
        Assert.Equal(2, GlobalStatistics.Stjarnor);

        var replay = new JELevelData("Level1") { highScoreID = "board-1", achievementID = "ach-1" };
        Assert.Equal(new object[] { true, 2, 7000, 95f }, new object[] { replay.LevelCompleted, replay.starsAchieved, replay.bestHighScore, replay.bestCompletionTime });
        replay.currentHighScore = 5000;
        replay.currentPlayTime = 80.5f;
        replay.LevelCompleted = true;
        replay.starsAchieved = 3;
        SignIn();
        replay.WriteAllData(true);
        replay.WriteAllData(true);
        Assert.Equal(3, GlobalStatistics.Stjarnor);
        Assert.Equal(new long[] { 5000, 5000 }, Cloud.scores.Select(s => s.value));
        Assert.Equal("ach-1", Cloud.achievements.Single().id);

        // The best score, once, as posting the level's record does when signed in.
        replay.PublishBestHighScoreAndAchivment();
        replay.PublishBestHighScoreAndAchivment();
        Assert.Equal(new long[] { 5000, 5000, 7000 }, Cloud.scores.Select(s => s.value));

        var stored = new JELevelData("Level1");
        Assert.Equal(new object[] { true, 3, 7000, 80f }, new object[] { stored.LevelCompleted, stored.starsAchieved, stored.bestHighScore, stored.bestCompletionTime });
    }

    [Fact]
    public void LevelListFindsLevelsByTheirWholeNameAndCarriesThemThroughTheSave()
    {
        var list = Add<JELevelListManager>("LevelList");
        list.levelRelations.AddRange(new[] { Relation("Level10", 2), Relation("Level1", 2), Relation("Level2", 1) });
        list.extraLevels.Add(Relation("Bonus1", 0));
        Assert.Same(list, GlobalStatistics.levelList);
        Assert.Same(list.levelRelations[1], list.GetCurrentLevel("Level1"));
        Assert.Same(list.extraLevels[0], list.GetCurrentLevel("Bonus1"));
        Assert.Equal("Level1", list.GetNextLevel("Level2").levelName);
        Assert.Null(list.GetCurrentLevel("Level"));

        new JELevelData("Level2").WriteData(3, 12000, true, 61);
        new JELevelData("Bonus1").WriteData(1, 800, true, 30);
        var save = new byte[256];
        int end = list.SerializeAllLevels(save, 0);
        Assert.Equal(4 + 3 * 13 + 4 + 13, end);

        PlayerPrefs.DeleteAll();
        Assert.Equal(end, list.DeSerializeAllLevels(save, 0));
        var level2 = new JELevelData("Level2");
        Assert.Equal(new object[] { true, 3, 12000, 61f }, new object[] { level2.LevelCompleted, level2.starsAchieved, level2.bestHighScore, level2.bestCompletionTime });
        Assert.Equal(800, new JELevelData("Bonus1").bestHighScore);
        Assert.False(new JELevelData("Level1").LevelCompleted);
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
        unlock.requiredlevelName = "Level1";
        unlock.requiredXPLevel = 1;
        unlock.completedTriggers = new[] { Trigger("Unlock", null, unlocked) };
        lockGo.SetActive(true);
        Run(1);
        Assert.False(unlocked.activeSelf);

        // A loaded save completes Level1; the checks run again after the load.
        new JELevelData("Level1").WriteData(3, 9000, true, 70);
        var save = new byte[64];
        list.SerializeAllLevels(save, 0);
        PlayerPrefs.DeleteAll();
        list.DeSerializeAllLevels(save, 0);
        SignIn();
        JELevelCompletedTrigger.ReRunAllChecks();
        Run(1);
        Assert.False(unlocked.activeSelf);
        Assert.Equal(9000, Cloud.scores.Single().value);
        Assert.Equal("ach-1", Cloud.achievements.Single().id);

        GlobalStatistics.AddXp(150);
        JELevelCompletedTrigger.ReRunAllChecks();
        Run(1);
        Assert.True(unlocked.activeSelf);
        Assert.Single(Cloud.scores);
    }
}

// The start: plays Unity's part for the game as shipped. Registers the scenes by index, loads the boot
// scene, steps frames and prints what the game logged and a short summary.
using System;
using System.Linq;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Builds the boot scene; loadnbr picks the scene index that the start script moves on to, 2
    /// for Defence or 1 for Level1, so defence must be set before scene 0 loads.
    /// </summary>
    static void BuildBoot()
    {
        var boot = new GameObject("Start");
        var slider = new GameObject("LoadingSlider").AddComponent<UISlider>();
        slider.transform.parent = boot.transform;
        boot.AddComponent<AdMobPluginDemoScript>();
        boot.AddComponent<AdmobInterstital>();
        var start = boot.AddComponent<JEStartFirst>();
        start.loadingSlider = slider;
        start.loadnbr = defence ? 2 : 1;
    }

    static bool defence;

    static int Main(string[] args)
    {
        // Any argument exactly equal to "defence" selects the defence run; otherwise the sniper
        // level plays.
        defence = args.Contains("defence");
        // These indices are the numbers that loadnbr and Application.LoadLevel refer to.
        UnityHost.RegisterScene(0, "JEStart", BuildBoot);
        UnityHost.RegisterScene(1, "Level1", SniperLevel.Build);
        UnityHost.RegisterScene(2, "Defence", DefenceLevel.Build);
        UnityHost.RegisterScene(3, SniperLevel.ControlScene, SniperLevel.BuildControl);
        UnityHost.RegisterScene(4, SniperLevel.MenusScene, SniperLevel.BuildMenus);
        Application.LoadLevel(0);
        // Steps until the boot scene has moved on to a later level, with 500 as the limit.
        UnityHost.RunUntil(() => Application.loadedLevel > 0, 500);
        if (defence)
        {
            // Runs 1500 frames of the defence level, each with its 1 ms sleep.
            DefenceLevel.Step(1500);
        }
        else
            SniperLevel.Play();

        Console.WriteLine();
        Console.WriteLine("== Summary ==");
        Console.WriteLine("frames: " + Time.frameCount + ", game time: " + Time.time.ToString("0.00") + " s");
        Console.WriteLine("level loaded: " + Application.loadedLevel + " (" + Application.loadedLevelName + ")");
        Console.WriteLine("full-screen ad slots shown: " + string.Join(", ", Adunion4Unity.Instance.FullScreenAdsShown));
        Console.WriteLine("ad plug-in calls: " + string.Join("; ", AdMobPlugin.Calls));
        if (defence)
        {
            Console.WriteLine("zombies spawned: " + DefenceLevel.spawner.spawned + ", alive: " + SpawnSystem.totalAlive);
            Console.WriteLine("house health: " + DefenceLevel.house.CurrentHealth + "/" + DefenceLevel.house.MaxHealth
                + ", survivor health: " + DefenceLevel.survivor.CurrentHealth);
        }
        else
        {
            Console.WriteLine("level record: " + GlobalStatistics.CurrentLevel.name + ", play time: " + GlobalStatistics.CurrentLevel.currentPlayTime.ToString("0.00") + " s");
            Console.WriteLine("shots: " + GlobalStatistics.SniperShotsFired + ", hits: " + GlobalStatistics.HitDescriptors.Count
                + ", counted hits: " + GlobalStatistics.TotalHits + ", kills: " + GlobalStatistics.AllDeathDescriptors.Count
                + ", reloads: " + GlobalStatistics.Reloads + ", coins: " + GlobalStatistics.AllaMynt);
            Console.WriteLine("zombies alive: " + SniperLevel.zombies.Count(z => !z.IsDead) + "/" + SniperLevel.zombies.Length
                + ", player health: " + SniperLevel.player.CurrentHealth);
        }
        Console.WriteLine("errors logged: " + UnityHost.Errors + ", exceptions: " + UnityHost.Exceptions);
        // Returns exit code 1 only when exceptions were counted; logged errors alone still return
        // 0.
        return UnityHost.Exceptions == 0 ? 0 : 1;
    }
}

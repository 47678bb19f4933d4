// The start: plays Unity's part for the game as shipped. Registers the scenes by index, loads the boot
// scene, steps frames and prints what the game logged and a short summary.
using System;
using System.Linq;
using UnityEngine;

static class Program
{
    static void BuildBoot()
    {
        var boot = new GameObject("Start");
        var slider = new GameObject("LoadingSlider").AddComponent<UISlider>();
        slider.transform.parent = boot.transform;
        boot.AddComponent<AdMobPluginDemoScript>();
        boot.AddComponent<AdmobInterstital>();
        boot.AddComponent<JEStartFirst>().loadingSlider = slider;
    }

    static int Main()
    {
        UnityHost.RegisterScene(0, "JEStart", BuildBoot);
        UnityHost.RegisterScene(1, "Level1", () => new GameObject("Level 1"));
        Application.LoadLevel(0);
        UnityHost.RunUntil(() => Application.loadedLevel == 1, 500);

        Console.WriteLine();
        Console.WriteLine("== Summary ==");
        Console.WriteLine("frames: " + Time.frameCount + ", game time: " + Time.time.ToString("0.00") + " s");
        Console.WriteLine("level loaded: " + Application.loadedLevel + " (" + Application.loadedLevelName + ")");
        Console.WriteLine("full-screen ad slots shown: " + string.Join(", ", Adunion4Unity.Instance.FullScreenAdsShown));
        Console.WriteLine("ad plug-in calls: " + string.Join("; ", AdMobPlugin.Calls));
        Console.WriteLine("errors logged: " + UnityHost.Errors + ", exceptions: " + UnityHost.Exceptions);
        return UnityHost.Exceptions == 0 ? 0 : 1;
    }
}

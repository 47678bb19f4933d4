// Test base: each test starts from a fresh scene, fresh saved data and the game's statics as a new process has them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    static readonly Type[] gameTypes = typeof(JEStartFirst).Assembly.GetTypes().Concat(typeof(AdMobPlugin).Assembly.GetTypes())
        .Where(t => !t.IsGenericTypeDefinition).ToArray();

    protected GameTest()
    {
        UnityHost.Reset();
        UnityHost.Echo = false;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.DeleteAll();
        Social.Active = new UnityEngine.SocialPlatforms.LocalSocialPlatform();
        foreach (Type t in gameTypes)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            if (t.TypeInitializer == null) continue;
            // TypeInitializer.Invoke does not run a static constructor again; a call emitted to it does.
            var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
            ILGenerator il = rerun.GetILGenerator();
            il.Emit(OpCodes.Call, t.TypeInitializer);
            il.Emit(OpCodes.Ret);
            rerun.Invoke(null, null);
        }
    }

    public virtual void Dispose()
    {
        UnityHost.Reset();
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
    }

    // Steps frames and checks that the game logged no exception meanwhile.
    protected static void Run(int frames)
    {
        UnityHost.Step(frames);
        Assert.Equal(0, UnityHost.Exceptions);
    }
}

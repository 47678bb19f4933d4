using System.Linq;
using Assets.Scripts.Base;
using UnityEngine;
using Xunit;

public class UnitsTests : GameTest
{
    // GameTest's TypeInitializer.Invoke does not run a type initializer a second time on this runtime,
    // so the statics it cleared stay null; calling each initializer from IL runs it again.
    public UnitsTests()
    {
        foreach (System.Type t in typeof(JEStartFirst).Assembly.GetTypes().Concat(typeof(AdMobPlugin).Assembly.GetTypes()))
        {
            if (t.IsGenericTypeDefinition || t.TypeInitializer == null) continue;
            var rerun = new System.Reflection.Emit.DynamicMethod("rerun", null, null, t.Module, true);
            var il = rerun.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            ((System.Action)rerun.CreateDelegate(typeof(System.Action)))();
        }
    }

    // The board as a defence level has it: the tile grid, the recycle pools and the crowd simulator
    // set up as the level loader sets it.
    static void Board()
    {
        var board = new GameObject("Board");
        board.AddComponent<JERecyclePoolManager>();
        board.AddComponent<TileSelector>();
        RVO.Simulator.Create();
        RVO.Simulator.Instance.setTimeStep(0.25f);
        RVO.Simulator.Instance.setAgentDefaults(15f, 10, 10f, 10f, 1.5f, 2f, new RVO.Vector2(0f, 0f));
    }

    static AnimationClip Clip(Animation anim, string name, float length = 1f)
    {
        var clip = new AnimationClip { name = name, length = length };
        anim.AddClip(clip, name);
        return clip;
    }

    static EnemyAttack Zombie(GameObject z, params Globals.TargetType[] targets)
    {
        var anim = z.AddComponent<Animation>();
        z.AddComponent<ActionBase>();
        z.AddComponent<HealthBase>();
        var attack = z.AddComponent<EnemyAttack>();
        attack.TargetTypes = targets;
        attack.AttackTypes = new[] { Globals.AttackType.Melee };
        attack.animationTypes.Add(new AttackBase.AnimationClipTime { transition = AnimationTransition.Transitions.Idle, clip = Clip(anim, "idle"), time = 1f });
        attack.walkClip = Clip(anim, "walk");
        attack.attackClip = Clip(anim, "attack");
        attack.attackClipEating = Clip(anim, "eat");
        return attack;
    }

    static HumanBase Survivor(Vector3 position)
    {
        var h = new GameObject("Survivor");
        h.transform.position = position;
        var anim = h.AddComponent<Animation>();
        h.AddComponent<HumanActions>();
        h.AddComponent<HealthBase>();
        var human = h.AddComponent<HumanBase>();
        human.idleClip = Clip(anim, "idle");
        human.walkClip = Clip(anim, "walk");
        human.runClip = Clip(anim, "run");
        human.outOfBreathClip = Clip(anim, "breath");
        human.fallClip = Clip(anim, "fall");
        return human;
    }

    [Fact]
    public void ZombieWalksToSurvivorAndBitesAfterTheDelay()
    {
        Board();
        var survivor = Survivor(new Vector3(9f, 0f, 0f));
        survivor.sightRange = 0f;
        survivor.maxIdleTime = 1000f;
        var z = new GameObject("Zombie");
        var zombie = Zombie(z, Globals.TargetType.Human);
        zombie.damage = 7f;
        var health = survivor.GetComponent<HealthBase>();
        bool ok = UnityHost.RunUntil(() => health.CurrentHealth < 100f, 1500);
        System.Console.WriteLine(Time.time + " " + z.transform.position + "\n" + string.Join("\n", UnityHost.Log.Distinct().Take(8)));
        Assert.True(ok);
        Assert.Equal(0, UnityHost.Exceptions);
    }
}

using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NpcAiTests : GameTest
{
    // A state that records its entry and exit hooks, to watch FSMSystem call them.
    class Probe : FSMState
    {
        public List<string> log;
        public Probe(StateID id, List<string> log) { stateID = id; this.log = log; }
        public override void DoBeforeEntering() { log.Add("enter " + ID); }
        public override void DoBeforeLeaving() { log.Add("leave " + ID); }
        public override void Reason(GameObject player, GameObject npc) { }
        public override void Act(GameObject player, GameObject npc) { }
    }

    static GameObject Body(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }

    static Transform Point(Vector3 at)
    {
        var go = new GameObject("Waypoint");
        go.transform.position = at;
        return go.transform;
    }

    [Fact]
    public void StateMachineKeepsStatesByIdAndTransitions()
    {
        var log = new List<string>();
        var path = new Probe(StateID.FollowingPath, log);
        var chase = new Probe(StateID.ChasingPlayer, log);
        path.AddTransition(Transition.SawPlayer, StateID.ChasingPlayer);
        chase.AddTransition(Transition.LostPlayer, StateID.FollowingPath);
        var fsm = new FSMSystem();
        fsm.AddState(null);
        fsm.AddState(path);
        fsm.AddState(chase);
        fsm.AddState(new Probe(StateID.ChasingPlayer, log));
        Assert.Equal(2, UnityHost.Errors);
        Assert.Same(path, fsm.CurrentState);
        Assert.Empty(log);

        fsm.PerformTransition(Transition.LostPlayer);
        Assert.Equal(3, UnityHost.Errors);
        Assert.Same(path, fsm.CurrentState);
        fsm.PerformTransition(Transition.SawPlayer);
        Assert.Same(chase, fsm.CurrentState);
        Assert.Equal(StateID.ChasingPlayer, fsm.CurrentStateID);
        Assert.Equal(new[] { "leave FollowingPath", "enter ChasingPlayer" }, log);

        fsm.DeleteState(StateID.FollowingPath);
        fsm.DeleteState(StateID.FollowingPath);
        Assert.Equal(4, UnityHost.Errors);
    }

    [Fact]
    public void FSMExampleWalksItsPathChasesThePlayerItSeesAndGoesBack()
    {
        var player = new GameObject("Player");
        player.transform.position = new Vector3(-40f, 0f, 0f);
        player.AddComponent<SphereCollider>();
        var npc = Body("NPC", Vector3.zero);
        var example = npc.AddComponent<FSMExample>();
        example.player = player;
        example.path = new[] { Point(new Vector3(0f, 0f, 5f)), Point(new Vector3(5f, 0f, 5f)) };
        Rigidbody body = npc.GetComponent<Rigidbody>();

        Run(2);
        Assert.True(body.velocity.z > 9f);
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(5f, 0f, 5f)).magnitude < 1f, 200));
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(0f, 0f, 5f)).magnitude < 1f, 200));

        // The player steps into its line of sight: the path state sees it and the chase begins.
        player.transform.position = npc.transform.position + npc.transform.forward * 8f;
        Run(2);
        Assert.True(Vector3.Dot(body.velocity.normalized, (player.transform.position - npc.transform.position).normalized) > 0.99f);

        player.transform.position = new Vector3(-40f, 0f, 0f);
        Run(2);
        Assert.True(body.velocity.x < -9f);
        example.SetTransition(Transition.LostPlayer);
        Assert.True(UnityHost.RunUntil(() => (npc.transform.position - new Vector3(5f, 0f, 5f)).magnitude < 1f, 300));
        Assert.Equal(0, UnityHost.Errors);
    }

    [Fact]
    public void FSMZombieRunsAtItsTargetAndAttacksOnTransition()
    {
        var target = new GameObject("Target");
        target.transform.position = new Vector3(0f, 0f, 20f);
        var npc = Body("Zombie", Vector3.zero);
        var zombie = npc.AddComponent<FSMZombie>();
        zombie.zombie = target;

        Run(10);
        Assert.True(npc.transform.position.z > 1f);
        Assert.True(npc.GetComponent<Rigidbody>().velocity.z > 9f);
        zombie.SetTransition(Transition.ReachedPlayer);
        zombie.SetTransition(Transition.ReachedPlayer);
        Assert.Equal(1, UnityHost.Errors);
        target.transform.position = new Vector3(20f, 0f, 0f);
        Run(2);
        Assert.True(npc.GetComponent<Rigidbody>().velocity.x > 9f);
        zombie.SetTransition(Transition.LostPlayer);
        zombie.SetTransition(Transition.ReachedPlayer);
        Assert.Equal(1, UnityHost.Errors);
    }
}

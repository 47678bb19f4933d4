/*
 * Checks the recycle pool end to end. A JERecyclePoolManager registers one pool per prefab, and
 * JERecyclePool.Create either clones the prefab or takes back an inactive clone. A lifetime
 * deactivates a clone, and JEResetPosition puts its parts back. The pre-spawn manager fills a pool
 * at start. An object deactivated by hand is expected back in its pool only after a frame, while
 * DestroyOnPool returns it at once.
 */
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;

public class CorePoolTests : GameTest
{
    // A prefab as the scene holds one: inactive, with a part that the pool puts back in place.
    static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        var part = new GameObject("Part");
        part.transform.parent = prefab.transform;
        part.transform.localPosition = Vector3.up;
        part.AddComponent<JEResetPosition>();
        return prefab;
    }

    [Fact]
    public void PoolReturnsAfterTheTimerResetsAndReusesItsObjects()
    {
        var manager = new GameObject("Pool").AddComponent<JERecyclePoolManager>();
        var prefab = Prefab("Spark");
        // The last argument is a lifetime of 0.5 s; what comes back is an active clone at the
        // given position, not the prefab itself.
        var spark = JERecyclePool.Create(prefab, new Vector3(5f, 0f, 0f), Quaternion.identity, 0.5f);
        Assert.NotSame(prefab, spark);
        Assert.True(spark.activeSelf);
        Assert.Equal(new Vector3(5f, 0f, 0f), spark.transform.position);
        Run(1);
        Transform part = spark.transform.Find("Part");
        part.localPosition = new Vector3(0f, 3f, 0f);
        // 0.6 s passes the 0.5 s lifetime, so the spark is expected inactive and its part back at
        // (0, 1, 0), where the prefab placed it.
        UnityHost.RunFor(0.6f);
        Assert.False(spark.activeSelf);
        Assert.Equal(Vector3.up, part.localPosition);

        Assert.Same(spark, JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity));
        spark.SetActive(false);
        Run(1);
        Assert.Same(spark, JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity));

        // It is the same prefab, so registeredPools stays 1. With a cap of 2 and both objects in
        // use, Create is expected to take back the one used longest ago: first spark, then second.
        JERecyclePool pool = JERecyclePool.CreateRecyclePool(prefab, false, 0, 2);
        var second = pool.Create(Vector3.zero, Quaternion.identity);
        var third = pool.Create(Vector3.right, Quaternion.identity);
        Assert.Same(spark, third);
        Assert.Equal(Vector3.right, third.transform.position);
        Assert.True(second.activeSelf);
        Assert.Same(second, JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity));
        Assert.Equal(1, manager.registeredPools);

        // A second manager is expected to throw once and to leave the first one as
        // Globals.RecyclePool.
        new GameObject("Pool 2").AddComponent<JERecyclePoolManager>();
        Assert.Equal(1, UnityHost.Exceptions);
        Assert.Same(manager, Globals.RecyclePool);
    }

    [Fact]
    public void ExcludedInstanceStaysOutOfThePoolUntilIncluded()
    {
        var manager = new GameObject("Pool").AddComponent<JERecyclePoolManager>();
        var prefab = Prefab("Bullet");
        var bullet = JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity);
        JERecyclePool.ExcludeFromRecycle(bullet);
        bullet.SetActive(false);
        Run(1);
        var other = JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity);
        Assert.NotSame(bullet, other);

        JERecyclePool.IncludeInRecycle(bullet);
        Run(1);
        Assert.Same(bullet, JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity));
        // Unlike a plain SetActive(false), DestroyOnPool makes the object reusable without a
        // frame.
        JERecyclePool.DestroyOnPool(other);
        Assert.False(other.activeSelf);
        Assert.Same(other, JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity));
        Assert.Equal(1, manager.registeredPools);
    }

    [Fact]
    public void PreSpawnManagerCreatesThePoolsObjectsAtStart()
    {
        new GameObject("Pool").AddComponent<JERecyclePoolManager>();
        var prefab = Prefab("Zombie");
        var preSpawn = new GameObject("PreSpawn").AddComponent<JEPreSpawnManager>();
        preSpawn.preSpawns.Add(new JEPreSpawnManager.PreSpawnItem { prefab = prefab, nbrToPreSpawn = 2 });
        preSpawn.preSpawns.Add(new JEPreSpawnManager.PreSpawnItem());
        // One frame runs the pre-spawn, making two clones under the prefab's name at that time;
        // the default item with no prefab sits in the list beside them.
        Run(1);
        // Objects made from now on carry the new name; the pre-spawned ones keep the old one.
        prefab.name = "Zombie v2";
        Assert.Equal("Zombie(Clone)", JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity).name);
        Assert.Equal("Zombie(Clone)", JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity).name);
        Assert.Equal("Zombie v2(Clone)", JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity).name);
    }
}

/*
 * Scene singleton that every recycle pool registers with, and that drives each pool's Update once
 * per frame.
 */
using Assets.Scripts.System.Common;
using System.Collections.Generic;
using UnityEngine;

public class JERecyclePoolManager : MonoBehaviour
{
    List<JERecyclePool> pools = new List<JERecyclePool>();
    /// <summary>
    /// Mirrors the number of registered pools so it can be seen in the Inspector.
    /// </summary>
    public int registeredPools;

    public void AddPool(JERecyclePool pool)
    {
        pools.Add(pool);
        registeredPools = pools.Count;
    }

    void Awake()
    {
        // Runs before the duplicate check, so even a rejected second manager clears the static
        // pool dictionary.
        JERecyclePool.ClearPools();

        if (Globals.RecyclePool != null)
        {
            throw new UnityException("Cannot have more than one JERecyclePoolManagers! Please find and remove the additionally added pool manager!");
        }

        Globals.RecyclePool = this;
        Debug.Log("Clearing all pools");
    }


    void Update()
    {
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].Update();
        }
    }
}

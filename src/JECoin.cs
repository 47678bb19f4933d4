/*
 * SpawnCoin credits the value to the level and global totals even when it creates no object.
 * Otherwise it takes a pooled instance of the shared prefab. Enabled coins are counted in
 * JECoinSpawn.totalCoins.
 */
using UnityEngine;
using Assets.Scripts.System.Common;

public class JECoin : MonoBehaviour
{
    public GameObject prefab;

    static GameObject model;

    static public float spawnProbability = 1.0f;
    static public float spawnProbabilityAmount = 1.0f;
    static public GameObject SpawnCoin(Vector3 position, float lifeTime, int value, bool createCoin)
    {
        if (GlobalStatistics.CurrentLevel != null)
            GlobalStatistics.CurrentLevel.CoinsCollected += value;

        GlobalStatistics.AllaMynt += value;
        if (createCoin)
            return JERecyclePool.Create(model, position, Quaternion.Euler(0f, 0f, 0f), lifeTime);

        return null;
    }

    void Awake()
    {
        model = prefab;
    }

    void OnEnable()
    {
        JECoinSpawn.totalCoins++;
    }
    void OnDisable()
    {
        JECoinSpawn.totalCoins--;
    }
}

/*
 * When enabled, rolls for coins and launches each spawned coin with a random upward force.
 */
using UnityEngine;

public class JECoinSpawn : MonoBehaviour
{
    public static int totalCoins = 0;

    [Range(1, 100)]
    public int valuePerCoin = 1;
    public bool isRandom = true;
    [Range (0.0f, 1.0f)]
    public float probablityPerCoin = 0.1f;
    public int nbrToSpawn = 20;
    public float lifeTime = 5.0f;
    public bool upperSphereDirection = true;
    public float baseUpForce = 30.0f;
    public float minStrength = 1.0f;
    public float maxStrength = 10.0f;
    public static float nbrCoinsModifier = 1.0f;

    void OnEnable()
    {
        // 20 rolls at probability 0.1 give about two coins. A spawnProbability below 1 shrinks
        // each roll, which makes coins more likely.
        int calcSpawn = Mathf.RoundToInt(nbrToSpawn *
                                         nbrCoinsModifier * JECoin.spawnProbabilityAmount);

        for (int i = 0; i < calcSpawn; i++)
		{
			float rand = Random.Range(0f, 1f) * JECoin.spawnProbability;
			if (rand <= probablityPerCoin)
				SpawnCoin();
		}
	}
	
	public void SpawnCoin()
	{
        // Past 15 active coins, the value is still credited but no object is made.
        bool createCoin = totalCoins < 15;
        GameObject coin = JECoin.SpawnCoin(gameObject.transform.position, lifeTime, valuePerCoin, createCoin);
        if (!createCoin)
            return;

        Vector3 direction = Random.onUnitSphere;
        // Downward directions are raised by 0.5 before the upward bias and the random strength are
        // applied.
        if (upperSphereDirection && direction.y < 0.0f)
            direction.y += 0.5f;

        direction.y += baseUpForce;
        direction *= Random.Range(minStrength, maxStrength);

        coin.GetComponent<Rigidbody>().AddForce(direction);
    }
}

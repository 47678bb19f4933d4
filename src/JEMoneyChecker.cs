/*
 * Each frame, shows objectToEnable while GlobalStatistics.AllaMynt is at least moneyNeeded, and
 * hides it otherwise.
 */
using UnityEngine;

public class JEMoneyChecker : MonoBehaviour
{
    public GameObject objectToEnable;
    public int moneyNeeded = 1000;
    
    void Update()
    {
        if (GlobalStatistics.AllaMynt >= moneyNeeded)
            objectToEnable.SetActive(true);
        else
            objectToEnable.SetActive(false);
    }
}

/*
 * At Start, asks JERecyclePool to create a pool for each listed prefab, passing its nbrToPreSpawn.
 * Null items and items without a prefab are skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEPreSpawnManager : MonoBehaviour
{
    [Serializable]
    public class PreSpawnItem
    {
        public GameObject prefab;
        public int nbrToPreSpawn = 5;

        #region Overrides of Object

        /// <summary>
        /// Label for an item: the prefab name and count, or "Not Assigned" when no prefab is set.
        /// </summary>
        public override string ToString()
        {
            return (prefab == null) ? "Not Assigned" : prefab.name + " - (" + nbrToPreSpawn +")";
        }

        #endregion
    }

    public List<PreSpawnItem> preSpawns = new List<PreSpawnItem>();

    void Start()
    {
        foreach (var item in preSpawns)
        {
            if (item != null && item.prefab != null)
            {
                JERecyclePool.CreateRecyclePool(item.prefab, false, item.nbrToPreSpawn, 0);
            }
        }
    }

}

/*
 * Runs a placed building's life on the grid: it blocks or frees its squares, picks the nearest
 * free attack spot or point of interest for units, replaces itself with its upgrade on left click,
 * and on death spawns a replacement and an effect, swaps its parts to their destroyed look and
 * leaves the grid. Start must run before OnDeath, since it fills buildingParts and gridObject.
 * Upgrade calls ActionBase.OnDeath directly, so none of this class's own death steps run for an
 * upgraded building.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingActions : ActionBase {

    public bool HasUpgrade { get { return upgradeToObject != null; } }
    public GameObject upgradeToObject;
   
    public List<GameObject> variants;
    public GameObject currentObject;

    public GameObject replaceBuildingOnDestroy;
    protected List<BuildingPart> buildingParts;

    public GameObject destroyedEffect;
    public bool areaBlockedAfterDestory;

    public bool destructable;

    GridObject gridObject;

    public OnTriggerInteraction onDeath;

    void Start()
    {
        gridObject = GetComponent<GridObject>();
        // Passing true also collects parts on inactive children, so they are still switched on
        // death.
        buildingParts = new List<BuildingPart>(GetComponentsInChildren<BuildingPart>(true));
        // The handler is registered only when onDeath is set, because DeathEventDestroy calls it
        // without a null check.
        if (onDeath != null)
        {
            OnDeathEventDestroy += new NotificationFull(DeathEventDestroy);
        }
    }

    public void DeathEventDestroy(GameObject current)
    {
        onDeath.OnTrigger(false);
    }

    public override bool FindClosestAttackSpace(Vector3 attackPosition, out AttackLocation location)
    {
        location = null;
        if (attackLocations.Count < 1)
        {
            return false;
        }

        float closestDistSqr = float.MaxValue;
        for (int i = 0; i < attackLocations.Count; i++)
        {
            float dist = Vector3.SqrMagnitude(attackPosition - attackLocations[i].Position);

            // Squares that are blocked or occupied right now are never offered.
            if (GridManager.IsLocationBlocked(attackLocations[i].Position) || GridManager.IsLocationOccupied(attackLocations[i].Position))
            {
                continue;
            }

            // A spot already claimed by an attacker at least as close is skipped; squared
            // distances are compared, so a claim at 4 keeps the spot against a caller at 9 but not
            // against one at 1.
            if (attackLocations[i].Attacker != null && attackLocations[i].AttackerDistanceSqr <= dist)
            {
                continue;
            }

            if (closestDistSqr > dist)
            {
                closestDistSqr = dist;
                location = attackLocations[i];
            }
        }

        if (location != null)
        {
            return true;
        }

        return false;
    }

    public override bool FindClosestPOIOfType(Vector3 position, int typebitmask, out POILocation location)
    {
        location = null;
        List<POILocation> poi = GetPOIByBitmask(typebitmask);
        if (poi.Count == 0)
        {
            return false;
        }

        float closestDistSqr = float.MaxValue;
        for (int i = 0; i < poi.Count; i++)
        {
            float dist = Vector3.SqrMagnitude(position - poi[i].Position);

            if (closestDistSqr > dist)
            {
                closestDistSqr = dist;
                location = poi[i];
            }
        }

        // Reached only with a non-empty list, so the nearest entry has been picked by now.
        return true;
    }

    public override void UnBlockSpace()
    {
        for (int i = 0; i < blockedLocations.Count; i++)
        {
            GridManager.Singleton.UnBlockLocation(blockedLocations[i]);
        }
    }

    public override void BlockSpace()
    {
        for (int i = 0; i < blockedLocations.Count; i++)
        {
            // Each square is blocked with destructable passed on to the grid.
            GridManager.Singleton.BlockLocation(blockedLocations[i], destructable);
        }
    }

    public override bool OnLeftClick()
    {
        return Upgrade();
    }

    public bool Upgrade()
    {
        if (!HasUpgrade)
        {
            return false;
        }

        UnBlockSpace();
        Vector3 gridPos = gameObject.transform.position;
        // The upgrade is spawned at the first blocked square, so blockedLocations needs at least
        // one entry; it is moved to this building's position after Place has run.
        GameObject newObject = Object.Instantiate(upgradeToObject, blockedLocations[0].Position,
                                            gameObject.transform.rotation);
        newObject.SetActive(true);
        PlacementBase placement = newObject.GetComponent<PlacementBase>();
        // Cleared before Place so a placement whose Start checks placeOnStartUp, as
        // BuildingWallPlacement does, does not place the new object a second time.
        placement.placeOnStartUp = false;
        placement.Place();
        newObject.transform.position = gridPos;

        // Skips this class's OnDeath override, so no replacement, effect, part swap or grid
        // removal happens for the old building; its squares were freed above.
        base.OnDeath(0);

        return true;
    }

    public override void OnDeath(float remainingDamage)
    {
        if (replaceBuildingOnDestroy != null)
        {
            GameObject.Instantiate(replaceBuildingOnDestroy, gameObject.transform.position, replaceBuildingOnDestroy.transform.rotation);
        }
        if (destroyedEffect != null)
        {
            GameObject.Instantiate(destroyedEffect, gameObject.transform.position, destroyedEffect.transform.rotation);
        }
        for (int i = 0; i < buildingParts.Count; i++)
        {
            buildingParts[i].SetBuildingStatus(false);
        }

        // A building that keeps its area blocked runs DoDeathActions and leaves the grid without
        // freeing its squares or calling the base death; otherwise the squares are freed first and
        // the base death runs last.
        if (areaBlockedAfterDestory)
        {
            DoDeathActions();
            gridObject.RemoveFromGrid();
        }
        else
        {
            UnBlockSpace();
            gridObject.RemoveFromGrid();
            base.OnDeath(remainingDamage);
        }
    }
}

using UnityEngine;

/// <summary>
/// Survivor side of ActionBase: offers the eight grid squares around it as attack spots and takes
/// walk or POI orders through HumanBase.
/// </summary>
public class HumanActions : ActionBase
{
    private HumanBase humanBase;
    private HumanAttack humanAttack;
    private Vector3 lastPosition;    // Last Position the attack positions were set at.


    // Set which POIs this human interacts with and its attack locations.
    private void Start()
    {
        interactsWithPOITypes |= (int)Globals.POIType.Ammo;
        interactsWithPOITypes |= (int)Globals.POIType.Health;

        // Set our Human Specific Stuff.
        humanAttack = gameObject.GetComponent<HumanAttack>();
        humanBase = gameObject.GetComponent<HumanBase>();

        // Seeded before the first UpdateAttackLocation so Update sees no move until the human
        // leaves this square.
        lastPosition = TileSelector.SnapPositionToGridCenter(gameObject.transform.position);
        UpdateAttackLocation(true);
        // UpdateAttackLocation already re-adds the spots, so this adds the same set a second time.
        AddAttackLocationsOnGrid();
    }

    // Updates our attack location around the human.
    void UpdateAttackLocation(bool create)
    {
        // Old spots come off the grid before their positions change, so no stale square stays
        // claimed.
        RemoveAttackLocationsOnGrid();

        // Index into the existing list when refreshing; the loop order must match the order used
        // when creating, or spots would be reassigned to other squares.
        int pos = 0;
        for (int z = -1; z <= 1; z++)
        {
            for (int x = -1; x <= 1; x++)
            {
                // Skipping the centre leaves 8 spots, from (-1,-1) to (1,1) in grid steps; with
                // GridSpacing 2 the first sits 2 units back on x and z.
                if ((x == 0 && z == 0)) continue;   // our pos.
                Vector3 loc = TileSelector.SnapPositionToGridCenter(gameObject.transform.position);
                loc.x += x * Globals.GridSpacing;
                loc.z += z * Globals.GridSpacing;

                // Refreshing assumes the list already holds 8 entries from a create pass; calling
                // it with false first would index past the end.
                if (!create)
                {
                    attackLocations[pos].Position = loc;
                    pos++;                                      // next location.
                }
                else
                {
                    AttackLocation newLoc = new AttackLocation(this, loc, AttackLocation.RequireAttackType.Normal);
                    attackLocations.Add(newLoc);
                }
            }
        }
        AddAttackLocationsOnGrid();
        lastPosition = TileSelector.SnapPositionToGridCenter(gameObject.transform.position);    // set it.
    }

    // Update is called once per frame
    void Update()
    {
        // Only a change of grid square triggers a refresh, so sliding within one square costs
        // nothing per frame.
        if (GridManager.AreLocationsOnSameGridSquare(lastPosition, TileSelector.SnapPositionToGridCenter(gameObject.transform.position)))
            return;

        UpdateAttackLocation(false);
    }



    /// <summary>
    /// Tell the human to go to a certain position and hold there.
    /// </summary>
    /// <param name="position"></param>
    public override bool GoToPosition(Vector3 position)
    {
        // The POI target is cleared only when the walk order is accepted; a refused order leaves
        // any current target as it was.
        if (humanBase != null && humanBase.SetWalkLocation(position, true, true))   // Set it as our target location.
        {
            humanBase.HoldTargetPosition = true;  // Hold in position for the attack.
            humanBase.POIController.SetPOITarget(null);  // reset any other POI Target.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Act like the Zombie as in GoToPosition, except ALSO use a POI point!
    /// </summary>
    /// <param name="poiLoc"></param>
    /// <returns></returns>
    public override bool GoToAndUsePOI(POILocation poiLoc)
    {
        // GoToPosition clears the POI target, so it must run before this one is set.
        if (humanBase != null && GoToPosition(poiLoc.Position))
        {
            humanBase.POIController.SetPOITarget(poiLoc);  // set this POI as our target.
            return true;
        }
        // Reached when humanBase is null too, in which case this line throws.
        humanBase.POIController.SetPOITarget(null);  // reset any other POI Target.
        return false;
    }

    /// <summary>
    /// OnPush (from Health Base)
    /// Called when we are pushed by an explosion, etc.
    /// The human faces away from the point hit.
    /// </summary>
    /// <param name="strength">strength of the push</param>
    /// <param name="direction">direction not forced</param>
    public override void OnPush(float strength, Vector3 direction)
    {
        // Looking at the point opposite the push direction turns the human to face back toward
        // where the push came from.
        humanBase.gameObject.transform.LookAt((-direction) + humanBase.gameObject.transform.position);
        humanBase.Push(strength, direction);
    }


    /// <summary>
    /// OnDeath
    /// Called when we are 'dead'
    /// </summary>
    /// <param name="remainingDamage">extra damage from the killing blow</param>
    public override void OnDeath(float remainingDamage)
    {
        // Spots come off the grid before the base death handling so attackers stop claiming
        // squares around a dead human.
        RemoveAttackLocationsOnGrid();
        base.OnDeath(remainingDamage);
    }


    /// <summary>
    /// FindClosestAttackSpace
    /// We want to just find one they can fit in, basically.
    /// </summary>
    /// <param name="attackPosition">location the zombies want to attack from</param>
    /// <param name="location">null if no attack location is available</param>
    /// <returns>true if there is a place to attack from, false if blocked or taken</returns>
    public override bool FindClosestAttackSpace(Vector3 attackPosition, out AttackLocation location)
    {
        location = null;
        float closestSqr = float.MaxValue;

        // we want to loop through our locations
        for (int i = 0; i < attackLocations.Count; i++)
        {
            // Squared distance keeps the comparison cheap; only its order matters.
            float distanceSqr = Vector3.SqrMagnitude(attackPosition - attackLocations[i].Position);
            if (!GridManager.IsLocationBlocked(attackLocations[i].Position) &&                  // If this is blocked, move on.
                !GridManager.IsLocationOccupied(attackLocations[i].Position))                   // or is there someone standing here?
            {
                // A claimed spot can still be taken when the new attacker is closer than the one
                // holding it, so nearer zombies displace farther ones.
                if ((attackLocations[i].Attacker == null) ||                                    // next, if there is no attacker on this spot
                    (attackLocations[i].AttackerDistanceSqr > distanceSqr))                     // or the attacker on here is farther from this location.
                {
                    if (closestSqr > distanceSqr)                                               // and pick the closest location.
                    {
                        closestSqr = distanceSqr;
                        location = attackLocations[i];
                    }
                }
            }
        }

        if (location != null) return true;  // return true if we found one.
        return false;
    }

}

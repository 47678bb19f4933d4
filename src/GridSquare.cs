/*
 * Models one grid cell for pathfinding: the objects standing on it, the blocked and shared attack
 * locations registered there, and up to four walls, each joining it to a neighbouring square.
 * Walls live in two parallel four-slot arrays, wallOnSide holding the neighbour and walls holding
 * the wall object at the same index, and both squares of a pair record the same wall. Adding or
 * removing an occupant raises OnModified, and LinkPassable reads the wall and Destructable state
 * to decide whether a step to a neighbour is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a grid square in a 2D array
/// </summary>
public class GridSquare : IPathNode
{
    public enum GridChange : int
    {
        Added,
        Removed,
    }

    #region Type Declarations

    public delegate void ModifiedOccupants(GridSquare g, GameObject changed, GridChange changeType);

    #endregion

    #region Events

    public ModifiedOccupants OnModified;

    #endregion

    #region Private Variables

    private int _x;
    private int _y;

    #endregion


    public int X
    {
        get { return _x; }
        // Both coordinates are copied into pos on every set, so pos stays in step whichever
        // coordinate changes.
        set { 
            _x = value; 
            pos.x = _x; 
            pos.y = _y; 
        }
    }

    public int Y
    {
        get { return _y; }
        set { 
            _y = value; 
            pos.x = _x; 
            pos.y = _y; 
        }
    }

    public Vector2 pos = new Vector2();
    public bool IsWall { get; set; }

    public bool IsOccupied { get { return occupants.size > 0; } }
    public float light = 0.0f;
    public int Occupants { get { return occupants.size; } }

    public void AddOccupant(GameObject obj) { 
        occupants.Add(obj);
        if (OnModified != null)
            OnModified(this, obj, GridChange.Added);
    }

    /// <summary>
    /// Scans from the end and removes only the last matching entry; the event is still raised when
    /// the object was not in the list.
    /// </summary>
    public void RemoveOccupant(GameObject obj) { 
        for (int i = occupants.size - 1; i >= 0; i--)
        {
            if (occupants[i] == obj)
            {
                occupants.RemoveAt(i);
                break;
            }
        }

        if (OnModified != null)
            OnModified(this, obj, GridChange.Removed);
    }

    public BetterList<GameObject> occupants = new BetterList<GameObject>();
    public List<ActionBase.BlockedLocation> blockedLocations = new List<ActionBase.BlockedLocation>();
    public List<ActionBase.AttackLocation> sharedAttackLocations = new List<ActionBase.AttackLocation>();
    public GridSquare[] wallOnSide = new GridSquare[4];
    public GameObject[] walls = new GameObject[4];

    public bool HasSquareWall { get; set; }
    public bool Destructable { get; set; }

    /// <summary>
    /// Tallest of the blocked locations on this square, never below 0, so a square with none
    /// reports 0.
    /// </summary>
    public float Height
    {
        get
        {
            float height = 0.0f;
            for (int i = 0; i < blockedLocations.Count; ++i)
            {
                height = Mathf.Max(height, blockedLocations[i].Height);
            }
            return height;
        }
    }

    /// <summary>
    /// Clears every slot holding this wall; unless removeOnlyThis is set, it first asks the
    /// neighbour to clear its matching slot, passing true so the neighbour does not call back.
    /// HasSquareWall drops to false once no slot still holds a wall.
    /// </summary>
    public void RemoveWall(GameObject wall, bool removeOnlyThis = false)
    {
        
        bool HaveStillWalls = false;
        for (int i = 0; i < 4; ++i)
        {
            if (walls[i] == wall)
            {
                if(!removeOnlyThis)
                    wallOnSide[i].RemoveWall(wall, true);

                wallOnSide[i] = null;
                walls[i] = null;

            }else if( walls[i] != null )
            {
                HaveStillWalls = true;
            }
        }

        if (!HaveStillWalls)
        {
            this.HasSquareWall = false;
        }
    }

    /// <summary>
    /// Returns the first shared attack location whose position maps back to this very square, or
    /// null when none does.
    /// </summary>
    public ActionBase.AttackLocation GetWallAttackLocationFromBlockedPosition()
    {
        for (int i = 0; i < this.sharedAttackLocations.Count; ++i)
        {
            GridSquare gridSquare;
            if (GridManager.GetSquare(this.sharedAttackLocations[i].Position, out gridSquare) && gridSquare == this)
            {
                return this.sharedAttackLocations[i];
            }
        }
        return null;
    }

    /// <summary>
    /// For each side whose neighbour is linked, looks for a shared attack location owned by that
    /// side's wall object; null when there is no such wall or location.
    /// </summary>
    public ActionBase.AttackLocation GetWallAttackLocation(GridSquare linked)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (this.wallOnSide[i] == linked)
            {
                for (int j = 0; j < this.sharedAttackLocations.Count; ++j)
                {
                    if (this.walls[i] == this.sharedAttackLocations[j].Owner.gameObject)
                    {
                        return this.sharedAttackLocations[j];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Place a wall from from this square to a linked square. Limited to 4 walls per square
    /// </summary>
    public bool PlaceWall(GridSquare linked, GameObject wall)
    {
        // The first free slot here is chosen before the neighbour is checked; if the neighbour has
        // no free slot, false is returned and this square is left unchanged, and a square with all
        // four slots used also returns false.
        for (int i = 0; i < 4; ++i)
        {
            if (wallOnSide[i] == null)
            {
                bool spaceFinded = false;
                for (int j = 0; j < 4; ++j)
                {
                    if (linked.wallOnSide[j] == null)
                    {
                        linked.wallOnSide[j] = this;
                        linked.walls[j] = wall;
                        linked.HasSquareWall = true;

                        spaceFinded = true;
                        break;
                    }
                }

                if (!spaceFinded)
                    return false;

                this.wallOnSide[i] = linked;
                this.walls[i] = wall;

                HasSquareWall = true;

                return true;
            }
        }
        return false;
    }
    
    public bool HasWallTo(GridSquare linked)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (this.wallOnSide[i] == linked)
            {
                return true;
            }
        }

        return false;
    }

    #region IPathNode iface

    public bool IsWalkable()
    {
        return !IsWall;
    }

    /// <summary>
    /// A destructable square blocks every link; otherwise the link is open unless one of this
    /// square's walls leads to node.
    /// </summary>
    public bool LinkPassable(GridSquare node)
    {
        if (Destructable)
            return false;

        return !HasSquareWall || !HasWallTo(node);
    }
    #endregion
}

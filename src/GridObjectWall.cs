using UnityEngine;
using System.Collections.Generic;
public class GridObjectWall : GridObject
{
    List<BuildingWall> walls = new List<BuildingWall>();

    public List<BuildingWall> Walls { get { return walls; } }

    /// <summary>
    /// Removes each recorded wall tile by its identifier and frees its square before the base removal.
    /// </summary>
    public override void RemoveFromGrid()
    {
        for (int x = 0; x < Walls.Count; x++)
        {
            for (int y = 0; y < Walls[x].locations.Count; y++)
            {
                GridManager.Singleton.RemoveWall(Walls[x].locations[y], Walls[x].identifier);
                GridManager.Singleton.UnBlockLocation(new ActionBase.BlockedLocation(Walls[x].locations[y], Walls[x].height));
            }
        }
        base.RemoveFromGrid();
    }

}

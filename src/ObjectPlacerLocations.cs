using UnityEngine;
using System.Collections.Generic;

public partial class ObjectPlacer
{
	/// <summary>
	/// Snaps pos to the grid and lists the footprint's square centres, buildingSize squares from the
	/// snapped square toward +x and +z (axes swapped when rotated), in locationsToBlock, which is
	/// refilled so a failed try leaves nothing for the next. attackLocations is refilled with the
	/// ring of squares around the footprint. Returns whether every footprint square is on the
	/// board, free, and (when requireLight is set) lit.
	/// </summary>
	public static bool CalculateLocationsToBlock(List<Vector3> locationsToBlock, List<Vector3> attackLocations, Vector3 pos, Vector2 buildingSize, bool rotated, bool requireLight, out Vector3 snappedPos)
	{
		int sizeX = Mathf.Max(1, (int)(rotated ? buildingSize.y : buildingSize.x));
		int sizeZ = Mathf.Max(1, (int)(rotated ? buildingSize.x : buildingSize.y));
		snappedPos = TileSelector.SnapPositionToGridCenter(pos);
		Vector2 start = TileSelector.GetGridPositionFromPosition(snappedPos);
		bool free = true;
		locationsToBlock.Clear();
		attackLocations.Clear();
		for (int x = -1; x <= sizeX; x++)
		{
			for (int z = -1; z <= sizeZ; z++)
			{
				bool inside = x >= 0 && x < sizeX && z >= 0 && z < sizeZ;
				Vector2 cell = start + new Vector2(x, z);
				GridSquare square;
				if (!GridManager.TryGetSquare(cell, out square))
				{
					free &= !inside;
					continue;
				}
				Vector3 world = GridManager.GridPositionToWorldPosition(ref cell);
				if (!inside)
				{
					attackLocations.Add(world);
					continue;
				}
				locationsToBlock.Add(world);
				if (GridManager.IsLocationBlocked(world) || GridManager.IsLocationOccupied(world))
					free = false;
				if (requireLight && GridManager.LightOfSquare(ref world) <= GridManager.ExploredMinimumLight)
					free = false;
			}
		}
		return free;
	}
}

/*
 * Lets the player carry a building prefab over the grid and place it. PlaceObject instantiates the
 * chosen prefab, requires its PlacementBase, and gives each mesh a preview colour and shader while
 * saving the originals. While something is held, Update checks the footprint through
 * CalculateLocationsToBlock, tints the preview and moves it, but only when the mouse has moved. A
 * left click outside the GUI places the object, restores its materials and releases it. The static
 * BlockAndPlace methods block grid cells and give the object's BuildingActions its blocked and
 * attack locations.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Allow the player to place an object on the screen. (most likely a building)
/// </summary>
/// 
public partial class ObjectPlacer : MonoBehaviour
{
	public Color selectedColor = new Color(1,1,1,0.5f);
	public Color notBuildableColor = new Color(1,0,0,0.5f);
	public Shader selectShader;
	GameObject current;
	PlacementBase currentPlacement;
	public GameObject[] buildings;
	public GameObject[] buildingModels;
	public string[] names;
	
	//save for later restoring of shading and color
	MeshRenderer[] meshRenderers;
	/// <summary>
	/// Parallel by index to meshRenderers. Filled in PlaceObject and written back when the object
	/// is placed.
	/// </summary>
	Color[] originalColors;
	Shader[] originals;
	
	//save for optimization so it doesn't run on every update loop.
	Vector3 lastMousePosition;
	/// <summary>
	/// Holds the result of the last footprint check. A click made without moving the mouse uses
	/// this earlier answer.
	/// </summary>
	bool okToPlace = false;
	bool rotated = false;
	List<Vector3> locationsToBlock = new List<Vector3>();

	public bool IsPlacing
	{
		get
		{
			return current != null;
		}
	}

	void Start(){
	}
	
	/// <summary>
	/// The two branches alternate a -270 and a +270 turn about y, and -270 equals a 90-degree turn.
	/// Every second call therefore returns the preview to its starting rotation.
	/// </summary>
	public void Rotate()
	{
		if (current != null)
		{
			if (rotated)
				current.transform.rotation *= Quaternion.Euler(0,270,0);
			else
				current.transform.rotation *= Quaternion.Euler(0,-270,0);

			rotated = !rotated;
		}
	}

	/// <summary>
	/// Cancel the current held object this instance is placing.
	/// </summary>
	public void Cancel()
	{
		// Destroys the held preview and clears tile highlights. The saved renderer arrays are left
		// as they are until the next PlaceObject replaces them.
		if (current != null)
			Destroy(current);
		
		current = null;

		GridManager.TileSelector.ClearSelected();
		rotated = false;
	}
	
	/// <summary>
	/// Place the object i-th in the buildings array. (deprecated) but used for the build menu
	/// </summary>
	/// <param name="i">The index.</param>
	public void PlaceObject(int i)
	{
		// Cancel runs first, so a preview that is already held is destroyed rather than left in
		// the scene.
		Cancel();

		current = Instantiate(buildings[i], new Vector3(0,0,0), Quaternion.identity);

		currentPlacement = current.GetComponent<PlacementBase>();
		if (currentPlacement != null)
		{
			currentPlacement.placeOnStartUp = false;
		}
		else
		{
			throw new System.Exception("Must add the PlacementBase if you want to be able to place an object throught the build menu");
		}

		rotated = currentPlacement.rotated;

		// Reading .material gives each renderer its own material instance, so tinting the preview
		// leaves the prefab's shared material unchanged.
		meshRenderers = current.GetCachedComponentsInChildren<MeshRenderer>(false);
		originalColors = new Color[meshRenderers.Length];
		originals = new Shader[meshRenderers.Length];
		for (int j = 0; j < meshRenderers.Length; j++)
		{
			originalColors[j] = meshRenderers[j].material.color;
			meshRenderers[j].material.color = selectedColor;

			originals[j] = meshRenderers[j].material.shader;
			meshRenderers[j].material.shader = selectShader;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		//only update the locked on position if something is held
		if (current == null)
			return;
		
		//if there is something being held to be placed, show it
		if (Input.mousePosition != lastMousePosition)
		{
			okToPlace = false;

			GridManager.TileSelector.ClearSelected();

			Vector3 mouseLocation = new Vector3();
			if (TileSelector.MouseOnGridPosition(out mouseLocation))
			{
				okToPlace = true;

				locationsToBlock.Clear();
				Vector3 terrainLocation;
				// The result replaces the earlier true. terrainLocation is applied to the preview
				// even when the spot is rejected.
				okToPlace = CalculateLocationsToBlock(locationsToBlock, currentPlacement.attackLocations, mouseLocation, currentPlacement.buildingSize, rotated, true, out terrainLocation);
				

				if (okToPlace)
				{
					for (int i = 0; i < meshRenderers.Length; i++)
					{
						meshRenderers[i].material.color = selectedColor;
					}
				}
				else
				{
					for (int i = 0; i < meshRenderers.Length; i++)
					{
						meshRenderers[i].material.color = notBuildableColor;
					}
				}
				
				current.transform.position = terrainLocation;
			}
		}

		
		//if it is in a buildable location:
		//if left click
		//set the held object to null and make a new one in that location.
		if (Input.GetMouseButtonDown(0) && okToPlace)
		{
			if (!GUIManager.Active)
			{
				Vector3 terrLoc;
				if (TileSelector.MouseOnGridPosition(out terrLoc))
				{
					currentPlacement.rotated = rotated;
					currentPlacement.Place(true, terrLoc);
				}
				
				//reset shading
				for (int i = 0; i < meshRenderers.Length; i++)
				{
					meshRenderers[i].material.color = originalColors[i];
					meshRenderers[i].material.shader = originals[i];
				}
				
				// current is cleared without being destroyed. The placed instance stays in the
				// scene and IsPlacing becomes false.
				current = null;
			}
		}

		// Recorded every frame, so the placement check above runs only on frames where the mouse
		// moved.
		lastMousePosition = Input.mousePosition;
	}

	/// <summary>
	/// Blocks each location as destructible and collects the distinct grid squares they fall in. It
	/// then builds attack locations from every neighbouring square that is not itself blocked. A
	/// single square away from the grid edge yields 8 attack squares, and a straight row of 3
	/// yields 12. Attack types are matched by index and default to Normal when attackType is null
	/// or too short.
	/// </summary>
	public static void BlockAndPlaceWall(GameObject current, List<Vector3> locationsToBlock, List<Vector3> attackLocations, List<ActionBase.AttackLocation.RequireAttackType> attackType, float height)
	{
		List<ActionBase.BlockedLocation> blockedLocations = new List<ActionBase.BlockedLocation>();
		// The caller's list is emptied and refilled with world positions, so any attack locations
		// passed in are discarded.
		attackLocations.Clear();
		List<GridSquare> gridSquares = new List<GridSquare>();
		for (int i = 0; i < locationsToBlock.Count; i++)
		{
			blockedLocations.Add(new ActionBase.BlockedLocation(locationsToBlock[i], height));
			GridManager.Singleton.BlockLocation(blockedLocations[i], true);
			GridSquare square;
			Vector2 vect = TileSelector.GetGridPositionFromPosition(blockedLocations[i].Position);
			if (GridManager.TryGetSquare(vect, out square))
			{
				if (!gridSquares.Contains(square))
					gridSquares.Add(square);
			}
		}

		List<GridSquare> attackableSquares = new List<GridSquare>();
		foreach (GridSquare square in gridSquares)
		{
			Vector2 vect = new Vector2(square.X, square.Y);
			// Offsets from -1 to 1 on both axes cover the square and its 8 neighbours. Blocked
			// squares, including this one, are skipped below.
			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					GridSquare square2;
					Vector2 vect2 = vect + new Vector2(i, j);
					if (GridManager.TryGetSquare(vect2, out square2))
					{
						if (!gridSquares.Contains(square2))
						{
							if (!attackableSquares.Contains(square2))
								attackableSquares.Add(square2);
						}
					}
				}
			}
		}
		
		foreach (GridSquare square in attackableSquares)
		{
			Vector2 vect = new Vector2(square.X, square.Y);
			attackLocations.Add(GridManager.GridPositionToWorldPosition(ref vect));
		}

		BuildingActions bldActions = current.GetComponent<BuildingActions>();
		if (bldActions != null)
		{
			bldActions.blockedLocations.AddRange(blockedLocations);
			for (int i = 0; i < attackLocations.Count; i++)
			{
				ActionBase.AttackLocation.RequireAttackType attack = ActionBase.AttackLocation.RequireAttackType.Normal;
				if (attackType != null)
					if (attackType.Count > i)
						attack = attackType[i];
				bldActions.attackLocations.Add(new ActionBase.AttackLocation(bldActions, attackLocations[i], attack));
			}
			bldActions.AddAttackLocationsOnGrid();
		}
		GridManager.TileSelector.ClearSelected();
		// Clears the caller's list so it can be reused for the next placement.
		locationsToBlock.Clear();
	}

	/// <summary>
	/// Works like the wall variant, but blocks cells as non-destructible and uses attackLocations
	/// as given, without deriving neighbours.
	/// </summary>
	public static void BlockAndPlaceBuilding(GameObject current, List<Vector3> locationsToBlock, List<Vector3> attackLocations, List<ActionBase.AttackLocation.RequireAttackType> attackType, float height)
	{
		List<ActionBase.BlockedLocation> blockedLocations = new List<ActionBase.BlockedLocation>();
		for (int i = 0; i < locationsToBlock.Count; i++)
		{
			blockedLocations.Add(new ActionBase.BlockedLocation(locationsToBlock[i], height));
			GridManager.Singleton.BlockLocation(blockedLocations[i], false);
		}
		BuildingActions bldActions = current.GetComponent<BuildingActions>();
		if (bldActions != null)
		{
			bldActions.blockedLocations.AddRange(blockedLocations);
			for (int i = 0; i < attackLocations.Count; i++)
			{
				ActionBase.AttackLocation.RequireAttackType attack = ActionBase.AttackLocation.RequireAttackType.Normal;
				if (attackType != null)
					if (attackType.Count > i)
						attack = attackType[i];
				bldActions.attackLocations.Add(new ActionBase.AttackLocation(bldActions, attackLocations[i], attack));
			}
			bldActions.AddAttackLocationsOnGrid();
		}
		GridManager.TileSelector.ClearSelected();
		locationsToBlock.Clear();
	}

	/// <summary>
	/// attackLocations hold cell offsets from locationsToBlock[0], which must exist. When rotated,
	/// each offset's x and z are swapped in the caller's list, and z becomes -z - (buildingSize.x -
	/// 1). For example, with size.x 3, offset (1,0) becomes (0,1), and its z cell is -3.
	/// </summary>
	public static void BlockAndPlaceBuilding(GameObject current, List<Vector3> locationsToBlock, List<Vector3> attackLocations, bool rotated, Vector2 buildingSize, float height, bool destructable)
	{
		List<ActionBase.BlockedLocation> blockedLocations = new List<ActionBase.BlockedLocation>();
		for (int i = 0; i < locationsToBlock.Count; i++)
		{
			blockedLocations.Add(new ActionBase.BlockedLocation(locationsToBlock[i], height));
			GridManager.Singleton.BlockLocation(blockedLocations[i], destructable);
		}
		BuildingActions bldActions = current.GetComponent<BuildingActions>();
		if (bldActions != null)
		{
			bldActions.blockedLocations.AddRange(blockedLocations);

			float x = locationsToBlock[0].x;
			float z = locationsToBlock[0].z;
			
			
			float outX = 1;
			float outZ = 0;
			
			if (rotated && attackLocations != null)
			{
				for (int i = 0; i < attackLocations.Count; i++)
				{
					Vector3 vec = attackLocations[i];
					float temp = vec.x;
					vec.x = vec.z;
					vec.z = temp;
					attackLocations[i] = vec;
				}
				outX = -1;
				outZ = buildingSize.x-1;
			}

			for (int i = 0; i < attackLocations.Count; i++)
			{
				// The int casts truncate offsets to whole cells before scaling. With spacing 2, an
				// unrotated offset (2,0,1) lands at (x+4, 0, z+2).
				bldActions.attackLocations.Add(new ActionBase.AttackLocation(bldActions, new Vector3(x + (int)attackLocations[i].x * Globals.GridSpacing, 0, z + (int)(outX*attackLocations[i].z-outZ) * Globals.GridSpacing), ActionBase.AttackLocation.RequireAttackType.Normal));
			}
			bldActions.AddAttackLocationsOnGrid();
		}
		GridManager.TileSelector.ClearSelected();
		locationsToBlock.Clear();
	}
}

/*
 * Holds the level's grid of squares and static per-type lists of registered objects, and answers
 * spatial, lighting and path queries over both. Each constructor call replaces the static
 * Singleton, so the static helpers use the most recently built grid; they also need TileSelector
 * assigned, because they turn world positions into grid cells through it. Every cell access first
 * checks bounds against _width and _height, which hold the last valid index on each axis. Range
 * queries compare squared centre distance with radius squared plus the target's radius squared.
 * Paths come either from a solver built on first use and run on the calling thread, or from the
 * threaded search worker, which callers poll through SearchCompleted.
 */
using System;
using System.Collections.Generic;
using UnityEngine ;

public class GridManager
{
	/// <summary>
	/// Indexed [x, y]. The constructor fills it with width by height squares.
	/// </summary>
	public GridSquare[,] grid ;
	/// <summary>
	/// Static registries that GetListFromType selects from: Zombie maps to Enemies, Human to Human,
	/// Building to Buildings and Wall to Walls. Because they are static, they outlive any one
	/// GridManager until ClearAllStaticReferences replaces them.
	/// </summary>
	public static BetterList<SphereObject> Enemies = new BetterList<SphereObject>();
	public static BetterList<SphereObject> Human = new BetterList<SphereObject>();
	public static BetterList<SphereObject> Buildings = new BetterList<SphereObject>();
	public static BetterList<SphereObject> Walls = new BetterList<SphereObject>();
	/// <summary>
	/// Set by the most recent constructor call. The static helpers dereference it without a null
	/// check.
	/// </summary>
	public static GridManager Singleton = null;
	
	/// <summary>
	/// Floor used by DimAllLightSquares for squares whose light is above zero.
	/// </summary>
	public static float ExploredMinimumLight = 0.3f ;

	/// <summary>
	/// Holds width minus one, the last valid x index. Bounds checks reject only values above it, so
	/// an index equal to _width is valid.
	/// </summary>
	int _width ;
	int _height ;

	/// <summary>
	/// Grid cell that lines up with the world offset. GridPositionToWorldPosition subtracts it, and
	/// GetGridPositionFromPosition adds it back.
	/// </summary>
	public float _centerX ;
	public float _centerY ;

	public float _offsetX = 0f ;
	public float _offsetY = 0f ;

	public static TileSelector TileSelector ;
	/// <summary>
	/// Built by the first FindPath call, and cleared when a newer GridManager is constructed.
	/// </summary>
	private MySolver _aStar ;
	/// <summary>
	/// Records, for each object, the squares it was added to through AddGameObjectToLocation. This
	/// lets RemoveGameObjectFromGrid clear occupancy without scanning the whole grid.
	/// </summary>
	public System.Collections.Generic.Dictionary<GameObject, BetterList<GridSquare>> _usedSquares = new System.Collections.Generic.Dictionary<GameObject, BetterList<GridSquare>>();
	public Assets.Scripts.Algorithm.JEThreadedSearchWorker _searchWorker = new Assets.Scripts.Algorithm.JEThreadedSearchWorker();
	public GridManager (int width, int height, int centerX = 10, int centerY = 10) 
	{
		// there should be only one gridmanager
		Debug.Log ("Recreating the GridManager! This should only happen on level load!");
		// Before the previous instance is replaced, its worker is made inactive and both of its
		// solver references are dropped.
		if (Singleton != null ) {
			Singleton._searchWorker.Active = false ;
			Singleton._searchWorker._aStar = null;
			Singleton._aStar = null;
		}
		Singleton = this ;

		_centerX = centerX ;
		_centerY = centerY ;

		// For example, a width of 64 gives _width 63, so the valid x indices are 0 to 63.
		_width = width - 1 ;
		_height = height - 1 ;

		grid = new GridSquare[width,height] ;
		for ( int i = 0 ; i < width ; i++ ) {
			for ( int j = 0 ; j < height ; j++ ) {
				// Every square starts with no wall, and its X and Y match its array indices.
				grid[i,j] = new GridSquare{IsWall = false, X = i, Y = j} ;
			}
		}
	}

	/// <summary>
	/// Assigns new lists rather than clearing the old ones, so any list a caller still holds keeps
	/// its old contents.
	/// </summary>
	public static void ClearAllStaticReferences ()
	{
		Enemies = new BetterList<SphereObject>() ;
		Human = new BetterList<SphereObject>() ;
		Buildings = new BetterList<SphereObject>() ;
		Walls = new BetterList<SphereObject>() ;
	}

	/// <summary>
	/// Clears targetObjects, then appends every list whose TargetType flag is set in bitmask, in
	/// the order Human, Zombie, Building, Wall. A mask of Human and Wall gives the humans followed
	/// by the walls. A mask of 0 leaves the list empty.
	/// </summary>
	public static void BetterTargets ( int bitmask, BetterList<GridManager.SphereObject> targetObjects )
	{
		targetObjects.Clear () ;
		if ( ( bitmask & ( int ) ( Globals.TargetType.Human ) ) > 0 ) {
			targetObjects.AddRange ( Human ) ;
		}

		if ( ( bitmask & ( int ) ( Globals.TargetType.Zombie ) ) > 0 ) {
			targetObjects.AddRange ( Enemies ) ;
		}

		if ( ( bitmask & ( int ) ( Globals.TargetType.Building ) ) > 0 ) {
			targetObjects.AddRange ( Buildings ) ;
		}

		if ( ( bitmask & ( int ) ( Globals.TargetType.Wall ) ) > 0 ) {
			targetObjects.AddRange ( Walls ) ;
		}
	}

	/// <summary>
	/// Returns the static list itself, not a copy, so any change the caller makes alters the
	/// registry. Any type other than the four listed throws.
	/// </summary>
	public static BetterList<SphereObject> GetListFromType ( Globals.TargetType type )
	{
		BetterList<SphereObject> targetObjects = null;
		switch ( type ) {
		case ( Globals.TargetType.Building ) :
			targetObjects = Buildings ;
			break;
		case ( Globals.TargetType.Wall ) :
			targetObjects = Walls ;
			break ;
		case ( Globals.TargetType.Human ) :
			targetObjects = Human ;
			break ;
		case ( Globals.TargetType.Zombie ) :
			targetObjects = Enemies ;
			break;
		default:
			throw new System.Exception ( "Object type not implemented yet!" );
		}
		return targetObjects ;
	}

	/// <summary>
	/// Tags the object's ActionBase with the type when it has one, then registers a new
	/// SphereObject. There is no duplicate check, so adding the same object twice creates two
	/// entries.
	/// </summary>
	public static void AddObject ( Globals.TargetType type, GameObject obj, float sizeRadius = 0f )
	{
		// Set the target type on any actions.
		ActionBase actions;
		if ( Globals.GetActionOnObject ( obj, out actions ) ) {
			actions.SetTargetType ( type );
		}
		BetterList<SphereObject> list = GetListFromType ( type ) ;
		AddObject ( list, obj, sizeRadius ) ;
	}

	private static void AddObject ( BetterList<SphereObject> objects, GameObject obj, float sizeRadius )
	{
			SphereObject sphereObject = new SphereObject{gameObject = obj, radius = sizeRadius };
			objects.Add ( sphereObject ) ;
	}

	public static void RemoveObject ( Globals.TargetType type, GameObject obj )
	{
		RemoveObject(GridManager.GetListFromType(type), obj);
	}

	/// <summary>
	/// Removes only the first entry whose gameObject matches. It runs that entry's OnRemoval
	/// callback and clears it before removal. If no entry matches, nothing happens.
	/// </summary>
	public static void RemoveObject ( BetterList<SphereObject> objects, GameObject obj ) {
		for ( int i = 0 ; i < objects.size ; i++ ) {
			if ( objects[i].gameObject == obj ) {
				if (objects[i].OnRemoval != null) {
					objects[i].OnRemoval();
				}
				objects[i].OnRemoval = null;
				objects.RemoveAt ( i ) ;
				break ;
			}
		}
	}

	/// <summary>
	/// Uses an unbounded radius and no line-of-sight test. It returns null when the list is empty
	/// or holds only obj.
	/// </summary>
	public static SphereObject FindClosest( BetterList<SphereObject> objects, GameObject obj)
	{
		return FindClosestInRange(objects, obj, float.MaxValue, false);
	}

	/// <summary>
	/// Collects every object in range without a line-of-sight test and then looks for target among
	/// them. Line of sight is tested only for target, and only when checkLineOfSight is set.
	/// </summary>
	public static bool IsObjectInRange ( BetterList<SphereObject> objects, GameObject obj, GameObject target, float radius, bool checkLineOfSight = false ) 
	{
		BetterList<SphereObject> objectsInRange = FindAllInRange(objects, obj, radius, false );
		int n = objectsInRange.size;
		for (int i = 0; i < n; ++i)
		{
			if ( objectsInRange[i].gameObject == target ) {
				if ( checkLineOfSight ) {
					if ( !LineOfSight(obj.transform.position, objectsInRange[i].gameObject.transform.position, obj.transform.position.y, objectsInRange[i].gameObject.transform.position.y))
					{
						return false ;
					}
				}
				return true;
			}
		}

		return false ;
	}

	/// <summary>
	/// Returns p1, followed by points stepped one GridSpacing at a time from the centre of p1's
	/// square toward the centre of p2's square. Only the first element is raw p1. Stepping stops at
	/// the first point on p2's square, once it passes the end, or after limit steps. If both points
	/// are on the same square, the result is just p1.
	/// </summary>
	public static List<Vector3> GetLinePositions ( Vector3 p1, Vector3 p2, int limit = 50 )
	{
		List<Vector3> positions = new List<Vector3> () ;
		positions.Add ( p1 ) ;
		
		if ( AreLocationsOnSameGridSquare ( p1, p2 ) ) {
			return positions ;
		}
		
		// OK we shouldn't be going square to square but measuring to where we are.
		Vector3 end = TileSelector.SnapPositionToGridCenter(p2);
		Vector3 start = TileSelector.SnapPositionToGridCenter(p1);
		
		Vector3 direction = ( end - start ) ;
		float maxSqrLength = direction.sqrMagnitude;
		float invMaxSqrLength = 1f / maxSqrLength ;
		float sqrLength = 0f;
		
		direction.Normalize () ;
		Vector3 currentPos = start;
		// For example, with square centres three spacings apart, steps 1 to 3 are added and the
		// third lands on p2's square, giving four points in all.
		for ( int i = 0 ; i < limit ; ++i ) {
			Vector3 mod = direction * Globals.GridSpacing;
			currentPos += mod;
			sqrLength = ( currentPos - start ).sqrMagnitude;
			
			positions.Add(currentPos);
			// We are now on the same square!
			if ( AreLocationsOnSameGridSquare ( currentPos, p2 ) ) {
				return positions ;
			}
			
			if ( sqrLength > maxSqrLength ) {
				// Since we've gone past we didn't hit the target, so return positions.
				return positions ;
			}
		}
		return positions ;
	}

	/// <summary>
	/// Walks the same steps as GetLinePositions and is blocked when a square's Height exceeds the
	/// height expected at that distance. Reaching p2's square means the line is clear. Overshooting
	/// the end, or using up limit steps (50 spacings by default), returns false.
	/// </summary>
	public static bool LineOfSight ( Vector3 p1, Vector3 p2, float height1, float height2, int limit = 50 )
	{
		if ( AreLocationsOnSameGridSquare ( p1, p2 ) ) {
			return true ;
		}

		// OK we shouldn't be going square to square but measuring to where we are.
		Vector3 end = TileSelector.SnapPositionToGridCenter(p2);
		Vector3 start = TileSelector.SnapPositionToGridCenter(p1);

		Vector3 direction = ( end - start ) ;
		float maxSqrLength = direction.sqrMagnitude;
		float invMaxSqrLength = 1f / maxSqrLength ;
		float sqrLength = 0f;

		direction.Normalize () ;
		Vector3 currentPos = start;
		for ( int i = 0 ; i < limit ; ++i ) {
			Vector3 mod = direction * Globals.GridSpacing;
			currentPos += mod;
			sqrLength = ( currentPos - start ).sqrMagnitude;
			// We are now on the same square!
			if ( AreLocationsOnSameGridSquare ( currentPos, p2 ) ) {
				return true ;
			}
			// HeightOfSquare gives 0 outside the grid, so steps off the grid never block.
			float cHeight = HeightOfSquare ( currentPos ) ;
			// Expected height at this step, interpolated by distance and clamped at the far end.
			// Halfway along, heights 0 and 4 give 2.
			float targetHeight = height1 + (height2 - height1)*Math.Min(1.0f, Mathf.Sqrt(sqrLength * invMaxSqrLength));
			if ( cHeight > targetHeight ) {
				return false ;
			}

			// Tested after the height check, so a square past the end is still compared against
			// the clamped end height before the walk gives up.
			if ( sqrLength > maxSqrLength ) {
				// Since we've gone past we didn't hit the target.
				return false ;
			}
		}

		return false ; // wasn't line of sight
	}

	/// <summary>
	/// Returns a new list each call and skips obj itself. An object counts as in range when its
	/// squared distance is below radius² plus its own radius². For example, a radius of 3 and an
	/// object radius of 4 give a limit of 25, so a distance of just under 5.
	/// </summary>
	public static BetterList<SphereObject> FindAllInRange ( BetterList<SphereObject> objects, GameObject obj, float radius, bool checkLineOfSight = false)
	{
		BetterList<SphereObject> targetObjects = new BetterList<SphereObject>();
		float maxSqrDistance = radius * radius;
		int n = objects.size;
		for (int i = 0; i < n; ++i)
		{
			if ( objects[i].gameObject != obj && Vector3.SqrMagnitude(objects[i].gameObject.transform.position - obj.transform.position) < maxSqrDistance + (objects[i].radius * objects[i].radius) ) {
				if ( checkLineOfSight ) {
					if ( !LineOfSight(obj.transform.position, objects[i].gameObject.transform.position, obj.transform.position.y, objects[i].gameObject.transform.position.y))
					{
						continue ;
					}
				}

				targetObjects.Add ( objects[i ] ) ;
			}

		}
		return targetObjects;
	}

	/// <summary>
	/// Measures to the attack location that the object's ActionBase chooses, not to its centre.
	/// Objects without an ActionBase, or whose FindClosestAttackSpace fails, are skipped because
	/// their location stays null. The range test uses the same radius rule as FindAllInRange.
	/// </summary>
	public static SphereObject FindClosestInRangeFree( BetterList<SphereObject> objects, GameObject obj, float radius)
	{
		float maxSqrDistance = radius * radius;
		float tempSqrDistance = float.MaxValue ;
		SphereObject closestObject = null;
		int n = objects.size;
		for (int i = 0; i < n; ++i) {
			if ( objects[i].gameObject != null && objects[i].gameObject != obj ) {
				ActionBase actions = objects[i].gameObject.GetComponent<ActionBase>();
				ActionBase.AttackLocation location = null;
				if ( actions != null && !actions.FindClosestAttackSpace(obj.transform.position, out location) ) {
					continue;
				}
				if (location == null) {
					continue;
				}
				float squareDistance = Vector3.SqrMagnitude(location.Position - obj.transform.position);
				// The strict comparison means that on equal distances the earlier entry in the
				// list wins.
				if ( squareDistance < maxSqrDistance + (objects[i].radius * objects[i].radius) && tempSqrDistance > squareDistance) {
					tempSqrDistance = squareDistance;
					closestObject = objects[i];
				}
			}
		}
		
		return closestObject;
	}

	/// <summary>
	/// Returns the nearest object within the radius rule, or null if none qualifies. When
	/// requested, line of sight is tested for every entry before obj itself is excluded, and ties
	/// keep the earlier entry.
	/// </summary>
	public static SphereObject FindClosestInRange( BetterList<SphereObject> objects, GameObject obj, float radius, bool checkLineOfSight = false)
	{
		float maxSqrDistance = radius * radius;
		float tempSqrDistance = float.MaxValue ;
		SphereObject closestObject = null;
		int n = objects.size;
		for (int i = 0; i < n; ++i) {
			if ( checkLineOfSight ) {
				if ( !LineOfSight(obj.transform.position, objects[i].gameObject.transform.position, obj.transform.position.y, objects[i].gameObject.transform.position.y))
				{
					continue;
				}
			}
			if ( objects[i].gameObject != obj ) {
				float squareDistance = Vector3.SqrMagnitude(objects[i].gameObject.transform.position - obj.transform.position);
				if ( squareDistance < maxSqrDistance + (objects[i].radius * objects[i].radius) && tempSqrDistance > squareDistance) {
					tempSqrDistance = squareDistance;
					closestObject = objects[i];
				}
			}
		}
		
		return closestObject;
	}

	/// <summary>
	/// Ignores positions outside the grid. Otherwise it clears both Destructable and IsWall on the
	/// square and removes this location from the square's blocked list.
	/// </summary>
	public void UnBlockLocation ( ActionBase.BlockedLocation location )
	{
		Vector2 position = TileSelector.GetGridPositionFromPosition(location.Position);
		if ( position.x > _width || position.x < 0 ) {
			return ;
		}
		
		if ( position.y > _height || position.y < 0 ) {
			return ;
		}
		
		grid [( int ) ( position.x ), ( int ) ( position.y )].Destructable = false;
		grid [( int ) ( position.x ), ( int ) ( position.y )].IsWall = false;
		grid [( int ) ( position.x ), ( int ) ( position.y )].blockedLocations.Remove ( location ) ;
	}

	/// <summary>
	/// A destructable block only sets the flag. A non-destructable block also marks the square as a
	/// wall and records the location, and UnBlockLocation later removes it.
	/// </summary>
	public void BlockLocation ( ActionBase.BlockedLocation location, bool destructable )
	{
		Vector2 position = TileSelector.GetGridPositionFromPosition(location.Position);
		if ( position.x > _width || position.x < 0 ) {
			return ;
		}
		
		if ( position.y > _height || position.y < 0 ) {
			return ;
		}
		
		grid [( int ) ( position.x ), ( int ) ( position.y )].Destructable = destructable;
		if ( !destructable ) {
			grid [( int ) ( position.x ), ( int ) ( position.y )].IsWall = true;
			grid [( int ) ( position.x ), ( int ) ( position.y )].blockedLocations.Add( location );
		}
	}

	/// <summary>
	/// Adds the location to its square's shared list at most once. Positions outside the grid are
	/// ignored.
	/// </summary>
	public void AddAttackLocation ( ActionBase.AttackLocation aLoc ) 
	{
		Vector3 position = aLoc.Position ;
		Vector2 gridPos = TileSelector.GetGridPositionFromPosition( position ) ;
		if ( gridPos.x > _width || gridPos.x < 0 ) {
			return ;
		}
		
		if ( gridPos.y > _height || gridPos.y < 0 ) {
			return ;
		}
		
		if ( !grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )].sharedAttackLocations.Contains ( aLoc ) ) {
			grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )].sharedAttackLocations.Add ( aLoc ) ;
		}
	}

	public void RemoveAttackLocation ( ActionBase.AttackLocation aLoc )
	{
		Vector3 position = aLoc.Position ;
		Vector2 gridPos = TileSelector.GetGridPositionFromPosition( position ) ;
		
		if ( gridPos.x > _width || gridPos.x < 0 ) {
			return ;
		}
		
		if ( gridPos.y > _height || gridPos.y < 0 ) {
			return ;
		}
		grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )].sharedAttackLocations.Remove ( aLoc ) ;
	}

	/// <summary>
	/// Adds obj to the square's occupants at most once and records the square in _usedSquares, so a
	/// later RemoveGameObjectFromGrid clears it.
	/// </summary>
	public void AddGameObjectToLocation ( Vector3 location, GameObject obj ) 
	{
		Vector2 gridPos = TileSelector.GetGridPositionFromPosition(location);
			
		if ( gridPos.x > _width || gridPos.x < 0 ) {
			return ;
		}

		if ( gridPos.y > _height || gridPos.y < 0 ) {
			return ;
		}
		
		if ( !grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )].occupants.Contains ( obj ) ) {
			grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )].AddOccupant( obj ) ;
			AddObjectToSquare ( obj, grid [( int ) ( gridPos.x ), ( int ) ( gridPos.y )] ) ;
		}
	}
	
	/// <summary>
	/// Creates the object's square list the first time it is seen and appends each new square only
	/// once.
	/// </summary>
	private void AddObjectToSquare ( GameObject obj, GridSquare square ) {
		BetterList<GridSquare> usedSquares;
		if ( _usedSquares.TryGetValue ( obj, out usedSquares ) ) {
			if ( !usedSquares.Contains ( square ) ) {
				usedSquares.Add ( square );
			}
		} else {
			usedSquares = new BetterList<GridSquare>();
			usedSquares.Add ( square ) ;
			_usedSquares.Add ( obj, usedSquares ) ;
		}
	}

	/// <summary>
	/// Removes obj from every square it was recorded on, then drops the record. An object that was
	/// never added is a no-op.
	/// </summary>
	public void RemoveGameObjectFromGrid ( GameObject obj ) {
		// Find out which squares it's on.
		BetterList<GridSquare> usedSquares ;
		if ( _usedSquares.TryGetValue ( obj, out usedSquares ) ) {
			
			for ( int i = usedSquares.size - 1 ; i >= 0 ; --i ) {
				usedSquares[i].RemoveOccupant ( obj ) ;
			}
			_usedSquares.Remove ( obj ) ;
		}
	}
	
	public void RemoveGameObjectOnLocation ( Vector3 location, GameObject obj ) {
		RemoveGameObjectFromGrid ( obj ) ;
	}

	/// <summary>
	/// Coordinates outside the grid count as blocked, so IsLineBlocked and FindPath treat the edge
	/// of the grid as a wall.
	/// </summary>
	public bool IsLocationBlocked ( int x, int y )
	{
		if ( x > _width || x < 0 ) {
			return true;
		}
		
		if ( y > _height || y < 0 ) {
			return true;
		}
		
		return grid [x, y].IsWall ;
	}
	
	public void RemoveWall ( Vector3 loc1, GameObject wall )
	{
		Vector2 pos1 = TileSelector.GetGridPositionFromPosition(loc1);
		// Remove a wall from this position.
		GridSquare square1 = GetGridData ( (int)pos1.x, (int)pos1.y ) ;
		square1.RemoveWall ( wall, false ) ;
	}

	/// <summary>
	/// Returns false if either cell is outside the grid. Otherwise the result comes from the first
	/// square's PlaceWall.
	/// </summary>
	public bool PlaceWall ( Vector2 grid1, Vector2 grid2, GameObject wall )
	{
		// We need to get the square in both grid positions
		GridSquare square1 = GetGridData ( (int)grid1.x, (int)grid1.y ) ;
		GridSquare square2 = GetGridData ( (int)grid2.x, (int)grid2.y ) ;
		if ( square1 == null || square2 == null ) {
			return false ;
		}
		return square1.PlaceWall ( square2, wall ) ;
	}

	public bool PlaceWall ( Vector3 loc1, Vector3 loc2, GameObject wall)
	{
		// Wall placed from location to location.
		Vector2 pos1 = TileSelector.GetGridPositionFromPosition(loc1);
		Vector2 pos2 = TileSelector.GetGridPositionFromPosition(loc2);
		return PlaceWall ( pos1, pos2, wall ) ;
	}

	/// <summary>
	/// Returns null outside the grid, rather than throwing.
	/// </summary>
	public GridSquare GetGridData (int x, int y) 
	{
		if ( x > _width || x < 0 ) {
			return null;
		}
		
		if ( y > _height || y < 0 ) {
			return null;
		}
		
		return grid [x, y];
	}

	/// <summary>
	/// Coordinates outside the grid count as occupied, in the same way IsLocationBlocked treats
	/// them as blocked.
	/// </summary>
	public bool IsLocationOccupied ( int x, int y )
	{
		if ( x > _width || x < 0 ) {
			return true;
		}
		
		if ( y > _height || y < 0 ) {
			return true;
		}
		
		return grid [x,y].IsOccupied ;
	}

	/// <summary>
	/// Walks every grid cell on the line between the two endpoints' cells, inclusive, and returns
	/// true at the first blocked cell. For example, (0,0) to (4,2) visits (0,0), (1,0), (2,1),
	/// (3,1) and (4,2).
	/// </summary>
	public static bool IsLineBlocked(Vector3 p1, Vector3 p2)
	{
		// implement brensham algorithm
		Vector2 start = TileSelector.GetGridPositionFromPosition(p1);
		Vector2 end = TileSelector.GetGridPositionFromPosition(p2);
				
		int x0 = (int)start.x ;
		int y0 = (int)start.y;
		int x1 = (int)end.x ;
		int y1 = (int)end.y ;
		
		// When the line is steeper than 45 degrees, x and y are swapped so the loop always runs
		// along the longer axis and visits one cell per step.
		bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
		int tmp ;
		if (steep)
		{
			tmp = x0;
			x0 = y0;
			y0 = tmp;
			
			tmp = x1;
			x1 = y1;
			y1 = tmp;
		}
		int b;
		// The endpoints are swapped so x always increases. The cells visited are the same in
		// either direction of travel.
		if (x0 > x1)
		{
			b = x0;
			x0 = x1;
			x1 = b;
			
			b = y0;
			y0 = y1;
			y1 = b;
		}
		
		
		int deltax = x1 - x0;
		int deltay = Math.Abs(y1 - y0);
		// error starts at half of deltax. Each step subtracts deltay, and y moves one cell
		// whenever error drops below zero.
		int error = deltax / 2;
		int ystep = y0 >= y1 ? -1 : 1 ;
				
		int y = y0;
		
		for (int x = x0 ; x <= x1 ; x++ ) {
			int xx = steep ? y : x;
			int yy = steep ? x : y;
			
			if (Singleton.IsLocationBlocked(xx, yy))
			{
				return true;
			}
			error -= deltay;
			if (error < 0) 
			{
				y += ystep;
				error += deltax;
			}
		}
				
		return false;
	}

	/// <summary>
	/// True only when both cells are inside the grid, both have a square wall, and the first square
	/// reports a wall to the second.
	/// </summary>
	public bool HasWall ( int x1, int y1, int x2, int y2 )
	{
		GridSquare sqr1;
		GridSquare sqr2;
		if ( TryGetSquare(x1, y1, out sqr1) && TryGetSquare(x2, y2, out sqr2) ) {
			if ( sqr1.HasSquareWall && sqr2.HasSquareWall && sqr1.HasWallTo(sqr2)) 
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// square is null whenever the method returns false.
	/// </summary>
	public bool TryGetSquare ( int x, int y, out GridSquare square )
	{
		square = null;
		if ( x > _width || x < 0 ) {
			return false;
		}
		
		if ( y > _height || y < 0 ) {
			return false;
		}

		square = grid [x, y];
		return true;
	}

	public static bool TryGetSquare ( Vector2 pos, out GridSquare square )
	{
		return Singleton.TryGetSquare( ( int ) ( pos.x ), ( int ) pos.y, out square ) ;
	}

	public static Vector3 GridPositionToWorldPosition ( ref Vector2 pos )
    {
		return GridPositionToWorldPosition( ( int ) ( pos.x ), ( int ) ( pos.y ) ) ;
	}

	/// <summary>
	/// Calculates x as (x − centerX) × GridSpacing + offsetX, with z done the same way, and samples
	/// the height there. For example, with centre 10, spacing 2 and offset 0, a cell x of 13 gives
	/// a world x of 6.
	/// </summary>
	public static Vector3 GridPositionToWorldPosition ( int x, int y )
	{
		Vector3 worldPos = Vector3.zero ;
		worldPos.x = ( x - Singleton._centerX) * Globals.GridSpacing + Singleton._offsetX ;
		worldPos.z = ( y - Singleton._centerY) * Globals.GridSpacing + Singleton._offsetY ; 
		worldPos.y = Globals.SampleHeight ( worldPos ) ;
		
		return worldPos ;
	}
	
	/// <summary>
	/// Adds 2 to the estimate when the end node's cell is occupied. Because NeighborDistance reuses
	/// Heuristic, each step onto an occupied cell also costs 2 more.
	/// </summary>
	public class MySolver : SpatialAStar
    {
		public MySolver(GridSquare[,] inGrid)
            : base(inGrid)
        {
        }

		protected override float Heuristic(PathNode inStart, PathNode inEnd)
        {
			float penalty = 0 ;

			if ( GridManager.Singleton.IsLocationOccupied ( inEnd.X, inEnd.Y ) ) {
				penalty += 2 ;
			}

			return base.Heuristic ( inStart, inEnd ) + penalty;
        }

        protected override float NeighborDistance(PathNode inStart, PathNode inEnd)
        {
			float penalty = 0 ;

			return Heuristic ( inStart, inEnd ) + penalty ;
        }
    }

	/// <summary>
	/// Reports 0 while the worker has no solver.
	/// </summary>
	public int averageSearchTime {
		get {
			if ( _searchWorker._aStar == null) {
				return 0;
			} else {
				return _searchWorker._aStar.averageSearchTime;
			}
		}
	}

	/// <summary>
	/// Returns null if either end is blocked or outside the grid. Otherwise it searches
	/// synchronously over the current grid, building the solver on the first call.
	/// </summary>
	public System.Collections.Generic.IEnumerable<GridSquare> FindPath ( Vector3 from, Vector3 to, bool respectWalls, bool linearSearch )
	{
		if ( IsLocationBlocked ( from ) || IsLocationBlocked ( to ) ) {
			return null;
		}
		
		Vector2 startPos = TileSelector.GetGridPositionFromPosition( from );
		Vector2 endPos = TileSelector.GetGridPositionFromPosition( to );
		
		if ( _aStar == null ) {
			_aStar = new MySolver( grid ) ;
		}
		return _aStar.Search ( startPos, endPos, respectWalls, linearSearch ) ;
	}
	
	/// <summary>
	/// Queues the search on the worker and returns its handle, or returns null if either end is
	/// blocked. The result is collected later with SearchCompleted.
	/// </summary>
	public Assets.Scripts.Algorithm.JEThreadedSearchWorker.SearchObject SearchPath ( Vector3 from, Vector3 to, bool respectWalls, bool linearSearch )
	{
		if ( IsLocationBlocked ( from ) || IsLocationBlocked ( to ) ) {
			return null;
		}

		return _searchWorker.AddSearch(from, to, respectWalls, linearSearch);
	}

	public bool SearchCompleted(Assets.Scripts.Algorithm.JEThreadedSearchWorker.SearchObject search, out System.Collections.Generic.IEnumerable<GridSquare> path)
	{
		path = null;
		return _searchWorker.IsSearchComplete(search, out path);
	}

	public static bool IsLocationBlocked ( Vector3 location )
	{
		Vector2 position = TileSelector.GetGridPositionFromPosition(location);
		return Singleton.IsLocationBlocked ( (int) position.x, (int) position.y ) ;
	}

	public static bool IsLocationOccupied ( Vector3 location )
	{
		Vector2 position = TileSelector.GetGridPositionFromPosition(location);
		return Singleton.IsLocationOccupied ( (int) position.x, (int) position.y ) ;
	}

	/// <summary>
	/// Visits every square, inclusive of the last index. Only squares with light above 0 change:
	/// they drop by amount but not below ExploredMinimumLight. For example, 0.5 dimmed by 0.4
	/// becomes 0.3, and a square at 0.2 rises to 0.3.
	/// </summary>
	public static void DimAllLightSquares ( float amount )
	{
		for ( int i = 0 ; i <= Singleton._width ; ++i ) {
			for ( int j = 0 ; j <= Singleton._height ; ++j ) {
				// only reduce the ones which are explored. So far..
				if ( Singleton.grid [i,j].light > 0 ) {
					Singleton.grid [i,j].light = Mathf.Max ( ExploredMinimumLight, Singleton.grid [i,j].light - amount) ;
				}
			}
		}
	}

	/// <summary>
	/// rSq is in squared world units: radius × GridSpacing, squared. Squares closer than rSq −
	/// fallOff gain amount, capped at 1. Squares in the band just inside rSq gain amount × mult ×
	/// falloffFactor, but only while their light is below fallOffMultiplier. For example, with
	/// radius 3, spacing 1 and fallOff 2, a square at distance² 8 has mult 1/9 and
	/// fallOffMultiplier equal to falloffFactor.
	/// </summary>
	public static void LightSquares(ref Vector3 location, float radius, float amount, float fallOff, float falloffFactor)
	{
		float r = radius;
		float gridSpacing = Globals.GridSpacing;
		float rSq = radius * Globals.GridSpacing * (radius * Globals.GridSpacing) ;
		// Get the offset from the grid.
		Vector3 squarePos = TileSelector.SnapPositionToGridCenter(location);
		squarePos.y = 0f;
		Vector3 pos = squarePos;
		Vector2 tilePos = TileSelector.GetGridPositionFromPosition(location);
		// The offsets run from −(int)r to below r, so a radius of 3 covers −3 to 2 on each axis.
		for ( int i = -(int)r ; i < r ; i++ ) {
			for ( int j = -(int)r ; j < r ; j++ ) {
				Vector2 posTile = tilePos;
				posTile.x += j;
				posTile.y += i;
				pos = squarePos;
				pos.x += j * gridSpacing ;
				pos.z += i* gridSpacing ;
				GridSquare square = null;
				if ( Singleton.TryGetSquare ( (int)posTile.x, (int)posTile.y, out square ) ) {
					float distanceSq = Vector3.SqrMagnitude(pos - squarePos);
					if (distanceSq < rSq - fallOff) {
						square.light = Mathf.Min(1.0f, amount + square.light);
					} else if (distanceSq < rSq) {
						float mult = Mathf.Max(0, (rSq - distanceSq)/rSq);
						float fallOffMultiplier = Mathf.Max(0, (fallOff - Mathf.Min(fallOff, rSq - distanceSq)))*falloffFactor;
						if ( square.light < 1*fallOffMultiplier ) {
							square.light = Mathf.Min(1.0f, amount * mult * falloffFactor + square.light);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Averages light over the four squares at offsets −1 and 0 on each axis. Only squares inside
	/// the grid are counted, and the result is 0 if none are.
	/// </summary>
	public static float LightOfSquare(ref Vector3 location)
	{
		Vector2 tilePos = TileSelector.GetGridPositionFromPosition(location);
		GridSquare square = null;
		int r = 1 ;
		float sum = 0 ;
		float count = 0 ;
		int i = 0, j = 0;
		for ( i = -r ; i < r ; i++ ) {
			for ( j = -r ; j < r ; j++ ) {
				if ( Singleton.TryGetSquare ( (int)(tilePos.x + j) , (int)(tilePos.y + i), out square ) ) {
					sum += square.light;
					count++ ;
				}
			}
		}
		if ( count > 0 ) {
			return sum/count ;
		}
		return 0;
	}

	public static bool GetSquare ( Vector3 location, out GridSquare square)
	{
		Vector2 tilePos = TileSelector.GetGridPositionFromPosition(location) ;
		square = null;
		return Singleton.TryGetSquare ( (int) ( tilePos.x), ( int ) ( tilePos.y), out square ) ;
	}

	/// <summary>
	/// Compares truncated grid coordinates, so two positions that fall in one cell compare equal.
	/// </summary>
	public static bool AreLocationsOnSameGridSquare ( Vector3 loc1, Vector3 loc2 )
	{
		Vector2 pos1 = TileSelector.GetGridPositionFromPosition(loc1);
		Vector2 pos2 = TileSelector.GetGridPositionFromPosition(loc2);
		
		if ( (int) pos1.x == (int) pos2.x && (int) pos1.y == (int) pos2.y ) {
			return true ; // success!
		}
		return false;
	}
	
	public static bool IsWalledBetween ( Vector3 loc1, Vector3 loc2 )
	{
		Vector2 pos1 = TileSelector.GetGridPositionFromPosition(loc1);
		Vector2 pos2 = TileSelector.GetGridPositionFromPosition(loc2);
		return Singleton.HasWall ( (int)pos1.x, (int)pos1.y, (int)pos2.x, (int)pos2.y );
	}

	/// <summary>
	/// Returns 0 for positions outside the grid.
	/// </summary>
	public static float HeightOfSquare(Vector3 location)
	{
		Vector2 tilePos = TileSelector.GetGridPositionFromPosition(location);
		GridSquare square;
		float result = 0;
		if ( Singleton.TryGetSquare((int)tilePos.x, (int)tilePos.y, out square)) {
			result = square.Height;
		}
		return result;
	}

	/// <summary>
	/// Rounds to the nearest cell. For example, with offset 0, invGridSpacing 0.5 and centre 10, a
	/// world x of 6.4 gives 3.2, which rounds to 3, so the cell is 13.
	/// </summary>
	public static Vector2 GetGridPositionFromPosition ( ref Vector3 inpos )
    {
		Vector2 q ;
		q.x = Mathf.Round( ( inpos.x - Singleton._offsetX ) * Globals.invGridSpacing) + Singleton._centerX ;
		q.y = Mathf.Round( ( inpos.z - Singleton._offsetY ) * Globals.invGridSpacing) + Singleton._centerY ; 
		return q ;
	}
	
	/// <summary>
	/// Casts up to 1000 units against the terrain mask. On a miss, hitPos is the zero vector.
	/// </summary>
	public static bool MouseOnTerrainPosition ( out Vector3 hitPos )
	{
		RaycastHit hit = new RaycastHit();
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		LayerMask mask = Globals.TerrainMask;
		if ( Physics.Raycast ( ray, out hit, 1000f, (int)mask ) ) {
			hitPos = hit.point ;
			return true ;
		}
		
		hitPos = new Vector3(0,0,0);
		return false;
	}
	/// <summary>
	/// radius is added, squared, to the range limits in the queries above. RemoveObject invokes
	/// OnRemoval once and then clears it.
	/// </summary>
	public class SphereObject {
		public delegate void RemovedNotification();
		public GameObject gameObject;
		public float radius;
		public RemovedNotification OnRemoval;
		public SphereObject() {}

		public ActionBase GetActions () 
		{
			if ( gameObject != null ) {
				return gameObject.GetComponent<ActionBase>();
			}
			return null ;
		}
	}
}

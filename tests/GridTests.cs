/*
 * Tests the board grid and what is built on it. Each test lays out its own scene with the small
 * builders below (Board, Building, Door, Survivor, Can and others), then steps frames through Run
 * or UnityHost.RunUntil. Since GameTest resets every static first, GridManager's Singleton and
 * lists start empty, and the board made here becomes the grid that all later calls read. On a
 * default 20x20 board squares are 1.5 units wide, and square (i, j) has its centre at ((i - 10) *
 * 1.5, (j - 10) * 1.5), so world (3, 0, 0) is square (12, 10); most worked numbers below use this.
 * The input, camera and GUI tests set Input state directly and read back what GUI drew.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Algorithm;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests share GridManager's statics, so they rely on GameTest's assembly attribute that turns
/// off parallel runs.
/// </summary>
public class GridTests : GameTest
{
    // A square board of size x size tiles, made as a scene makes it: the fields set before Awake.
    static TileSelector Board(int size = 20)
    {
        var go = new GameObject("Board");
        // The board is made inactive, so TileSelector's Awake runs only on activation, after the
        // sizes are set.
        go.SetActive(false);
        var selector = go.AddComponent<TileSelector>();
        selector.gameBoardSizeX = selector.gameBoardSizeY = size;
        go.SetActive(true);
        return selector;
    }

    /// <summary>
    /// The test runs a frame before reading GridManager's lists, so the new object has started by
    /// then.
    /// </summary>
    static GameObject OnGrid(string name, Globals.TargetType type, Vector3 position, float radius = 0.5f)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var gridObject = go.AddComponent<GridObject>();
        gridObject.ObjectType = type;
        gridObject.sizeRadius = radius;
        return go;
    }

    static void Block(float x, float z, float height = 1f)
    {
        // Blocks the square under (x, z) to the given height; Block(0, 6, 1.5f), for example,
        // blocks square (10, 14).
        GridManager.Singleton.BlockLocation(new ActionBase.BlockedLocation(new Vector3(x, 0, z), height), false);
    }

    // A prefab: an object under an inactive holder, so it never runs but clones come up active.
    static GameObject Prefab(string name)
    {
        var holder = new GameObject("Prefabs");
        // Because the holder is inactive, the child never wakes, while its own activeSelf stays
        // true; clones made from it come up active.
        holder.SetActive(false);
        var go = new GameObject(name);
        go.transform.parent = holder.transform;
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        // The position is set in world space, whatever the parent's position is.
        go.transform.position = position;
        return go;
    }

    // A building as a scene holds it: grid object, actions and placement of the given size.
    static GameObject Building(GameObject go, Vector2 size)
    {
        var gridObject = go.AddComponent<GridObject>();
        gridObject.ObjectType = Globals.TargetType.Building;
        gridObject.sizeRadius = 2f;
        go.AddComponent<BuildingActions>();
        // buildingSize counts squares: (3, 2) covers three squares in x and two in z, as the
        // placed-building test counts.
        go.AddComponent<PlacementBase>().buildingSize = size;
        return go;
    }

    // A door whose outside spot is at outside and whose inside spot lies one square further in z.
    static BuildingDoor Door(GameObject building, Vector3 outside)
    {
        var door = Child(building, "Door", outside).AddComponent<BuildingDoor>();
        door.door = Child(door.gameObject, "Leaf", outside);
        door.outSideDoorLocation = Child(door.gameObject, "Outside", outside);
        // The inside spot is 1.5 units along +z, one square in; POIDoor reports it as
        // ReferencePosition.
        door.walkToLocation.Add(Child(door.gameObject, "Inside", outside + new Vector3(0, 0, 1.5f)));
        door.closedDoor = Child(door.gameObject, "Closed", outside).transform;
        door.enterDoor = Child(door.gameObject, "Enter", outside).transform;
        // The enter and exit turns face opposite ways; the door-visit test compares the leaf's
        // rotation with them to see it open inward and then outward.
        door.enterDoor.rotation = Quaternion.Euler(0, 90, 0);
        door.exitDoor = Child(door.gameObject, "Exit", outside).transform;
        door.exitDoor.rotation = Quaternion.Euler(0, -90, 0);
        return door;
    }

    static int WallSquares()
    {
        // Counts every square flagged IsWall, which is how the tests measure what blocks, markers
        // and buildings hold.
        return GridManager.Singleton.grid.Cast<GridSquare>().Count(s => s.IsWall);
    }

    [Fact]
    public void BoardConvertsBothWaysBlocksTilesAndTakesTerrainHeight()
    {
        var ground = new GameObject("Terrain");
        // A terrain at height 2 gives grid positions a y of 2, as the expected world position
        // shows.
        ground.transform.position = new Vector3(0, 2, 0);
        ground.AddComponent<Terrain>();
        ground.AddComponent<TerrainBinder>();
        var board = new GameObject("Board");
        board.SetActive(false);
        var selector = board.AddComponent<TileSelector>();
        selector.gameBoardSizeX = 20;
        selector.gameBoardSizeY = 16;
        selector.moveBoard = new Vector2(1, 0);
        // moveBoard and Offset shift x only: for square 4 this gives (4 - 11) * 1.5 + 0.75 =
        // -9.75, where 11 is half of 20 plus moveBoard's 1. In z the centre is half of 16, so row
        // 7 lies at -1.5.
        selector.Offset = new Vector2(0.75f, 0);
        var tiles = board.AddComponent<Tiles>();
        tiles.Columns = 20;
        tiles.Rows = 16;
        // The blocked square's position follows the same rule: (13 - 11) * 1.5 + 0.75 = 3.75 and
        // (6 - 8) * 1.5 = -3.
        tiles.blockedSquare.Add(new Tiles.Square(13, 6) { position = new Vector3(3.75f, 0, -3) });
        board.SetActive(true);
        Run(1);

        Assert.Same(selector, GridManager.TileSelector);
        Assert.Equal(20, GridManager.Singleton.grid.GetLength(0));
        Assert.Equal(16, GridManager.Singleton.grid.GetLength(1));
        Vector3 world = GridManager.GridPositionToWorldPosition(4, 7);
        Assert.Equal(new Vector3((4 - 11) * 1.5f + 0.75f, 2, (7 - 8) * 1.5f), world);
        // Moving 0.6 in x and z stays inside the square's 0.75 half-width, so the position
        // converts back to (4, 7).
        Assert.Equal(new Vector2(4, 7), TileSelector.GetGridPositionFromPosition(world + new Vector3(0.6f, 0, -0.6f)));
        Assert.True(GridManager.Singleton.IsLocationBlocked(13, 6));
        Assert.False(GridManager.IsLocationBlocked(world));
    }

    [Fact]
    public void TilesWithoutSelectorCreateTheBoardGrid()
    {
        // With no TileSelector, Tiles alone makes the grid from Columns and Rows.
        var tiles = new GameObject("Tiles").AddComponent<Tiles>();
        tiles.Columns = 8;
        tiles.Rows = 6;
        tiles.blockedSquare.Add(new Tiles.Square(5, 3) { position = new Vector3(1.5f, 0, 0) });
        Run(1);

        Assert.Equal(8, GridManager.Singleton.grid.GetLength(0));
        Assert.Equal(6, GridManager.Singleton.grid.GetLength(1));
        Assert.True(GridManager.Singleton.IsLocationBlocked(5, 3));
        // The blocked square is the only square flagged as a wall.
        Assert.Equal(1, WallSquares());
    }

    [Fact]
    public void GridObjectsJoinTheirListsAndAreFoundByRange()
    {
        Board();
        var zombie = OnGrid("Zombie", Globals.TargetType.Zombie, Vector3.zero);
        var near = OnGrid("Near", Globals.TargetType.Human, new Vector3(3, 0, 0));
        // Far sits 9 units from the zombie and has a radius of 2.
        var far = OnGrid("Far", Globals.TargetType.Human, new Vector3(9, 0, 0), 2f);
        var house = OnGrid("House", Globals.TargetType.Building, new Vector3(0, 0, 9));
        var actions = house.AddComponent<BuildingActions>();
        actions.attackLocations.Add(new ActionBase.AttackLocation(actions, new Vector3(0, 0, 6)));
        var wall = OnGrid("Wall", Globals.TargetType.Wall, new Vector3(-6, 0, 0));
        Run(1);

        var targets = new BetterList<GridManager.SphereObject>();
        // The mask ORs two type flags; only near, far and the house match, and they come back in
        // that order.
        GridManager.BetterTargets((int)(Globals.TargetType.Human | Globals.TargetType.Building), targets);
        Assert.Equal(new[] { near, far, house }, targets.Select(s => s.gameObject));
        Assert.Equal(Globals.TargetType.Building, actions.TargetEnumType);
        // Near is 3 away: it is found within 4 but not within 2.
        Assert.Same(near, GridManager.FindClosestInRange(GridManager.Human, zombie, 4).gameObject);
        Assert.Null(GridManager.FindClosestInRange(GridManager.Human, zombie, 2));
        // Far, 9 away, falls outside range 8 but inside 8.8.
        Assert.Equal(1, GridManager.FindAllInRange(GridManager.Human, zombie, 8f).size);
        Assert.Equal(2, GridManager.FindAllInRange(GridManager.Human, zombie, 8.8f).size);
        Assert.True(GridManager.IsObjectInRange(GridManager.Human, zombie, far, 8.8f));
        Assert.False(GridManager.IsObjectInRange(GridManager.Human, zombie, far, 8f));
        // The house counts from its free attack spot at distance 6, not from its centre at 9.
        Assert.Same(house, GridManager.FindClosestInRangeFree(GridManager.Buildings, zombie, 6.5f).gameObject);
        // Without the free-spot variant, the house counts from its centre at 9, which is out of
        // range 6.5.
        Assert.Null(GridManager.FindClosestInRange(GridManager.Buildings, zombie, 6.5f));

        bool removed = false;
        // The first Human entry is near; switching it off at the next line fires OnRemoval.
        GridManager.Human[0].OnRemoval = () => removed = true;
        near.SetActive(false);
        // Disabling only the GridObject component also takes the wall off its list.
        wall.GetComponent<GridObject>().enabled = false;
        Assert.True(removed);
        Assert.Equal(new[] { far }, GridManager.Human.Select(s => s.gameObject));
        Assert.Equal(0, GridManager.Walls.size);
        // Switched on again, as a pool does, they are back on their lists.
        near.SetActive(true);
        wall.GetComponent<GridObject>().enabled = true;
        // Re-added objects go to the end of the list, so near now follows far.
        Assert.Equal(new[] { far, near }, GridManager.Human.Select(s => s.gameObject));
        Assert.Equal(1, GridManager.Walls.size);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void SquaresTrackBlocksOccupantsWallsSightAndLight()
    {
        Board();
        var grid = GridManager.Singleton;
        var unit = new GameObject("Unit");
        var changes = new List<GridSquare.GridChange>();
        // Square (12, 10) is world (3, 0, 0); the handler checks which object changed and records
        // each change.
        grid.grid[12, 10].OnModified += (square, changed, change) => { Assert.Same(unit, changed); changes.Add(change); };
        grid.AddGameObjectToLocation(new Vector3(3, 0, 0), unit);
        // (3.2, 0, 0.2) lies in the same square, so the second add raises no new change and the
        // occupant count stays 1.
        grid.AddGameObjectToLocation(new Vector3(3.2f, 0, 0.2f), unit);
        Assert.True(GridManager.IsLocationOccupied(new Vector3(3, 0, 0)));
        Assert.Equal(1, grid.grid[12, 10].Occupants);
        grid.RemoveGameObjectFromGrid(unit);
        Assert.False(grid.IsLocationOccupied(12, 10));
        Assert.Equal(new[] { GridSquare.GridChange.Added, GridSquare.GridChange.Removed }, changes);

        // (-3, 0, 0) is square (8, 10).
        var blocked = new ActionBase.BlockedLocation(new Vector3(-3, 0, 0), 2f);
        grid.BlockLocation(blocked, false);
        Assert.True(grid.IsLocationBlocked(8, 10));
        Assert.Equal(2f, GridManager.HeightOfSquare(new Vector3(-3, 0, 0)));
        // The line from (-6, -1.5) to (0, 1.5) passes through (-3, 0), the blocked square; the
        // line along z = 3 misses it.
        Assert.True(GridManager.IsLineBlocked(new Vector3(-6, 0, -1.5f), new Vector3(0, 0, 1.5f)));
        Assert.False(GridManager.IsLineBlocked(new Vector3(-6, 0, 3), new Vector3(0, 0, 3)));
        grid.UnBlockLocation(blocked);
        Assert.False(grid.IsLocationBlocked(8, 10));
        // Indexes off the 20x20 board, such as (20, 10), (0, -1) and (-1, 0), count as blocked and
        // occupied.
        Assert.True(grid.IsLocationBlocked(20, 10) && grid.IsLocationBlocked(0, -1) && grid.IsLocationOccupied(-1, 0));

        var wall = new GameObject("Fence");
        // (0, 0, 3) and (0, 0, 4.5) are squares (10, 12) and (10, 13). The wall sits on the link
        // between them and closes it, while the link from (10, 12) to (11, 12) stays open.
        Assert.True(grid.PlaceWall(new Vector3(0, 0, 3), new Vector3(0, 0, 4.5f), wall));
        Assert.True(GridManager.IsWalledBetween(new Vector3(0, 0, 4.5f), new Vector3(0, 0, 3)));
        Assert.False(grid.grid[10, 12].LinkPassable(grid.grid[10, 13]));
        Assert.True(grid.grid[10, 12].LinkPassable(grid.grid[11, 12]));
        grid.RemoveWall(new Vector3(0, 0, 3), wall);
        Assert.False(GridManager.IsWalledBetween(new Vector3(0, 0, 4.5f), new Vector3(0, 0, 3)));
        // After RemoveWall the link is open again, checked here from the other side.
        Assert.True(grid.grid[10, 13].LinkPassable(grid.grid[10, 12]));

        // The sight line rises evenly from height 0 to 4: halfway it is at 2, over a block of 1.5.
        Block(0, 6, 1.5f);
        // The block at (0, 6) is square (10, 14), right at the midpoint of this line.
        Assert.True(GridManager.LineOfSight(new Vector3(-6, 0, 6), new Vector3(6, 0, 6), 0, 4));
        Block(0, 7.5f, 2.5f);
        // A block of 2.5 rises above the line's height of 2 at the midpoint, so sight is blocked.
        Assert.False(GridManager.LineOfSight(new Vector3(-6, 0, 7.5f), new Vector3(6, 0, 7.5f), 0, 4));

        Vector3 centre = Vector3.zero;
        // Lights the 3x3 block of 9 squares around (10, 10) fully.
        GridManager.LightSquares(ref centre, 2, 1, 0, 1);
        Assert.Equal(1f, GridManager.LightOfSquare(ref centre));
        Assert.Equal(9, grid.grid.Cast<GridSquare>().Count(s => s.light == 1f));
        GridManager.DimAllLightSquares(0.5f);
        Assert.Equal(0.5f, grid.grid[11, 11].light);
        GridManager.DimAllLightSquares(0.5f);
        // A square that was lit stops dimming at ExploredMinimumLight; (12, 12) was never lit and
        // stays at 0.
        Assert.Equal(GridManager.ExploredMinimumLight, grid.grid[11, 11].light);
        Assert.Equal(0f, grid.grid[12, 12].light);
    }

    [Fact]
    public void PathsGoRoundBlocksAndWallsOnBothSearches()
    {
        Board();
        var grid = GridManager.Singleton;
        // The wall row spans x indexes 8 to 12 at z index 10, between the start square (10, 8) and
        // the goal square (10, 12).
        for (int x = 8; x <= 12; x++)
            grid.grid[x, 10].IsWall = true;
        var fence = new GameObject("Fence");
        // This overload takes grid indexes. It puts a fence on the link between (13, 10) and (13,
        // 11), just past the right end of the row.
        grid.PlaceWall(new Vector2(13, 10), new Vector2(13, 11), fence);
        Vector3 from = new Vector3(0, 0, -3), to = new Vector3(0, 0, 3);

        var path = grid.FindPath(from, to, true, false).ToList();
        // The path starts on the start's square and ends on the goal's square.
        Assert.Equal(new Vector2(10, 8), path[0].pos);
        Assert.Equal(new Vector2(10, 12), path.Last().pos);
        Assert.DoesNotContain(path, s => s.IsWall);
        // The fence closes the way round the right end of the row, so the path goes round the left.
        Assert.Contains(path, s => s.pos == new Vector2(7, 10));
        // The way round the left end takes nine squares.
        Assert.Equal(9, path.Count);
        // With the third argument false, the path takes the right-hand way, through (13, 10).
        Assert.Contains(grid.FindPath(from, to, false, false), s => s.pos == new Vector2(13, 10));
        // (0, 0, 0) is square (10, 10), one of the wall squares, so no path exists.
        Assert.Null(grid.FindPath(from, new Vector3(0, 0, 0), true, false));
        // A wall reaching off the map is refused.
        Assert.False(grid.PlaceWall(new Vector2(-1, 10), new Vector2(0, 10), fence));

        var first = grid.SearchPath(from, to, true, false);
        var second = grid.SearchPath(to, new Vector3(-6, 0, -3), true, false);
        // Both searches go to the worker thread; the first is complete by the time the second is.
        Assert.True(SpinUntil(() => second.completed));
        Assert.True(first.completed);
        IEnumerable<GridSquare> threaded;
        Assert.True(grid.SearchCompleted(first, out threaded));
        // The threaded search gives the same squares as the synchronous FindPath.
        Assert.Equal(path, threaded);
        Assert.True(grid.SearchCompleted(second, out threaded));
        // (-6, 0, -3) is square (6, 8).
        Assert.Equal(new Vector2(6, 8), threaded.Last().pos);
        // For a goal on a wall square, SearchPath returns null at once, with no search queued.
        Assert.Null(grid.SearchPath(from, new Vector3(0, 0, 0), true, false));

        // A finished search is handed out once; the recycled object is not complete until searched.
        grid._searchWorker.Active = false;
        var again = grid.SearchPath(from, to, true, false);
        // The search object already handed out is reused for the new request.
        Assert.Same(first, again);
        Assert.False(grid.SearchCompleted(again, out threaded));
    }

    static bool SpinUntil(System.Func<bool> condition)
    {
        // Waits up to five seconds for the worker and returns false on timeout, which fails the
        // assertion.
        return System.Threading.SpinWait.SpinUntil(condition, 5000);
    }

    [Fact]
    public void FunnelTurnsPortalsIntoCornersEndingAtTheGoal()
    {
        // Portals (left, right) of the squares a path crosses going +x to (3,0), then +z to (3,3).
        var portals = new BetterList<Vector3>();
        portals.AddRange(new[] {
            new Vector3(2.25f, 0, 0.75f), new Vector3(2.25f, 0, -0.75f),
            new Vector3(2.25f, 0, 0.75f), new Vector3(3.75f, 0, 0.75f),
            new Vector3(2.25f, 0, 2.25f), new Vector3(3.75f, 0, 2.25f) });
        var corners = new BetterList<Vector3>();
        JEFunnelCalculator.Funnel(portals, Vector3.zero, new Vector3(3, 0, 3), corners);
        // Corners can repeat a point, so they are compared after Distinct.
        Assert.Equal(new[] { new Vector3(2.25f, 0, 0.75f), new Vector3(3, 0, 3) }, corners.Distinct().ToArray());
        Assert.Equal(new Vector3(3, 0, 3), corners[corners.size - 1]);
        // Funnel leaves the portal list as it was given, all six points.
        Assert.Equal(6, portals.size);
    }

    [Fact]
    public void PatrolPathsHoldTheirNodesAndFreeAlternatives()
    {
        Board();
        var first = new GameObject("Node 1").AddComponent<SearchPathNode>();
        var second = new GameObject("Node 2");
        second.transform.position = new Vector3(6, 0, 0);
        var patrol = new GameObject("Patrol").AddComponent<SearchPath>();
        patrol.pathObjects = new[] { first.gameObject, second };
        patrol.behaviour = FollowSearchPath.Behaviour.Patrol;
        var circle = new GameObject("Circle").AddComponent<SearchPath>();
        circle.pathObjects = new[] { second, first.gameObject };
        circle.behaviour = FollowSearchPath.Behaviour.Circle;
        // (11, 10) lies next to the first node's square (10, 10) and is made a wall.
        GridManager.Singleton.grid[11, 10].IsWall = true;
        Run(2);

        // Running SearchPath gave the second object a SearchPathNode of its own.
        var secondNode = second.GetComponent<SearchPathNode>();
        Assert.Equal(new[] { first, secondNode }, patrol.path.pathPositions);
        Assert.Equal(16, secondNode.alternatives.Count);
        // The first node has one alternative fewer than the second: the wall square (11, 10)
        // beside it is left out.
        Assert.Equal(15, first.alternatives.Count);
        // A node's first alternative is its own square.
        Assert.Equal(new Vector2(10, 10), first.alternatives[0].pos);
        patrol.path.cPos = 1;
        // A patrol at its last node reverses its list and keeps cPos at 1, which now points back
        // at the first node.
        patrol.path.PathCompleted();
        Assert.Equal(new[] { secondNode, first }, patrol.path.pathPositions);
        Assert.Equal(1, patrol.path.cPos);
        circle.path.cPos = 1;
        // A circle wraps from its last node back to index 0.
        circle.path.PathCompleted();
        Assert.Equal(0, circle.path.cPos);

        Assert.Equal(Vector3.zero, first.GetBestFreeLocation());
        GridManager.Singleton.AddGameObjectToLocation(Vector3.zero, new GameObject("Sitter"));
        Vector3 free = first.GetBestFreeLocation();
        // With its own square taken, the node returns a neighbouring free square, 1.5 units away.
        Assert.Equal(1.5f, Vector3.Distance(free, Vector3.zero), 3);
        Assert.False(GridManager.IsLocationBlocked(free) || GridManager.IsLocationOccupied(free));
    }

    [Fact]
    public void PlacedBuildingBlocksItsSquaresAndGetsSpotsDoorAndScripts()
    {
        Board();
        var house = new GameObject("House");
        house.SetActive(false);
        // This position snaps to square (10, 10).
        house.transform.position = new Vector3(0.4f, 0, -0.3f);
        Building(house, new Vector2(3, 2));
        Door(house, new Vector3(1.5f, 0, 0));
        var lamp = Child(house, "Lamp", Vector3.zero);
        lamp.SetActive(false);
        var script = lamp.AddComponent<BuildingConstruction>();
        script.enabled = false;
        // The lamp and its script start switched off; placing the building turns both on.
        house.GetComponent<PlacementBase>().scriptsToActivate.Add(script);
        house.SetActive(true);
        Run(1);

        var actions = house.GetComponent<BuildingActions>();
        // A 3x2 footprint from the snapped square (10,10), less the door's square (11,10).
        Assert.Equal(5, actions.blockedLocations.Count);
        Assert.Equal(5, WallSquares());
        Assert.True(GridManager.Singleton.IsLocationBlocked(12, 11));
        // The door's square (11, 10) stays open.
        Assert.False(GridManager.Singleton.IsLocationBlocked(11, 10));
        // The ring of squares round the footprint.
        Assert.Equal(14, actions.attackLocations.Count);
        // The corner square (9, 9) of the ring holds a single attack spot.
        Assert.Single(GridManager.Singleton.grid[9, 9].sharedAttackLocations);
        Assert.Empty(GridManager.Singleton.grid[11, 10].sharedAttackLocations);
        var door = Assert.IsType<POIDoor>(Assert.Single(actions.poiLocations));
        Assert.Equal(new Vector3(1.5f, 0, 0), door.Position);
        // ReferencePosition is the door's inside spot, 1.5 further along z.
        Assert.Equal(new Vector3(1.5f, 0, 1.5f), door.ReferencePosition);
        Assert.True(lamp.activeSelf && script.enabled);
        Assert.Same(house, GridManager.Buildings[0].gameObject);
    }

    [Fact]
    public void MarkersPlaceTheWholeAreaTheyOutline()
    {
        Board();
        var shed = new GameObject("Shed");
        shed.SetActive(false);
        // A zero buildingSize leaves the markers to give the area.
        Building(shed, Vector2.zero);
        var markers = shed.AddComponent<PlacementByObjects>();
        // A diamond whose first corner is its lowest point in z.
        markers.positions = new[] {
            Child(shed, "South", new Vector3(0.75f, 0, -6)), Child(shed, "East", new Vector3(6.75f, 0, 0)),
            Child(shed, "North", new Vector3(0.75f, 0, 6)), Child(shed, "West", new Vector3(-5.25f, 0, 0)) };
        shed.SetActive(true);
        Run(1);

        // Squares strictly inside |x - 0.75| + |z| < 6: 32, the southern tip at z = -4.5 among them.
        Assert.Equal(32, WallSquares());
        // For (1.5, -4.5), |1.5 - 0.75| + 4.5 = 5.25 < 6, so the square is inside.
        Assert.True(GridManager.IsLocationBlocked(new Vector3(1.5f, 0, -4.5f)));
        // For (0, -6), 0.75 + 6 > 6, so the square lies outside the diamond.
        Assert.False(GridManager.IsLocationBlocked(new Vector3(0, 0, -6)));
        // With no attack type set, the placement holds one Normal entry.
        Assert.Equal(new[] { ActionBase.AttackLocation.RequireAttackType.Normal }, shed.GetComponent<PlacementBase>().attackType);

        // A single marker, edges included, places its own square.
        var post = new GameObject("Post");
        post.SetActive(false);
        Building(post, Vector2.zero);
        var spot = post.AddComponent<PlacementByObjects>();
        // With insideOnly false, squares on the outline count too; a single marker outlines only
        // its own square.
        spot.insideOnly = false;
        spot.positions = new[] { Child(post, "Spot", new Vector3(-6, 0, 6)) };
        post.SetActive(true);
        Run(1);
        // That is one more than the diamond's 32.
        Assert.Equal(33, WallSquares());
        Assert.True(GridManager.IsLocationBlocked(new Vector3(-6, 0, 6)));
    }

    [Fact]
    public void RotatedBuildingKeepsItsAttackSpotsApart()
    {
        Board();
        var house = Building(new GameObject("House"), new Vector2(3, 2));
        var squares = new List<Vector3> { new Vector3(3, 0, 3), new Vector3(4.5f, 0, 3) };
        var offsets = new List<Vector3> { new Vector3(2, 0, 1), new Vector3(-1, 0, 0) };
        // Places the building straight from the given squares and offsets.
        ObjectPlacer.BlockAndPlaceBuilding(house, squares, offsets, true, new Vector2(3, 2), 2f, false);

        var actions = house.GetComponent<BuildingActions>();
        Assert.Equal(2, actions.blockedLocations.Count);
        Assert.Equal(new[] { new Vector3(4.5f, 0, -3), new Vector3(3, 0, 1.5f) }, actions.attackLocations.Select(a => a.Position));
        // The call empties the squares list, so a list passed in is used up.
        Assert.Empty(squares);
    }

    [Fact]
    public void WallRecordsItsSquaresAndFreesThemWhenDisabled()
    {
        Board();
        var fence = new GameObject("Fence");
        fence.SetActive(false);
        fence.AddComponent<GridObjectWall>().ObjectType = Globals.TargetType.Wall;
        var actions = fence.AddComponent<BuildingActions>();
        // A size of (3, 1) takes three squares along x, starting at (10, 10).
        fence.AddComponent<BuildingWallPlacement>().buildingSize = new Vector2(3, 1);
        fence.SetActive(true);
        Run(1);

        var wall = Assert.Single(fence.GetComponent<GridObjectWall>().Walls);
        Assert.Same(fence, wall.identifier);
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1.5f, 0, 0), new Vector3(3, 0, 0) }, wall.locations);
        // The middle square can be destroyed, and its link to the square above is closed.
        Assert.True(GridManager.Singleton.grid[11, 10].Destructable);
        Assert.False(GridManager.Singleton.grid[11, 10].LinkPassable(GridManager.Singleton.grid[11, 11]));
        // 12 is the 5x3 ring around the 3x1 wall, 15 squares, less the 3 the wall holds.
        Assert.Equal(12, actions.attackLocations.Count);
        Vector3 from = new Vector3(1.5f, 0, -3), to = new Vector3(1.5f, 0, 3);
        // From (11, 8) to (11, 12) the straight way takes 5 squares; the wall forces a detour of
        // 7.
        Assert.Equal(7, GridManager.Singleton.FindPath(from, to, true, false).Count());

        // Switching the wall off releases its squares, its links and its list entry.
        fence.SetActive(false);
        Assert.DoesNotContain(GridManager.Singleton.grid.Cast<GridSquare>(), s => s.Destructable || s.HasSquareWall);
        Assert.Equal(5, GridManager.Singleton.FindPath(from, to, true, false).Count());
        Assert.Equal(0, GridManager.Walls.size);
    }

    [Fact]
    public void BuildingsOfferSpotsAndDoorsUpgradeAndFallIntoRubble()
    {
        Board();
        var hut = new GameObject("Hut");
        hut.SetActive(false);
        Building(hut, new Vector2(2, 2));
        Door(hut, new Vector3(1.5f, 0, 0));
        var tower = Building(Prefab("Tower"), new Vector2(2, 2));
        var towerActions = tower.GetComponent<BuildingActions>();
        // Rubble and dust are prefabs; their clones are found by the "(Clone)" suffix.
        towerActions.replaceBuildingOnDestroy = Prefab("Rubble");
        towerActions.destroyedEffect = Prefab("Dust");
        var part = Child(tower, "Walls", Vector3.zero).AddComponent<BuildingPart>();
        part.intact.Add(Child(part.gameObject, "Whole", Vector3.zero));
        part.destroyed.Add(Child(part.gameObject, "Broken", Vector3.zero));
        // The broken look starts hidden, and death swaps it with the whole one.
        part.destroyed[0].SetActive(false);
        hut.GetComponent<BuildingActions>().upgradeToObject = tower;
        hut.SetActive(true);
        Run(1);

        var actions = hut.GetComponent<BuildingActions>();
        ActionBase.AttackLocation spot;
        // Seen from (-6, 0, 0.5), the closest free spot is (-1.5, 0, 0), square (9, 10), left of
        // the hut.
        Assert.True(actions.FindClosestAttackSpace(new Vector3(-6, 0, 0.5f), out spot));
        Assert.Equal(new Vector3(-1.5f, 0, 0), spot.Position);
        // Occupying that spot moves the choice to the next one, (9, 11).
        GridManager.Singleton.AddGameObjectToLocation(spot.Position, new GameObject("Zombie"));
        Assert.True(actions.FindClosestAttackSpace(new Vector3(-6, 0, 0.5f), out spot));
        Assert.Equal(new Vector3(-1.5f, 0, 1.5f), spot.Position);
        ActionBase.POILocation door;
        Assert.True(actions.FindClosestPOIOfType(Vector3.zero, Globals.POIType.Door, out door));
        Assert.False(actions.FindClosestPOIOfType(Vector3.zero, Globals.POIType.Ammo, out door));

        // A left click on a building with upgradeToObject replaces it with a clone of that object
        // and hides the original.
        Assert.True(actions.OnLeftClick());
        Run(1);
        Assert.False(hut.activeSelf);
        var built = Object.FindObjectsOfType<BuildingActions>().Single(b => b.name == "Tower(Clone)");
        Assert.Equal(new[] { built.gameObject }, GridManager.Buildings.Select(s => s.gameObject));
        // The tower's 2x2 footprint has no door, so it holds all 4 squares; the hut's squares are
        // released.
        Assert.Equal(4, WallSquares());
        Assert.Equal(4, built.blockedLocations.Count);

        built.OnDeath(5f);
        // Death releases every square, spawns rubble and dust, swaps the part's looks and takes
        // the building off its list.
        Assert.Equal(0, WallSquares());
        Assert.NotNull(GameObject.Find("Rubble(Clone)"));
        Assert.NotNull(GameObject.Find("Dust(Clone)"));
        Assert.False(built.transform.Find("Walls/Whole").gameObject.activeSelf);
        Assert.True(built.transform.Find("Walls/Broken").gameObject.activeSelf);
        Assert.False(built.gameObject.activeSelf);
        Assert.Equal(0, GridManager.Buildings.size);
    }

    static void Ground()
    {
        var ground = new GameObject("Terrain");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // The box's top lies at y = 0, since its centre sits at -0.5 and it is 1 high; this gives
        // a ground for mouse positions to hit.
        ground.AddComponent<BoxCollider>().size = new Vector3(300, 1, 300);
        ground.AddComponent<TerrainBinder>();
    }

    // Looks straight down on the board from 30 units up, +z at the top of the screen.
    static Camera TopCamera()
    {
        var go = new GameObject("Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 30, 0);
        // A pitch of 90 degrees points the camera straight down.
        go.transform.rotation = Quaternion.Euler(90, 0, 0);
        return go.AddComponent<Camera>();
    }

    static void MoveMouse(Vector3 screen)
    {
        // One frame runs after the move, so the game reads the new position.
        Input.mousePosition = screen;
        Run(1);
    }

    static void Click(Vector3 screen)
    {
        Input.mousePosition = screen;
        // The button is held for one frame and released in the next, so both the press and the
        // release are seen.
        Input.SetMouseButton(0, true);
        Run(1);
        Input.SetMouseButton(0, false);
        Run(1);
    }

    static Vector3 Light(Vector3 centre, float radius)
    {
        // Returns centre as LightSquares leaves it through ref.
        GridManager.LightSquares(ref centre, radius, 1, 0, 1);
        return centre;
    }

    [Fact]
    public void BuildMenuHoldsAPreviewAndPlacesItWhereItFits()
    {
        Board(40);
        Ground();
        var camera = TopCamera();
        // The board is lit around the origin, where the hut goes; later the squares under the menu
        // are lit the same way before a fit is expected there.
        Light(Vector3.zero, 10);
        // Blocking (-6, -3) makes the spot (-6, -6) unfit further down.
        Block(-6, -3);
        var hut = Building(Prefab("Hut"), new Vector2(3, 1));
        Child(hut, "Model", Vector3.zero).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        var builder = new GameObject("Builder");
        var placer = builder.AddComponent<ObjectPlacer>();
        placer.buildings = new[] { hut };
        placer.names = new[] { "Hut" };
        placer.selectShader = Shader.Find("Ghost");
        builder.AddComponent<BuildMenu>();
        Run(1);

        // Screen positions of the Close button and of the bar's Hut, Rotate and Cancel buttons.
        Vector3 close = new Vector3(40, 50), hutButton = new Vector3(50, 20), rotate = new Vector3(120, 20), cancel = new Vector3(190, 20);
        Click(close);
        Assert.False(GridManager.TileSelector.tilesActive);
        Click(close);
        // Close toggles the tiles: the first click hides them and the second shows them again.
        Assert.True(GridManager.TileSelector.tilesActive);
        Click(hutButton);
        Assert.True(placer.IsPlacing);
        Click(rotate);
        var preview = GameObject.Find("Hut(Clone)");
        var model = preview.GetComponentInChildren<MeshRenderer>();
        // While placing, the preview is drawn with the placer's selectShader.
        Assert.Equal("Ghost", model.sharedMaterial.shader.name);

        MoveMouse(camera.WorldToScreenPoint(new Vector3(3.3f, 0, 2.8f)));
        // (3.3, 2.8) snaps to the square centre (3, 3).
        Assert.Equal(new Vector3(3, 0, 3), preview.transform.position);
        Assert.Equal(placer.selectedColor, model.sharedMaterial.color);
        MoveMouse(camera.WorldToScreenPoint(new Vector3(-6, 0, -6)));
        // Turned along z, a hut at (-6, -6) would cover z = -6, -4.5 and -3, and (-6, -3) is
        // blocked.
        Assert.Equal(placer.notBuildableColor, model.sharedMaterial.color);
        MoveMouse(camera.WorldToScreenPoint(new Vector3(3, 0, 3)));
        Assert.Equal(placer.selectedColor, model.sharedMaterial.color);
        Click(camera.WorldToScreenPoint(new Vector3(3, 0, 3)));

        // Rotated, the 3x1 hut runs along z.
        Assert.False(placer.IsPlacing);
        // Three hut squares plus the earlier block make 4; the third hut square is (3, 0, 6).
        Assert.Equal(4, WallSquares());
        Assert.True(GridManager.IsLocationBlocked(new Vector3(3, 0, 6)));
        // After placing, the hut's material is set back to white and Diffuse.
        Assert.Equal(Color.white, model.sharedMaterial.color);
        Assert.Equal("Diffuse", model.sharedMaterial.shader.name);

        // A click over the menu does not reach the board under it, even where the hut would fit.
        Click(hutButton);
        MoveMouse(cancel);
        Vector3 underMenu;
        // Finds the ground position under the Cancel button.
        Assert.True(GridManager.MouseOnTerrainPosition(out underMenu));
        Light(underMenu, 5);
        MoveMouse(cancel + Vector3.right);
        // The placed hut is preview, so the other PlacementBase is the new preview.
        var second = GameObject.FindObjectsOfType<PlacementBase>().Single(p => p.gameObject != preview);
        // selectedColor shows that the hut would fit at this spot under the menu.
        Assert.Equal(placer.selectedColor, second.GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
        Click(cancel);
        Assert.False(placer.IsPlacing);
        Assert.Equal(4, WallSquares());
        // Cancel removes the new preview; only the placed hut keeps a PlacementBase.
        Assert.Single(GameObject.FindObjectsOfType<PlacementBase>());

        // Nor does a click on Close, above the bar: it only closes the menu.
        Click(hutButton);
        MoveMouse(close);
        Assert.True(GridManager.MouseOnTerrainPosition(out underMenu));
        Light(underMenu, 5);
        MoveMouse(close + Vector3.right);
        Click(close + Vector3.right);
        // The click only closes the menu and places nothing.
        Assert.False(GridManager.TileSelector.tilesActive);
        Assert.Equal(4, WallSquares());
    }

    // A survivor as its prefab holds it: clips, walker, actions and a body.
    static HumanActions Survivor(Vector3 position)
    {
        var go = new GameObject("Survivor");
        go.SetActive(false);
        go.transform.position = position;
        var animation = go.AddComponent<Animation>();
        foreach (string clip in new[] { "idle", "walk", "run", "breath", "fall", "open" })
            animation.AddClip(new AnimationClip { name = clip, length = 1, wrapMode = WrapMode.Loop }, clip);
        var walker = go.AddComponent<HumanBase>();
        // Each clip comes from the Animation, so the walker plays clips that the Animation holds.
        walker.idleClip = animation["idle"].clip;
        walker.walkClip = animation["walk"].clip;
        walker.runClip = animation["run"].clip;
        walker.outOfBreathClip = animation["breath"].clip;
        walker.fallClip = animation["fall"].clip;
        var actions = go.AddComponent<HumanActions>();
        // The survivor uses only Door points of interest.
        actions.interactsWithPOITypes = (int)Globals.POIType.Door;
        // The body is what a click hits; its ReferenceBase hands the click on to the survivor.
        var body = Child(go, "Body", position + Vector3.up);
        body.AddComponent<SphereCollider>();
        body.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Skin"));
        var reference = body.AddComponent<ReferenceBase>();
        // A click that hits the body goes to the survivor, which also holds the health.
        reference.actionHolder = reference.healthHolder = go;
        go.SetActive(true);
        return actions;
    }

    static GameObject ClickableBuilding(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        Building(go, new Vector2(2, 2));
        // The collider's centre is moved 0.75 in x and z, half a square, so clicks reach the
        // building over its 2x2 footprint.
        go.AddComponent<BoxCollider>().center = new Vector3(0.75f, 1, 0.75f);
        Child(go, "Model", position).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        return go;
    }

    [Fact]
    public void SelectorHighlightsUpgradesAndCommandsSurvivors()
    {
        Board(40);
        Ground();
        var camera = TopCamera();
        var shop = ClickableBuilding("Shop", new Vector3(-6, 0, 6));
        Door(shop, new Vector3(-4.5f, 0, 6)).openClip = new AnimationClip { name = "open" };
        shop.SetActive(true);
        var hut = ClickableBuilding("Hut", new Vector3(6, 0, 6));
        // Clicking the hut upgrades it into a clone of this tower.
        hut.GetComponent<BuildingActions>().upgradeToObject = Building(Prefab("Tower"), new Vector2(2, 2));
        hut.SetActive(true);
        var survivor = Survivor(new Vector3(-6, 0, -6));
        var selector = new GameObject("Builder");
        selector.AddComponent<ObjectPlacer>();
        selector.AddComponent<ObjectSelector>().hightlightShader = Shader.Find("Outline");
        Run(2);

        var shopModel = shop.GetComponentInChildren<MeshRenderer>();
        // A click on the shop selects it and outlines its model.
        Click(camera.WorldToScreenPoint(new Vector3(-5.5f, 2, 6.5f)));
        Assert.Equal("Outline", shopModel.sharedMaterial.shader.name);
        // The selected building's attack spots are marked on the tiles.
        Assert.True(GridManager.TileSelector.IsTileSelected(new Vector3(-7.5f, 0, 6)));
        Assert.False(GridManager.TileSelector.IsTileSelected(new Vector3(-6, 0, 6)));
        // A second click on the shop deselects it and restores Diffuse.
        Click(camera.WorldToScreenPoint(new Vector3(-5, 2, 6.5f)));
        Assert.Equal("Diffuse", shopModel.sharedMaterial.shader.name);

        Click(camera.WorldToScreenPoint(new Vector3(6.5f, 2, 6.5f)));
        Assert.False(hut.activeSelf);
        Assert.NotNull(GameObject.Find("Tower(Clone)"));

        var walker = survivor.GetComponent<HumanBase>();
        // The body sits 1 unit up, so the click hits it there.
        Click(camera.WorldToScreenPoint(new Vector3(-6, 1, -6)));
        Assert.Equal("Outline", survivor.GetComponentInChildren<MeshRenderer>().sharedMaterial.shader.name);
        // With the survivor selected, a click on open ground sends it walking there.
        Click(camera.WorldToScreenPoint(new Vector3(3, 0, -6)));
        Assert.True(walker.IsWalking);
        Assert.Equal(new Vector3(3, 0, -6), walker.GoalLocation);

        Click(camera.WorldToScreenPoint(new Vector3(-5.5f, 2, 6.5f)));
        // A click on a building with a door sends the selected survivor to the door's outside
        // spot.
        Assert.Equal(new Vector3(-4.5f, 0, 6), walker.GoalLocation);
        Assert.True(UnityHost.RunUntil(() => walker.POIController.POIStatus == Globals.POIStatus.Using, 1000));
        Assert.Same(survivor.gameObject, shop.GetComponent<BuildingActions>().poiLocations[0].User);
    }

    [Fact]
    public void SurvivorVisitsADoorThroughItsSteps()
    {
        Board(20);
        var shop = new GameObject("Shop");
        shop.SetActive(false);
        shop.transform.position = new Vector3(-6, 0, 6);
        Building(shop, new Vector2(2, 2));
        var door = Door(shop, new Vector3(-4.5f, 0, 6));
        door.openClip = new AnimationClip { name = "open" };
        shop.SetActive(true);
        // The survivor starts two squares south of the door's outside spot.
        var survivor = Survivor(new Vector3(-4.5f, 0, 3));
        Run(2);

        var walker = survivor.GetComponent<HumanBase>();
        var poi = (POIDoor)shop.GetComponent<BuildingActions>().poiLocations[0];
        Assert.True(survivor.GoToAndUsePOI(poi));
        var seen = new List<Globals.POIStatus>();
        bool inside = false, opened = false, closed = false, leaving = false;
        Assert.True(UnityHost.RunUntil(() =>
        {
            // Records each new status once, in the order the statuses appear.
            if (seen.Count == 0 || seen[seen.Count - 1] != walker.POIController.POIStatus)
                seen.Add(walker.POIController.POIStatus);
            inside |= Vector3.Distance(survivor.transform.position, poi.ReferencePosition) < 0.01f;
            opened |= Quaternion.Angle(door.door.transform.rotation, door.enterDoor.rotation) < 15;
            // closed counts only after inside and leaving only after closed, so together they show
            // the order open, in, close, open outward.
            closed |= inside && Quaternion.Angle(door.door.transform.rotation, door.closedDoor.rotation) < 5;
            leaving |= closed && Quaternion.Angle(door.door.transform.rotation, door.exitDoor.rotation) < 15;
            return seen.Count > 1 && walker.POIController.POIStatus == Globals.POIStatus.NotStarted;
        }, 3000));
        Assert.Equal(new[] { Globals.POIStatus.EnRoute, Globals.POIStatus.Using, Globals.POIStatus.Complete, Globals.POIStatus.NotStarted }, seen);
        // In: the door opens, the survivor walks to its inside spot, the door closes; out: it opens outward.
        Assert.True(inside && opened && closed && leaving);
        Assert.Null(poi.User);
        // The survivor ends on the door's outside square and occupies it.
        Assert.True(GridManager.AreLocationsOnSameGridSquare(survivor.transform.position, poi.Position));
        Assert.True(GridManager.IsLocationOccupied(poi.Position));
        Assert.Equal(0, UnityHost.Exceptions);
    }

    [Fact]
    public void RtsCameraZoomsInStepsPansAndDrags()
    {
        var go = new GameObject("Camera");
        go.SetActive(false);
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 20, -20);
        go.transform.rotation = Quaternion.Euler(45, 0, 0);
        go.AddComponent<Camera>();
        var rts = go.AddComponent<MouseRts>();
        // Zoom levels are distances from the focus point; level 1 starts at 20.
        rts.ZoomLevels = new[] { 10, 20, 30 };
        rts.currentZoomLevel = 1;
        go.SetActive(true);
        Run(1);
        Vector3 back = -go.transform.forward;
        Assert.Equal(0f, Vector3.Distance(back * 20, go.transform.position), 3);

        // A positive scroll moves to a lower level, here from 1 to 0.
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        Run(1);
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(0, rts.currentZoomLevel);
        Run(300);
        // The spring holds the new zoom step instead of pulling the camera back.
        Assert.Equal(0f, Vector3.Distance(back * 10, go.transform.position), 2);
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        Run(1);
        // Scrolling again stays at 0, the lowest level.
        Assert.Equal(0, rts.currentZoomLevel);

        Input.SetAxis("Mouse ScrollWheel", 0);
        Input.SetAxis("Horizontal", 1);
        Run(10);
        Input.SetAxis("Horizontal", 0);
        Run(300);
        // Ten frames of Horizontal input move the camera 10 along x.
        Assert.Equal(0f, Vector3.Distance(back * 10 + new Vector3(10, 0, 0), go.transform.position), 2);

        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", 1);
        Run(10);
        Input.SetAxis("Mouse X", 0);
        Run(300);
        // Each dragged frame moves DragSpeed (100) times the frame time (0.02) along the camera's right.
        Assert.Equal(0f, Vector3.Distance(back * 10 + new Vector3(30, 0, 0), go.transform.position), 2);
    }

    [Fact]
    public void EconomyIncomeCreditsAfterItsStepsAndTheGuiShowsAmounts()
    {
        TopCamera();
        var economy = new GameObject("Economy");
        economy.AddComponent<EconomyManager>();
        var gui = economy.AddComponent<EconomyGUI>();
        for (int i = 0; i < 3; i++)
        {
            // One entry per resource, three in all.
            gui.textSpaceBetween.Add(40);
            gui.resourceTextureSize.Add(new Vector2(16, 16));
            gui.resourceTextures.Add(new Texture());
        }
        var popup = new GameObject("Income");
        popup.SetActive(false);
        var income = popup.AddComponent<EconomyIncome>();
        // Income for each resource: 5, 0 and 2.
        income.amounts = new[] { 5, 0, 2 };
        income.text = "+5";
        income.fadeTimeAmount.Add(new Vector2(1, 0.4f));
        income.fadeTimeAmount.Add(new Vector2(0, 0.6f));
        income.sizeScales.AddRange(new[] { Vector2.one, Vector2.one });
        income.offsets.AddRange(new[] { Vector3.up, Vector3.up });
        popup.SetActive(true);
        Run(2);

        // The starting amounts are 100, 1 and 0, shown beside the income text.
        Assert.Equal(new[] { "100", "1", "0" }, Labels().Where(l => l != "+5"));
        Assert.Contains("+5", Labels());
        Run(52);
        // After the income is credited: 100 + 5 and 0 + 2, while resource 1 gets 0.
        Assert.Equal(new[] { "105", "1", "2" }, Labels());
        Run(60);
        // Later frames do not credit the same income again.
        Assert.Equal(new[] { 105, 1, 2 }, EconomyManager.Manager.resourceAmount);

        income = popup.AddComponent<EconomyIncome>();
        income.amounts = new[] { 0, 1, 0 };
        income.continuous = true;
        income.fadeTimeAmount.Add(new Vector2(1, 0.5f));
        income.sizeScales.Add(Vector2.one);
        income.offsets.Add(Vector3.zero);
        Run(60);
        // In 60 frames the continuous income credits 1 twice, so resource 1 goes from 1 to 3.
        Assert.Equal(new[] { 105, 3, 2 }, EconomyManager.Manager.resourceAmount);

        // Afford(2, 0) is false although 2 is held: a zero amount is refused.
        Assert.True(EconomyManager.Afford(0, 105) && !EconomyManager.Afford(0, 106) && !EconomyManager.Afford(2, 0));
        // A negative Add, a Deduct of more than is held and a negative Deduct all fail and leave
        // the amounts as they were.
        Assert.False(EconomyManager.Add(1, -1) || EconomyManager.Deduct(2, 3) || EconomyManager.Deduct(2, -1));
        Assert.True(EconomyManager.Deduct(0, 100) && EconomyManager.Add(2, 4));
        // 100 is taken off resource 0 and 4 added to resource 2.
        Assert.Equal(new[] { 5, 3, 6 }, EconomyManager.Manager.resourceAmount);
        // Unity calls OnGUI more than once a frame (layout, then repaint): the popup keeps to frame time.
        for (int i = 0; i < 40; i++)
        {
            Run(1);
            popup.SendMessage("OnGUI");
        }
        // The extra OnGUI calls over 40 frames bring only one more credit.
        Assert.Equal(new[] { 5, 4, 6 }, EconomyManager.Manager.resourceAmount);
    }

    static IEnumerable<string> Labels()
    {
        // Label texts in the order GUI drew them.
        return GUI.drawn.Where(d => d.kind == "Label").Select(d => d.text);
    }

    // A food can as its prefab holds it: a falling body, and the food inside, off until it lands.
    static GameThrowableFoodCan Can(Vector3 position)
    {
        var go = new GameObject("Can");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        var can = go.AddComponent<GameThrowableFoodCan>();
        // 25 tries cover the 5x5 squares around the landing point.
        can.maxTrySquares = 25;
        var food = Child(go, "Food", position);
        food.SetActive(false);
        var gridObject = food.AddComponent<GridObject>();
        gridObject.ObjectType = Globals.TargetType.Building;
        // The food is not put on the grid until it has been placed.
        gridObject.autoAddToGrid = false;
        food.AddComponent<BuildingActions>();
        var placement = food.AddComponent<PlacementBase>();
        placement.buildingSize = Vector2.one;
        placement.placeOnStartUp = false;
        placement.forcePlacement = false;
        can.onTouchGround = Trigger(go, "Landed");
        // The can switches on "Landed" when it lands and "Returned" when it cannot be placed.
        can.onFailedPlace = Trigger(go, "Returned");
        go.SetActive(true);
        return can;
    }

    // A trigger that switches on a marker object of that name.
    static OnTriggerInteraction Trigger(GameObject owner, string marker)
    {
        var flag = new GameObject(marker);
        flag.SetActive(false);
        var trigger = Child(owner, marker + " trigger", owner.transform.position).AddComponent<OnTriggerInteraction>();
        // The trigger switches on the marker, so GameObject.Find, which finds only active objects,
        // can find it.
        trigger.activate = new Object[] { flag };
        return trigger;
    }

    [Fact]
    public void FoodCanLandsOnTheNearestFreeSquareAndGoesBackToThePoolWhenEaten()
    {
        Board();
        Ground();
        // Everything within two squares of the landing point is taken but (-1, -2).
        for (int x = -2; x <= 2; x++)
            for (int z = -2; z <= 2; z++)
                if (x != -1 || z != -2)
                    Block(x * 1.5f, z * 1.5f);
        // Dropped from height 2 at (0.2, 0.1), inside square (10, 10).
        var can = Can(new Vector3(0.2f, 2, 0.1f));
        var body = can.GetComponent<Rigidbody>();
        // The body turns kinematic once the can has landed.
        Assert.True(UnityHost.RunUntil(() => body.isKinematic, 200));
        Assert.Equal(0, UnityHost.Exceptions);

        Assert.NotNull(GameObject.Find("Landed"));
        Assert.Null(GameObject.Find("Returned"));
        // Offset (-1, -2) from (10, 10) is world (-1.5, -3).
        Assert.Equal(new Vector3(-1.5f, 0, -3), TileSelector.SnapPositionToGridCenter(can.transform.position));
        // Each square of ring 1 was tried once, then ring 2 from the square beside its corner.
        Assert.Equal(new[] { "0, -1", "1, -1", "1, 0", "1, 1", "0, 1", "-1, 1", "-1, 0", "-1, -1", "-1, -2" },
            UnityHost.Log.Where(l => l.Contains("trying offset")).Select(l => l.Substring(l.IndexOf("offset: ") + 8)));
        // 24 blocks plus the food's square make 25.
        Assert.Equal(25, WallSquares());
        Assert.True(can.buildingAction.gameObject.activeSelf);
        Assert.Same(can.buildingAction.gameObject, GridManager.Buildings[0].gameObject);
        Assert.Single(can.buildingAction.blockedLocations);

        Run(1);
        can.buildingAction.OnDeath(1f);
        // Eating the food releases its square and sends the can and the food back to the pool.
        Assert.Equal(24, WallSquares());
        Assert.False(can.gameObject.activeSelf);
        Assert.False(can.buildingAction.gameObject.activeSelf);
        Assert.Equal(0, GridManager.Buildings.size);
    }

    [Fact]
    public void FoodCanGoesBackToItsOwnerWhenItCannotLand()
    {
        Board(8);
        Ground();
        // Every square is a wall, so there is nowhere to land.
        for (int x = 0; x < 8; x++)
            for (int z = 0; z < 8; z++)
                GridManager.Singleton.grid[x, z].IsWall = true;
        var blocked = Can(new Vector3(0, 2, 0));
        // x = 500 lies far off the 8-square board.
        var lost = Can(new Vector3(500, 2, 0));
        Assert.True(UnityHost.RunUntil(() => !blocked.gameObject.activeSelf, 200));
        // The off-board can is still out after the blocked can has returned.
        Assert.True(lost.gameObject.activeSelf);
        Assert.True(UnityHost.RunUntil(() => !lost.gameObject.activeSelf, 600));
        // It comes back only after about 10 seconds of game time.
        Assert.InRange(Time.time, 10f, 10.1f);
        // Only active objects are counted, so both "Returned" markers are on.
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Returned"));
        Assert.Equal(0, GridManager.Buildings.size);
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

// A* over a GridSquare[,] (indexed [x, y]) with 8 neighbours; a diagonal step needs both squares
// beside it open, so paths never cut a corner. Subclasses tune the costs through Heuristic and
// NeighborDistance.
public class SpatialAStar
{
    static readonly int[] stepX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    static readonly int[] stepY = { 0, 0, 1, -1, 1, -1, 1, -1 };

    readonly GridSquare[,] grid;
    readonly PathNode[,] nodes;
    readonly int width, height;
    int searchId;
    int searches;
    double totalMilliseconds;

    // Mean duration of the searches so far, in milliseconds.
    public int averageSearchTime { get; private set; }

    public SpatialAStar(GridSquare[,] inGrid)
    {
        grid = inGrid;
        width = inGrid.GetLength(0);
        height = inGrid.GetLength(1);
        nodes = new PathNode[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                nodes[x, y] = new PathNode(x, y, inGrid[x, y]);
    }

    protected virtual float Heuristic(PathNode inStart, PathNode inEnd)
    {
        float dx = inStart.X - inEnd.X, dy = inStart.Y - inEnd.Y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    protected virtual float NeighborDistance(PathNode inStart, PathNode inEnd)
    {
        float dx = inStart.X - inEnd.X, dy = inStart.Y - inEnd.Y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    // The squares from start to end, both included, or null when an end is off the grid or no path
    // exists. respectWalls: walls between squares and breakable blocks stop the path (otherwise only
    // IsWalkable does). linearSearch: go straight at end and stop before the first closed step, so
    // the path may end short of the goal (at worst it is the start square alone).
    public IEnumerable<GridSquare> Search(Vector2 inStartNode, Vector2 inEndNode, bool respectWalls, bool linearSearch)
    {
        int sx = (int)inStartNode.x, sy = (int)inStartNode.y, ex = (int)inEndNode.x, ey = (int)inEndNode.y;
        if (!OnGrid(sx, sy) || !OnGrid(ex, ey))
            return null;
        Stopwatch watch = Stopwatch.StartNew();
        List<GridSquare> path = linearSearch ? Line(sx, sy, ex, ey, respectWalls) : Solve(nodes[sx, sy], nodes[ex, ey], respectWalls);
        searches++;
        totalMilliseconds += watch.Elapsed.TotalMilliseconds;
        averageSearchTime = (int)(totalMilliseconds / searches);
        return path;
    }

    List<GridSquare> Solve(PathNode start, PathNode end, bool respectWalls)
    {
        if (!end.Square.IsWalkable())
            return null;
        searchId++;
        Reset(start);
        start.H = Heuristic(start, end);
        PriorityQueue<PathNode, float> open = new PriorityQueue<PathNode, float>();
        open.Enqueue(start, start.F);
        PathNode current;
        while (open.TryDequeue(out current, out _)) {
            if (current.closed)
                continue;
            if (current == end)
                return Trace(end);
            current.closed = true;
            for (int i = 0; i < 8; i++) {
                int nx = current.X + stepX[i], ny = current.Y + stepY[i];
                if (!CanStep(current.X, current.Y, nx, ny, respectWalls))
                    continue;
                PathNode next = nodes[nx, ny];
                if (next.searchId != searchId)
                    Reset(next);
                else if (next.closed)
                    continue;
                float g = current.G + NeighborDistance(current, next);
                if (next.Parent != null && g >= next.G)
                    continue;
                next.G = g;
                next.H = Heuristic(next, end);
                next.Parent = current;
                open.Enqueue(next, next.F);
            }
        }
        return null;
    }

    List<GridSquare> Line(int x, int y, int ex, int ey, bool respectWalls)
    {
        List<GridSquare> path = new List<GridSquare> { grid[x, y] };
        int dx = Mathf.Abs(ex - x), dy = -Mathf.Abs(ey - y);
        int sx = x < ex ? 1 : -1, sy = y < ey ? 1 : -1, err = dx + dy;
        while (x != ex || y != ey) {
            int nx = x, ny = y, e2 = 2 * err;
            if (e2 >= dy) { err += dy; nx += sx; }
            if (e2 <= dx) { err += dx; ny += sy; }
            if (!CanStep(x, y, nx, ny, respectWalls))
                break;
            x = nx;
            y = ny;
            path.Add(grid[x, y]);
        }
        return path;
    }

    bool CanStep(int x, int y, int nx, int ny, bool respectWalls)
    {
        if (!OnGrid(nx, ny) || !grid[nx, ny].IsWalkable())
            return false;
        if (x != nx && y != ny)
            return CanStep(x, y, nx, y, respectWalls) && CanStep(nx, y, nx, ny, respectWalls)
                && CanStep(x, y, x, ny, respectWalls) && CanStep(x, ny, nx, ny, respectWalls);
        return !respectWalls || (grid[x, y].LinkPassable(grid[nx, ny]) && grid[nx, ny].LinkPassable(grid[x, y]));
    }

    bool OnGrid(int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height && grid[x, y] != null;
    }

    void Reset(PathNode node)
    {
        node.searchId = searchId;
        node.closed = false;
        node.G = 0;
        node.H = 0;
        node.Parent = null;
    }

    static List<GridSquare> Trace(PathNode end)
    {
        List<GridSquare> path = new List<GridSquare>();
        for (PathNode n = end; n != null; n = n.Parent)
            path.Add(n.Square);
        path.Reverse();
        return path;
    }
}

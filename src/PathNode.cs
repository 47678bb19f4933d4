// A grid square as SpatialAStar sees it: its grid position, the cost to reach it (G), the estimate
// to the goal (H) and the node it was reached from.
public class PathNode
{
    public PathNode(int x, int y, GridSquare square)
    {
        X = x;
        Y = y;
        Square = square;
    }

    public int X { get; private set; }
    public int Y { get; private set; }
    public GridSquare Square { get; private set; }
    public float G;
    public float H;
    public float F { get { return G + H; } }
    public PathNode Parent;
    internal int searchId;
    internal bool closed;
}

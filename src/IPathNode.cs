// A square the path solver can walk over: whether it can be stood on, and whether the step from it
// to a neighbouring square is open (no wall between, not a breakable block).
public interface IPathNode
{
    bool IsWalkable();
    bool LinkPassable(GridSquare node);
}

/*
 * Two helpers for grid-based game logic. JEDeathDescriptorGroup files each descriptor under three
 * integer keys in three dictionaries, so callers can query at any level and SearchDescriptor can
 * fall back from specific to broad. JEGridAreaCalculator turns world points into grid squares. Its
 * constructor flattens the points and, for area shapes, precomputes bounds and outline squares.
 * CalculateAreaCover then fills CoveredPositions and BlockedPositions.
 * CreateLocationsFromPlacements runs one calculator per placement or line segment and sorts the
 * results into placement, attack and blocked lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common;


namespace Assets.Scripts.Common
{

#region JEHelperClass.

/// <summary>
/// Keys are targetType + (exactType &lt;&lt; 8) or targetType + (deathType &lt;&lt; 16), stored as
/// decimal strings. For target 3, exact type 2 and death type 1, the keys are "3", "515" and
/// "65539".
/// </summary>
public class JEDeathDescriptorGroup<T> where T : GlobalStatistics.BasicDescriptor // entity
{
    Dictionary<string, List<T>> lookupTableTT = new Dictionary<string, List<T>>();
    Dictionary<string, List<T>> lookupTableTTAndTet = new Dictionary<string, List<T>>();
    Dictionary<string, List<T>> lookupTableTTAndDT = new Dictionary<string, List<T>>();

    /// <summary>
    /// Appends the descriptor to all three tables and creates lists as needed, so one call puts it
    /// in three lists. Adding it twice puts it in each list twice.
    /// </summary>
    public void AddDescriptor(T dd, Globals.TargetType tt, Globals.TargetExactType tet, Globals.DeathType dt)
    {
        int hash = (int)tt;
        int hashtet = (int)tet << 8;
        int hashdt = (int)dt << 16;
        
        var list = GrabAndAddHash(lookupTableTT, hash);
        list.Add(dd);

        list = GrabAndAddHash(lookupTableTTAndTet, hash + hashtet);
        list.Add(dd);

        list = GrabAndAddHash(lookupTableTTAndDT, hash + hashdt);
        list.Add(dd);
    }

    /// <summary>
    /// Picks one table by which filters are set. No exact type and the default death type uses the
    /// target-only table. The default death type alone uses target plus exact type. Any other death
    /// type uses target plus death type and ignores the exact type. On a miss, addIfNew true stores
    /// and returns a new empty list, and false returns null.
    /// </summary>
    public List<T> LookUpDescriptors(Globals.TargetType tt, Globals.TargetExactType tet, Globals.DeathType dt, bool addIfNew = true)
    {
        int hash = (int)tt;
        int hashtet = (int)tet << 8;
        int hashdt = (int)dt << 16;

        List<T> result;
        if (tet == Globals.TargetExactType.None && dt == default(Globals.DeathType))
            result = GrabAndAddHash(lookupTableTT, hash, addIfNew);
        else if (dt == default(Globals.DeathType))
            result = GrabAndAddHash(lookupTableTTAndTet, hash + hashtet, addIfNew);
        else
            result = GrabAndAddHash(lookupTableTTAndDT, hash + hashdt, addIfNew);

        return result;
    }

    /// <summary>
    /// Tries target plus death type, then target plus exact type, then target alone, and returns
    /// the first list found or null. An empty list created by LookUpDescriptors counts as found and
    /// ends the fallback.
    /// </summary>
    public List<T> SearchDescriptor(Globals.TargetType tt, Globals.TargetExactType tet, Globals.DeathType dt)
    {
        bool addIfNew = false;
        int hash = (int)tt;
        int hashtet = (int)tet << 8;
        int hashdt = (int)dt << 16;

        List<T> result = null;

        result = GrabAndAddHash(lookupTableTTAndDT, hash + hashdt, addIfNew);
        if (result == null) result = GrabAndAddHash(lookupTableTTAndTet, hash + hashtet, addIfNew);
        if (result == null) result = GrabAndAddHash(lookupTableTT, hash, addIfNew);

        return result;
    }

    List<T> GrabAndAddHash(Dictionary<string, List<T>> lookupTable, int hash, bool createNew = true)
    {
        List<T> list = null;
        if (!lookupTable.TryGetValue(hash.ToString(), out list))
        {
            if (createNew)
            {
                list = new List<T>();
                lookupTable.Add(hash.ToString(), list);
            }
        }

        return list;
    }
}

#endregion


#region JEGridAreaCalculator.

/// <summary>
/// Each existing grid square reached goes into CoveredPositions. It also goes into BlockedPositions
/// when it is blocked, occupied, too dark while light is required, or walled off towards +x or +z.
/// </summary>
public class JEGridAreaCalculator
{
    bool _pointList = false; // Means the area is one big area determined by the outer points.
    Vector3[] _points;
    Vector2 _minima;
    Vector2 _maxima;
    bool _noEdges = false;
    public List<Vector3> CoveredPositions = new List<Vector3>();
    public List<Vector3> BlockedPositions = new List<Vector3>();
    List<Vector3> _linePositions = new List<Vector3>();

    /// <summary>
    /// The points are copied, so the caller can rewrite its array afterwards.
    /// CreateLocationsFromPlacements does this for each line segment.
    /// </summary>
    public JEGridAreaCalculator(bool noEdges, Vector3[] points, bool pointList)
    {
        _noEdges = noEdges;
        _points = new Vector3[points.Length];
        _pointList = pointList;
        for (int i = 0; i < points.Length; i++)
        {
            _points[i] = points[i];
            // Make sure the positions are on the floor!
            _points[i].y = 0;
        }

        if (!_pointList)
            FindMaximaAndMinima();
    }

    /**
     * Makes the results work with attacks that has a bit more complex attack locations.
     *
     * For element X myPlacements[X] requireLight, placementLocations[X], attackLocations[X], attackType[X], blockedLocationsNeeded[X] is the results.
     * attackLocations are locations that need to be checked for people, paths, blockages, etc. and placementLocations are the path for people to be placed.
     * attackType are how the location is supposed to now how it needs to be placed in the level.
     * blockedLocationsNeeded are the locations that needs to be blocked for the area to work properly. So if placement path is 'behind kontormaskin,direction' an attack location is inside kontormaskin.
     */
    public static void CreateLocationsFromPlacements(List<PlacementByObjects> placements
                                                    , bool requireLight
                                                    , List<Vector3> placementLocations
                                                    , List<Vector3> attackLocations
                                                    , List<ActionBase.AttackLocation.RequireAttackType> attackType
                                                    , List<Vector3> blockedLocationsNeeded
                                                    , bool validateAttackSquares = false)
    {
        for (int i = 0; i < placements.Count; ++i)
        {
            // One attack type is recorded per placement, not per segment, so attackType stays
            // parallel to placements.
            attackType.Add(placements[i].attackType);

            Vector3[] points = placements[i].GetPositions();
            Vector3[] basePoints = null;
            int totalNumber = 1;
            // A line of n points becomes n-1 two-point segments, each computed as its own line
            // area; four points give 0-1, 1-2 and 2-3.
            if (placements[i].line)
            {
                basePoints = points;
                points = new Vector3[2] { basePoints[0], basePoints[1] };
                totalNumber = basePoints.Length - 1;
            }

            for (int j = 0; j < totalNumber; ++j)
            {
                if (placements[i].line && j > 0)
                {
                    points[0] = points[1];
                    points[1] = basePoints[j + 1];
                }
                // insideOnly is passed as noEdges, so quads get no outline squares, and
                // singleLocations makes every point its own square.
                JEGridAreaCalculator area = new JEGridAreaCalculator(placements[i].insideOnly, points, placements[i].singleLocations);
                area.CalculateAreaCover(requireLight);


                // Inside-placement areas supply both placement squares and their blocked subset;
                // every other area type only adds attack squares.
                if (placements[i].areaType == Globals.BlockAreaType.AreaPlacementInside)
                {
                    placementLocations.AddRange(area.CoveredPositions);
                    blockedLocationsNeeded.AddRange(area.BlockedPositions);
                }
                else
                {
                    attackLocations.AddRange(area.CoveredPositions);
                }
            }
        }

        // Make sure the area's don't overlap.
        for (int i = placementLocations.Count - 1; i >= 0; i--)
        {
            for (int j = 0; j < attackLocations.Count; j++)
            {
                // The outer loop runs backwards so RemoveAt only shifts entries already checked,
                // and the break is needed because index i no longer exists after removal. Any
                // placement sharing a square with an attack location is dropped.
                if (GridManager.AreLocationsOnSameGridSquare(placementLocations[i], attackLocations[j]))
                {
                    placementLocations.RemoveAt(i);
                    break;
                }
            }
        }

        // Blocked attack squares are appended to blockedLocationsNeeded after the inside-placement
        // entries.
        if (validateAttackSquares)
        {
            for (int i = 0; i < attackLocations.Count; i++)
            {
                Vector3 location = attackLocations[i];
                if (GridManager.IsLocationBlocked(location))
                {
                    blockedLocationsNeeded.Add(location);
                }
            }
        }
    }

    /// <summary>
    /// Bounding box in x and z, with z kept in the Vector2's y. It is widened by one grid spacing
    /// on each side so the int casts still reach the edges. It needs at least one point. One point
    /// has no outline. Two points make a line. Otherwise the outline uses the first four points as
    /// a quad in order 0-1-2-3.
    /// </summary>
    void FindMaximaAndMinima()
    {
        _maxima = _minima = new Vector2(_points[0].x, _points[0].z);
        for (int i = 1; i < _points.Length; i++)
        {
            if (_minima.x > _points[i].x)
                _minima.x = _points[i].x;
            if (_maxima.x < _points[i].x)
                _maxima.x = _points[i].x;
            if (_minima.y > _points[i].z)
                _minima.y = _points[i].z;
            if (_maxima.y < _points[i].z)
                _maxima.y = _points[i].z;
        }

        _minima.y -= Globals.GridSpacing;
        _minima.x -= Globals.GridSpacing;

        _maxima.y += Globals.GridSpacing;
        _maxima.x += Globals.GridSpacing;

        // Two points always get their line, even with noEdges set, because the two-point mode of
        // CalculateAreaCover covers only these squares.
        if (_points.Length == 2)
        {
            _linePositions.AddRange(GridManager.GetLinePositions(_points[0], _points[1], 50));
        }
        else
        {
            if (!_noEdges && _points.Length > 1)
            {
                _linePositions.AddRange(GridManager.GetLinePositions(_points[0], _points[1], 50));
                _linePositions.AddRange(GridManager.GetLinePositions(_points[1], _points[2], 50));
                _linePositions.AddRange(GridManager.GetLinePositions(_points[2], _points[3], 50));
                _linePositions.AddRange(GridManager.GetLinePositions(_points[3], _points[0], 50));
            }
        }
    }

    /// <summary>
    /// Linear scan, so every cell tested in quad mode costs one comparison per outline sample.
    /// </summary>
    bool IsPositionOnEdge(Vector2 cPos)
    {
        var v = new Vector3(cPos.x, 0.0f, cPos.y);
        for (int i = 0; i < _linePositions.Count; i++)
        {
            if (GridManager.AreLocationsOnSameGridSquare(_linePositions[i], v))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Point count picks the mode. One point or a point list covers each point's own square. Two
    /// points cover the precomputed line squares. Three or more are read as the quad of the first
    /// four points.
    /// </summary>
    public void CalculateAreaCover(bool requireLight)
    {
        CoveredPositions.Clear();
        if (_points.Length == 1 || _pointList)
        {
            for (int i = 0; i < _points.Length; i++)
            {
                ValidateAndAddLocation(requireLight, GridManager.GetGridPositionFromPosition(ref _points[i]));
            }
        }
        else if (_points.Length == 2)
        {
            // Only Calc on the line.
            for (int i = 0; i < _linePositions.Count; ++i)
            {
                Vector3 linePos = _linePositions[i];
                ValidateAndAddLocation(requireLight, GridManager.GetGridPositionFromPosition(ref linePos));
            }
        }
        else
        {
            Vector2 p0 = new Vector2(_points[0].x, _points[0].z);
            Vector2 p1 = new Vector2(_points[1].x, _points[1].z);
            Vector2 p2 = new Vector2(_points[2].x, _points[2].z);
            Vector2 p3 = new Vector2(_points[3].x, _points[3].z);

            // Casts truncate. With a spacing of 1 and x from 2.0 to 5.0, the widened bounds are 1
            // to 6, so x runs 1 through 5.
            for (int y = (int)_minima.y; y < (int)_maxima.y; y++)
            {
                for (int x = (int)_minima.x; x < (int)_maxima.x; x++)
                {
                    Vector2 p = new Vector2(x, y);
                    Vector3 newP = new Vector3(x, 0, y);
                    // Each integer cell is snapped to its grid centre, so the inside test uses the
                    // point the square is registered at.
                    newP = TileSelector.SnapPositionToGridCenter(newP);
                    p.x = newP.x;
                    p.y = newP.z;

                    // The four triangles are the two diagonal splits of the quad (0-2 and 1-3),
                    // and a cell inside either split counts. Outline squares count even when their
                    // centre falls outside.
                    if (JEMathHelper.PointInTri(p0, p1, p2, p) ||
                       JEMathHelper.PointInTri(p1, p2, p3, p) ||
                       JEMathHelper.PointInTri(p2, p3, p0, p) ||
                       JEMathHelper.PointInTri(p1, p3, p0, p) ||
                       IsPositionOnEdge(p))
                    {
                        // Validate that the position is where we want.
                        ValidateAndAddLocation(requireLight, GridManager.GetGridPositionFromPosition(ref newP));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Positions without a grid square are ignored. A failing square is added to both
    /// CoveredPositions and BlockedPositions.
    /// </summary>
    void ValidateAndAddLocation(bool requireLight, Vector2 cPos)
    {
        GridSquare sq = null;
        if (GridManager.TryGetSquare(cPos, out sq))
        {
            Vector3 pos3D = GridManager.GridPositionToWorldPosition(ref cPos);
            CoveredPositions.Add(pos3D);

            bool posValid = true;
            if (GridManager.IsLocationBlocked(pos3D) || GridManager.IsLocationOccupied(pos3D))
                posValid = false;

            if (requireLight)
            {
                if (GridManager.LightOfSquare(ref pos3D) <= GridManager.ExploredMinimumLight)
                    posValid = false;
            }

            // Here we need to check for edges
            Vector3 nextPos = pos3D;
            Vector3 nextPos2 = pos3D;
            // Only walls towards the +x and +z neighbours are checked, so each shared edge inside
            // the area is tested from one side.
            if (cPos.x + 1 < (int)_maxima.x)
            {
                nextPos.x += Globals.GridSpacing;
                if (GridManager.IsWalledBetween(pos3D, nextPos))
                    posValid = false;
            }

            if (cPos.y + 1 < (int)_maxima.y)
            {
                nextPos2.z += Globals.GridSpacing;
                if (GridManager.IsWalledBetween(pos3D, nextPos2))
                    posValid = false;
            }

            if (!posValid)
            {
                BlockedPositions.Add(pos3D);
            }
        }
    }
}

#endregion
}

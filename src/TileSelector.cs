/*
 * Maps world positions on the XZ plane to cells of a grid held by GridManager and tracks which
 * tiles are selected. Awake builds the GridManager from the board size, with its center at half
 * the size plus moveBoard, and registers this component with it. The static helpers then read
 * GridManager.Singleton's center and offsets together with Globals.GridSpacing. UpdateTile colours
 * a tile with blockedmaterial when its cell is blocked or occupied, otherwise with
 * selectedMaterial if a selected position falls in the same cell, otherwise with material.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileSelector : MonoBehaviour
{

    public Vector2 Offset;
    public GameObject tile_prefab_;
    public Material selectedMaterial;
    public Material material;
    public Material blockedmaterial;

    private Vector3 lastMousePosition;
    private GridManager gridManager;
    private GameObject board;
    private Vector3 cameraLastPosition;
    public Vector2 moveBoard = Vector2.zero;
    public int gameBoardSizeX = 128, gameBoardSizeY = 128;
    public bool tilesActive = true;

    List<Vector3> selectedTiles = new List<Vector3>();
    List<Transform> tiles = new List<Transform>();

    private void Awake()
    {
        // The center is truncated to an integer: a 128 by 128 board with moveBoard (0.5, 0) gives
        // a center of (64, 64).
        gridManager = new GridManager(gameBoardSizeX, gameBoardSizeY, (int)(gameBoardSizeX / 2f + moveBoard.x), (int)(gameBoardSizeY / 2f + moveBoard.y));
        GridManager.TileSelector = this;
        gridManager._offsetX = Offset.x;
        gridManager._offsetY = Offset.y;
    }
    // Use this for initialization
    void Start()
    {
    }


    //////////////////////
    ////// GRID METHODS
    /////////////////////

    public static Vector2 GetGridPositionFromPosition(Vector3 inpos)
    {
        Vector2 ret;
        // World z becomes grid y. Example: with spacing 2, offsets 0 and center 64, x 5 gives
        // round(2.5), which Mathf.Round takes to the even 2, so the cell is 66;
        // GridPositionToWorldPosition turns 66 back into x 4, that cell's center.
        ret.x = Mathf.Round((inpos.x - GridManager.Singleton._offsetX) * Globals.invGridSpacing) + GridManager.Singleton._centerX;
        ret.y = Mathf.Round((inpos.z - GridManager.Singleton._offsetY) * Globals.invGridSpacing) + GridManager.Singleton._centerY;
        return ret;
    }
    public static Vector3 GridPositionToWorldPosition(int x, int y)
    {

        Vector3 ret;
        ret.x = (x - GridManager.Singleton._centerX) * Globals.GridSpacing + GridManager.Singleton._offsetX;
        ret.y = 0;
        ret.z = (y - GridManager.Singleton._centerY) * Globals.GridSpacing + GridManager.Singleton._offsetY;
        return ret;

    }
    public static bool PositionCompareGrid(Vector3 pos1, Vector3 pos2)
    {
        // Cells here are counted from the offset without adding the center, which is enough to
        // tell whether two positions share a cell; z is only compared when x matches.
        int cellX1 = (int)Mathf.Round((pos1.x - GridManager.Singleton._offsetX) / Globals.GridSpacing);
        int cellX2 = (int)Mathf.Round((pos2.x - GridManager.Singleton._offsetX) / Globals.GridSpacing);
        if (cellX1 == cellX2)
        {
            int cellZ1 = (int)Mathf.Round((pos1.z - GridManager.Singleton._offsetY) / Globals.GridSpacing);
            int cellZ2 = (int)Mathf.Round((pos2.z - GridManager.Singleton._offsetY) / Globals.GridSpacing);
            if (cellZ1 == cellZ2)
            {
                return true;
            }
        }
        return false;
    }
    public static Vector3 SnapPositionToGridCenter(Vector3 inpos)
    {
        Vector3 ret;
        // Rounds to the nearest cell center and drops the height, so y is always 0.
        ret.x = Mathf.Round((inpos.x - GridManager.Singleton._offsetX) / Globals.GridSpacing) * Globals.GridSpacing + GridManager.Singleton._offsetX;
        ret.y = 0;
        ret.z = Mathf.Round((inpos.z - GridManager.Singleton._offsetY) / Globals.GridSpacing) * Globals.GridSpacing + GridManager.Singleton._offsetY;

        return ret;
    }
    public static Vector3 SnapPositionToGridCenterWithoutOffset(Vector3 inpos)
    {
        Vector3 ret;
        // Ignores the grid offsets, so the cells are aligned to the world origin.
        ret.x = Mathf.Round(inpos.x / Globals.GridSpacing) * Globals.GridSpacing;
        ret.y = 0;
        ret.z = Mathf.Round(inpos.z / Globals.GridSpacing) * Globals.GridSpacing;
        return ret;
    }



    //////////////////
    ////////// UPDATE METHODS
    ////////////////
    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Positions are stored as given, with no duplicate check; matching against them is done later
    /// by cell.
    /// </summary>
    public void AddSelectedTile(Vector3 tile)
    {
        selectedTiles.Add(tile);
    }
    public bool IsTileSelected(Vector3 tilepos)
    {
        for (int i = 0; i < selectedTiles.Count; i++)
        {

            if (PositionCompareGrid(selectedTiles[i], tilepos))
            {
                return true;
            }
        }
        return false;
    }

    void UpdateTile(int i)
    {
        Vector3 pos = tiles[i].position;
        // Blocked or occupied cells show blockedmaterial even when selected, and each tile needs a
        // Renderer.
        if (GridManager.IsLocationBlocked(pos) || GridManager.IsLocationOccupied(pos))
        {
            tiles[i].gameObject.GetComponent<Renderer>().material = blockedmaterial;
        }
        else
        {
            tiles[i].gameObject.GetComponent<Renderer>().material = material;
            for (int j = 0; j < selectedTiles.Count; j++)
            {

                if (PositionCompareGrid(selectedTiles[j], tiles[i].transform.position))
                {
                    tiles[i].GetComponent<Renderer>().material = selectedMaterial;
                    break;
                }
            }
        }
    }

    public void ClearSelected()
    {
        selectedTiles.Clear();
    }

    public GameObject GetTile(GameObject refernceTile, int offsetX, int offsetY)
    {
        Vector3 wPos = refernceTile.transform.position;
        // Offsets are counted in cells, and tiles are matched by grid cell, so small position
        // differences do not matter; null is returned when no tile lies in the target cell.
        wPos.x += offsetX * Globals.GridSpacing;
        wPos.z += offsetY * Globals.GridSpacing;
        for (int i = 0; i < tiles.Count; i++)
        {
            if (GetGridPositionFromPosition(tiles[i].position) == GetGridPositionFromPosition(wPos))
            {
                return tiles[i].gameObject;
            }
        }
        return null;
    }

    public static bool MouseOnGridPosition(out Vector3 retPos)
    {
        Vector3 worldPos = new Vector3();
        // retPos stays the zero vector when the mouse is not over the terrain.
        retPos = worldPos;

        if (GridManager.MouseOnTerrainPosition(out worldPos))
        {
            worldPos = SnapPositionToGridCenter(worldPos);
            retPos = worldPos;
            return true;
        }
        return false;
    }
}

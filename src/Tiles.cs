/*
 * Lays out a board of Rows by Columns tiles around a marker point, makes sure the shared
 * GridManager exists, and draws the board as editor gizmos. It runs in edit mode, so OnValidate,
 * Reset and OnDrawGizmos all create the GridManager when none is present, and OnDestroy clears it
 * so the next board builds a new one. Squares listed in blockedSquare are sent to the GridManager
 * as blocked when the game starts outside the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Tiles : MonoBehaviour
{
    [HideInInspector]
    public bool inspectorActive = false;
    [Range(-100, 100)]
    public float height;
    public int Rows;
    public int Columns;
    public static Tiles localInstance;
    public bool cameraFollow = true;
    public Vector2 moveBoard = Vector2.zero;
    [HideInInspector]
    public Vector3 MarkerPosition;
    public int gameBoardSizeX = 128;
    public int gameBoardSizeY = 128;
    [Range(0, 1)]
    public float blockedSquareAlpha = 0.5f;
    [HideInInspector]
    public float TileWidth = Globals.GridSpacing;
    [HideInInspector]
    public float TileHeight = Globals.GridSpacing;
    [Serializable]
    public class Square
    {
        public int x;
        public int y;
        public Vector3 position;
        public bool blocked;

        public Square(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// find a value that gets similar hashes for same positions
        /// </summary>
        /// <returns></returns>
        public int GetHash()
        {
            // Packs both coordinates into one key, so square (3, 7) gives 30007; the squares
            // dictionary is keyed by this value.
            return (x * 10000 + y);
        }
    }

    /// <summary>
    /// Here You can place directly squares as blocked
    /// </summary>
    public Dictionary<int, Square> squares = new Dictionary<int, Square>();
    public List<Square> blockedSquare = new List<Square>();

    void OnDestroy()
    {
        GridManager.Singleton = null;
    }

    void OnValidate()
    {
        CreateGridManager();
    }

    void Start()
    {
        CreateGridManager();

        // Block all squares blocked in inspector.
        if (!Application.isEditor)
        {
            // Each listed square is blocked at its stored world position.
            foreach (Square each in this.blockedSquare)
            {
                GridManager.Singleton.BlockLocation(new ActionBase.BlockedLocation(each.position, 0.0f), false);
            }
        }

    }

    void Reset()
    {
        CreateGridManager();
    }

    public void CreateGridManager()
    {
        // A manager is built only while Singleton is null; the constructor is given the column and
        // row counts and half of each, so a 10 by 6 board passes 5 and 3.
        if (GridManager.Singleton == null)
            new GridManager(Columns, Rows, Columns / 2, Rows / 2);
    }

    public Vector3 GetTileGridPosition()
    {
        // Returns the board's corner: the marker shifted back by half the board's width and depth,
        // at the configured height; with 10 columns of width 2 the x offset is -10.
        float longitudX = Columns * TileWidth;
        float longitudY = Rows * TileHeight;

        return this.MarkerPosition + new Vector3(
            -longitudX * 0.5f, this.height, -longitudY * 0.5f);
    }

    void OnDrawGizmos()
    {
        if (!inspectorActive)
            return;
        CreateGridManager();

        float longitudX = Columns * TileWidth;
        float longitudY = Rows * TileHeight;

        // Shifted back half a tile so the lines run along tile edges while each cell centre, first
        // plus half a tile, lands a whole number of tiles from the corner.
        Vector3 first = GetTileGridPosition() - new Vector3(TileWidth * 0.5f, 0, TileHeight * 0.5f);

        Gizmos.color = Color.white;
        Gizmos.DrawLine(first,
            first + new Vector3(longitudX, 0, 0));
        Gizmos.DrawLine(first,
            first + new Vector3(0, 0, longitudY));

        Gizmos.DrawLine(first + new Vector3(longitudX, 0, 0),
            first + new Vector3(longitudX, 0, longitudY));
        Gizmos.DrawLine(first + new Vector3(0, 0, longitudY),
            first + new Vector3(longitudX, 0, longitudY));


        Gizmos.color = Color.grey;
        for (float i = 1; i < Columns; i++)
        {
            Gizmos.DrawLine(first + new Vector3(i * TileWidth, 0, 0),
                            first + new Vector3(i * TileWidth, 0, longitudY));
        }

        for (float j = 1; j < Rows; j++)
        {
            Gizmos.DrawLine(first + new Vector3(0, 0, j * TileHeight),
                            first + new Vector3(longitudX, 0, j * TileHeight));
        }

        //iterator through all the columns and rows
        for (int i = 1; i < Columns; i++)
        {
            for (int j = 1; j < Rows; j++)
            {
                //calculate the center of this mapTile and calculate the facing
                Vector2 GridPos = GetTilePositionFromWorldPosition(first
                    + new Vector3(i * TileWidth, 0, j * TileHeight));

                //NOTE: Have to stay consistent with how GridManager gets grid positions
                Vector3 cPos = first + new Vector3(i * TileWidth, 0, j * TileHeight)
                    + new Vector3(TileWidth * 0.5f, 0, TileHeight * 0.5f);

                //NOTE: Don't change the code above.
                bool blocked = GridManager.IsLocationBlocked(cPos);

                GridSquare gridSquare = null;
                Square cSquare = new Square((int)GridPos.x, (int)GridPos.y);

                Square aux = null;
                Vector3 cCubePos = first + new Vector3(i * TileWidth, 0, j * TileHeight)
                    + new Vector3(TileWidth * 0.5f, 0, TileHeight * 0.5f);

                // Colours are checked in order: red when the GridManager reports the centre
                // blocked, paler red when the square's key is in the squares dictionary; a blue
                // cube for squares with shared attack locations is drawn afterwards, on top of
                // either.
                if (blocked)
                {
                    Gizmos.color = new Color(1, 0, 0, blockedSquareAlpha);
                    Globals.UpdateHeight(ref cCubePos, this.height);
                    Gizmos.DrawCube(cCubePos, new Vector3(TileWidth, 1, TileHeight) * 1.0f);
                }
                else if (squares.TryGetValue(cSquare.GetHash(), out aux))
                {
                    Gizmos.color = new Color(1, 0.3f, 0.3f, blockedSquareAlpha);
                    Globals.UpdateHeight(ref cCubePos, this.height);
                    Gizmos.DrawCube(cCubePos, new Vector3(TileWidth, 1, TileHeight) * 1.0f);
                }

                if (GridManager.TryGetSquare(GridManager.GetGridPositionFromPosition(ref cPos), out gridSquare)
                    && gridSquare.sharedAttackLocations.Count > 0)
                {
                    Gizmos.color = new Color(0, 0, 1, blockedSquareAlpha);
                    Globals.UpdateHeight(ref cCubePos, this.height);
                    Gizmos.DrawCube(cCubePos, new Vector3(TileWidth, 1, TileHeight) * 1.0f);
                }
            }
        }

        Gizmos.color = Color.blue;
        // Outlines the marker position with a slightly enlarged wire cube.
        Gizmos.DrawWireCube(this.MarkerPosition, new Vector3(TileWidth, 1, TileHeight) * 1.1f);

    }

    private Vector2 GetTilePositionFromWorldPosition(Vector3 mouseHitPos)
    {

        /* The idea is to find a number related to the coordinates that are instanced with GameObject.Instantiate */
        Tiles tilesInstance = this;

        // Divides world x and z by the tile size; the y set here is zeroed by the next step.
        Vector3 tilePos = new Vector3(mouseHitPos.x / (tilesInstance.TileWidth),
                          tilesInstance.GetTileGridPosition().y, mouseHitPos.z / (tilesInstance.TileHeight));


        /* Round tile position */
        tilePos = new Vector3((int)Math.Round(tilePos.x, 5, MidpointRounding.ToEven),
                     0, (int)Math.Round(tilePos.z, 5, MidpointRounding.ToEven));

        int x = (int)tilePos.x;
        int z = (int)tilePos.z;

        return new Vector2(x, z);
    }
}

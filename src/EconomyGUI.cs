/*
 * Draws the resource bar in the top-right corner during each OnGUI pass. It draws one background
 * sized to fit every entry, then each resource's amount from EconomyManager with its icon to the
 * left, laid out leftwards from the right screen edge.
 */
using UnityEngine;
using System.Collections.Generic;

public class EconomyGUI : MonoBehaviour
{

    public Texture resourcesBackground = null;
    /// <summary>
    /// textSpaceBetween (each label's width) and resourceTextureSize are read by the same index as
    /// resourceTextures, so they must be at least as long.
    /// </summary>
    public List<float> textSpaceBetween = new List<float>();
    public List<Vector2> resourceTextureSize = new List<Vector2>();
    public List<Texture> resourceTextures = new List<Texture>();
    public float textHeight = 20.0f;
    public float textTopOffset = 4.0f;
    public float iconTextDistance = 5.0f;
    public Vector2 backgroundBorders = new Vector2(4, 4);

    void Start()
    {
    }

    void Update()
    {
    }

    void OnGUI()
    {
        int tmpDepth = GUI.depth;
        GUI.depth = 1500;
        Vector2 drawLocation = new Vector2(Screen.width, 0);

        float offsetToRight = 0.0f;
        float maxHeight = 0.0f;
        int i;
        // The first pass only measures. offsetToRight sums negative widths: two entries with label
        // width 40, icon width 20 and iconTextDistance 5 give -130.
        for (i = 0; i < resourceTextures.Count; i++)
        {
            offsetToRight += -textSpaceBetween[i];
            offsetToRight += -resourceTextureSize[i].x - iconTextDistance;

            maxHeight = Mathf.Max(maxHeight, (drawLocation.y + textTopOffset + backgroundBorders.y) + textHeight);
            maxHeight = Mathf.Max(maxHeight, drawLocation.y + backgroundBorders.y + resourceTextureSize[i].y);
        }

        // The background starts two borders left of the leftmost entry and ends one border short
        // of the right edge.
        GUI.DrawTexture(new Rect(drawLocation.x + offsetToRight - backgroundBorders.x * 2.0f, drawLocation.y, -offsetToRight + backgroundBorders.x, maxHeight + backgroundBorders.y), resourcesBackground);

        offsetToRight = 0.0f;
        for (i = 0; i < resourceTextures.Count; i++)
        {
            offsetToRight += -textSpaceBetween[i];

            GUI.Label(new Rect(drawLocation.x + offsetToRight
                         , drawLocation.y + textTopOffset + backgroundBorders.y
                         , textSpaceBetween[i]
                         , textHeight)
                         , EconomyManager.Manager.resourceAmount[i].ToString(), GUIStyle.none);

            maxHeight = Mathf.Max(maxHeight, (drawLocation.y + textTopOffset + backgroundBorders.y) + textHeight);

            offsetToRight += -resourceTextureSize[i].x - iconTextDistance;
            GUI.DrawTexture(new Rect(drawLocation.x + offsetToRight
                        , drawLocation.y + backgroundBorders.y
                        , resourceTextureSize[i].x
                        , resourceTextureSize[i].y)
                        , resourceTextures[i]);

            maxHeight = Mathf.Max(maxHeight, drawLocation.y + backgroundBorders.y + resourceTextureSize[i].y);
        }

        GUI.color = Color.white;
        GUI.depth = tmpDepth;
    }
}

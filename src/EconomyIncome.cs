/*
 * Animates an income popup above its object through a sequence of keyframes, then credits amounts
 * to EconomyManager. It does this once, or repeatedly when continuous is set. Start stores the
 * reciprocal of the total duration. OnGUI interpolates fade, scale and world offset for the
 * elapsed time, draws background, icon and text centred on the projected point, and advances both
 * clocks.
 */
using UnityEngine;
using System.Collections.Generic;

public class EconomyIncome : EconomyModifier
{
    public float intialFadeLevel = 0.0f;
    public Texture background = null;
    public Texture icon = null;
    public Color textColor;
    public bool continuous = false;
    public Color colorStart;
    public Color colorEnd;

    /// <summary>
    /// executionTime is the fraction of the sequence elapsed, from 0 to 1; executionTimeFullTime is
    /// the elapsed seconds used for keyframe lookup.
    /// </summary>
    float executionTime = 0.0f;
    float executionTimeFullTime = 0.0f;
    float invExecutionTotalTime = 0.0f;
    int advancedFrame = -1;

    public Vector3 intialOffset = new Vector3(0, 2.3f, 0);
    public List<Vector3> offsets = new List<Vector3>();
    /// <summary>
    /// Keyframes: x is the target alpha and y the step duration in seconds. sizeScales and offsets
    /// use the same index and must be at least as long.
    /// </summary>
    public List<Vector2> fadeTimeAmount = new List<Vector2>();
    public Vector2 intialSizeScale = new Vector2(1, 1);
    public List<Vector2> sizeScales = new List<Vector2>();
    public Vector2 backgroundSize = new Vector2(50, 50);
    public Vector2 iconSize = new Vector2(5, 5);
    public Vector2 iconOffset = new Vector2(1, 1);
    public string text = string.Empty;
    public Vector2 textSize = new Vector2(20, 20);
    public Vector2 textOffset = new Vector2(1, 1);
    public bool goTopRight = true;

    bool running = true;

    void Start()
    {
        for (int i = 0; i < fadeTimeAmount.Count; i++)
        {
            invExecutionTotalTime += fadeTimeAmount[i].y;
        }
        invExecutionTotalTime = 1.0f / invExecutionTotalTime;
    }

    void OnGUI()
    {
        if (!running)
            return;

        if (executionTime > 1.0f)
        {
            if (continuous)
            {
                executionTime = 0.0f;
                executionTimeFullTime = 0.0f;
            }
            else
            {
                running = false;
            }

            // Add ignores non-positive amounts, so zero entries credit nothing.
            EconomyManager.Add(0, amounts[0]);
            EconomyManager.Add(1, amounts[1]);
            EconomyManager.Add(2, amounts[2]);
            return;
        }

        float timeSum = 0.0f;
        float fade = intialFadeLevel;
        Vector2 sizeScale = intialSizeScale;
        Vector3 offset = intialOffset;
        float blend = 0.0f;
        bool moveToCorner = false;
        for (int i = 0; i < fadeTimeAmount.Count; i++)
        {
            timeSum += fadeTimeAmount[i].y;
            // The loop stops at the step holding the elapsed time and mixes the previous values
            // with this step's. blend is 1 at the step's start and 0 at its end. With durations 1
            // and 2 and 2 seconds elapsed, blend is (3 - 2) / 2 = 0.5, an even mix.
            if (executionTimeFullTime <= timeSum)
            {
                // Blend between the previous step and this one.
                blend = (timeSum - executionTimeFullTime) / fadeTimeAmount[i].y;
                fade = (1.0f - blend) * fadeTimeAmount[i].x + fade * blend;
                sizeScale = (1.0f - blend) * sizeScales[i] + sizeScale * blend;
                offset = (1.0f - blend) * offsets[i] + offset * blend;
                break;
            }

            fade = fadeTimeAmount[i].x;
            sizeScale = sizeScales[i];
            offset = offsets[i];
            // Set once the second-to-last step is passed, so only the final step slides the popup
            // to the corner.
            if (goTopRight && i == fadeTimeAmount.Count - 2)
                moveToCorner = true;
        }

        int tmpDepth = GUI.depth;
        GUI.depth = 1000;
        Vector3 screenPos = Camera.main.WorldToScreenPoint(gameObject.transform.position + offset);
        // WorldToScreenPoint counts y from the bottom and GUI from the top, so (Screen.width, 0)
        // below is the top-right corner.
        screenPos.y = Screen.height - screenPos.y;
        if (moveToCorner)
            screenPos = (1.0f - blend) * new Vector3(Screen.width, 0, 0) + screenPos * blend;

        colorStart.a = fade;
        GUI.color = colorStart;

        Vector2 scaledBackground = backgroundSize;
        scaledBackground.Scale(sizeScale);
        // Centres the popup on the projected point; icon and text offsets start from the
        // background's top-left and scale with it.
        screenPos.x -= scaledBackground.x * 0.5f;
        screenPos.y -= scaledBackground.y * 0.5f;
        if (background != null)
            GUI.DrawTexture(new Rect(screenPos.x, screenPos.y, scaledBackground.x, scaledBackground.y), background);

        Vector2 scaledIcon = iconSize;
        scaledIcon.Scale(sizeScale);
        Vector2 scaledIconOffset = iconOffset;
        scaledIconOffset.Scale(sizeScale);
        if (icon != null)
            GUI.DrawTexture(new Rect(screenPos.x + scaledIconOffset.x, screenPos.y + scaledIconOffset.y, scaledIcon.x, scaledIcon.y), icon);

        textColor.a = fade;
        GUI.color = textColor;

        Vector2 scaledText = textSize;
        scaledText.Scale(sizeScale);
        Vector2 scaledTextOffset = textOffset;
        scaledTextOffset.Scale(sizeScale);
        if (text != string.Empty)
            GUI.Label(new Rect(screenPos.x + scaledTextOffset.x, screenPos.y + scaledTextOffset.y, scaledText.x, scaledText.y), text, GUIStyle.none);

        GUI.color = Color.white;
        // Advanced once a frame, though Unity can call OnGUI several times a frame.
        if (advancedFrame != Time.frameCount)
        {
            executionTime += Time.deltaTime * invExecutionTotalTime;
            executionTimeFullTime += Time.deltaTime;
            advancedFrame = Time.frameCount;
        }
        GUI.depth = tmpDepth;
    }
}

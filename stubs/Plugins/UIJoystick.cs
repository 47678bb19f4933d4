// Stand-in for the game's NGUI touch joystick (UIJoystick): NGUI presses and drags move it; while it is pressed,
// deltaMove holds the stick's offset since the press, in screen heights.
using UnityEngine;

public class UIJoystick : MonoBehaviour
{
    public Vector2 deltaMove;
    // Set by callers that read the offset; the stick holds its offset either way.
    public bool accumulatedDelta;

    bool mPressed;

    public bool IsFingerDown() { return mPressed; }

    public void ResetPosition()
    {
        deltaMove = Vector2.zero;
    }

    void OnPress(bool isPressed)
    {
        mPressed = isPressed;
        ResetPosition();
    }

    void OnDrag(Vector2 delta)
    {
        if (mPressed)
            deltaMove += delta / Mathf.Max(1, Screen.height);
    }

    void OnDisable()
    {
        mPressed = false;
        ResetPosition();
    }
}

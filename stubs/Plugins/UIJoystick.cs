// Stand-in for the game's NGUI touch joystick (UIJoystick): NGUI presses and drags move it; deltaMove is in screen heights.
using UnityEngine;

public class UIJoystick : MonoBehaviour
{
    // With accumulatedDelta the offset since the press, otherwise the drag of the latest frame.
    public Vector2 deltaMove;
    public bool accumulatedDelta;

    bool mPressed;
    Vector2 mOffset;
    Vector2 mFrameDelta;
    int mDragFrame = -1;

    public bool IsFingerDown() { return mPressed; }

    public void ResetPosition()
    {
        mOffset = Vector2.zero;
        mFrameDelta = Vector2.zero;
        deltaMove = Vector2.zero;
    }

    void OnPress(bool isPressed)
    {
        mPressed = isPressed;
        ResetPosition();
    }

    void OnDrag(Vector2 delta)
    {
        if (!mPressed)
            return;
        Vector2 d = delta / Mathf.Max(1, Screen.height);
        if (mDragFrame != Time.frameCount)
        {
            mDragFrame = Time.frameCount;
            mFrameDelta = Vector2.zero;
        }
        mFrameDelta += d;
        mOffset += d;
        deltaMove = accumulatedDelta ? mOffset : mFrameDelta;
    }

    void LateUpdate()
    {
        if (mPressed && !accumulatedDelta && mDragFrame != Time.frameCount)
            deltaMove = Vector2.zero;
    }

    void OnDisable()
    {
        mPressed = false;
        ResetPosition();
    }
}

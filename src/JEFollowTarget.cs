using UnityEngine;

// Keeps a GUI element over a world target: the target is projected by the game camera and placed
// by the UI camera. When the target is off screen (or behind the camera), outOfScreenLock pins the
// element to the screen edge; with None it just follows, and waits while the target is behind.
public class JEFollowTarget : MonoBehaviour
{
    public enum Screenlocation
    {
        None,
        Edge,
        Top,
        Bottom,
        Left,
        Right
    }

    public Transform target;
    public Screenlocation outOfScreenLock = Screenlocation.None;

    void LateUpdate()
    {
        if (target == null)
            return;

        Vector3 vp = JECameraManager.GameCamera.WorldToViewportPoint(target.position);
        bool behind = vp.z < 0f;
        if (behind)
        {
            if (outOfScreenLock == Screenlocation.None)
                return;
            // Behind the camera the projection is mirrored through the centre.
            vp.x = 1f - vp.x;
            vp.y = 1f - vp.y;
        }

        if (behind || vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f)
        {
            switch (outOfScreenLock)
            {
                case Screenlocation.Edge:
                    // Pushed out from the centre along its direction until it meets the border
                    // (straight behind the camera: the bottom).
                    Vector2 dir = new Vector2(vp.x - 0.5f, vp.y - 0.5f);
                    float reach = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
                    dir = reach > 0f ? dir * (0.5f / reach) : new Vector2(0f, -0.5f);
                    vp.x = 0.5f + dir.x;
                    vp.y = 0.5f + dir.y;
                    break;
                case Screenlocation.Top: vp.y = 1f; break;
                case Screenlocation.Bottom: vp.y = 0f; break;
                case Screenlocation.Left: vp.x = 0f; break;
                case Screenlocation.Right: vp.x = 1f; break;
            }
            if (outOfScreenLock != Screenlocation.None)
            {
                vp.x = Mathf.Clamp01(vp.x);
                vp.y = Mathf.Clamp01(vp.y);
            }
        }

        transform.position = JECameraManager.UICamera.ViewportToWorldPoint(new Vector3(vp.x, vp.y, 0f));
        Vector3 local = transform.localPosition;
        transform.localPosition = new Vector3(local.x, local.y, 0f);
    }
}

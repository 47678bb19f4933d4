// Stand-in for Unity's input (UnityEngine.Input): keys, mouse, axes, touches, gyro and acceleration, all set by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's key codes is declared here; other Unity key names do not exist in
    /// this stub.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 rotationRate { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
        public Vector3 gravity { get; set; }
    }

    // The host sets the held state (SetKey, SetMouseButton, SetAxis, mousePosition, SetTouches, gyro, acceleration)
    // between frames; EngineBeginFrame turns what changed since the last frame into this frame's Down/Up edges.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSince = new HashSet<KeyCode>(), releasedSince = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();
        static bool touchesSet;

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        // Where mouse button 0 was when it last went down (GUI.Button needs press and release inside).
        internal static Vector3 mouseDownPosition { get; private set; }

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld && held.Add(key)) pressedSince.Add(key);
            else if (!isHeld && held.Remove(key)) releasedSince.Add(key);
        }

        public static void SetMouseButton(int button, bool isHeld) { SetKey(KeyCode.Mouse0 + button, isHeld); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        // The touches of this frame; a touch not set again before the next frame turns Stationary (Ended/Canceled ones go).
        public static void SetTouches(params Touch[] touches)
        {
            touchList.Clear();
            touchList.AddRange(touches);
            touchesSet = true;
        }

        public static void Clear()
        {
            held.Clear(); pressedSince.Clear(); releasedSince.Clear(); down.Clear(); up.Clear();
            axes.Clear(); touchList.Clear(); touchesSet = false;
            mousePosition = acceleration = mouseDownPosition = Vector3.zero;
            gyro = new Gyroscope();
        }

        internal static void EngineBeginFrame()
        {
            down = new HashSet<KeyCode>(pressedSince);
            up = new HashSet<KeyCode>(releasedSince);
            pressedSince.Clear();
            releasedSince.Clear();
            if (down.Contains(KeyCode.Mouse0)) mouseDownPosition = mousePosition;
            if (!touchesSet)
            {
                touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
                for (int i = 0; i < touchList.Count; i++)
                {
                    Touch t = touchList[i];
                    t.phase = TouchPhase.Stationary;
                    t.deltaPosition = Vector2.zero;
                    touchList[i] = t;
                }
            }
            touchesSet = false;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // A set axis holds its value; "Horizontal"/"Vertical" otherwise follow the arrow and WASD keys.
        public static float GetAxisRaw(string axisName)
        {
            float value;
            if (axes.TryGetValue(axisName, out value)) return value;
            if (axisName == "Horizontal") return KeyAxis(KeyCode.RightArrow, KeyCode.D) - KeyAxis(KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical") return KeyAxis(KeyCode.UpArrow, KeyCode.W) - KeyAxis(KeyCode.DownArrow, KeyCode.S);
            // An axis that was never set and is neither Horizontal nor Vertical gives 0 here.
            // Unity instead derives Mouse X and Mouse Y from mouse motion and throws an
            // ArgumentException for a name missing from its Input Manager.
            return 0f;
        }

        /// <summary>
        /// There is no smoothing here, so the result always equals GetAxisRaw; Unity's GetAxis
        /// eases keyboard and joystick axes toward the raw value over time.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        static float KeyAxis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static int touchCount { get { return touchList.Count; } }

        public static Touch GetTouch(int index) { return touchList[index]; }
    }
}

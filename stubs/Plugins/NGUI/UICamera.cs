// Stand-in for NGUI's UICamera: raycasts mouse and touches through the UI cameras and sends OnPress, OnClick, OnDrag and OnDrop to the objects hit.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
        public GameObject pressed;
        internal Vector2 totalDelta;
        internal bool dragStarted;
        internal bool seen;
    }

    // The camera of the latest event.
    public static Camera currentCamera;
    // The pointer of the event being sent, null between events.
    public static MouseOrTouch currentTouch;
    // -1, -2, -3: left, right, middle mouse button; 0 and up: finger ids.
    public static int currentTouchID = -1;
    public static RaycastHit lastHit;
    // Receives a copy of every event sent to another object.
    public static GameObject genericEventHandler;

    static readonly List<UICamera> mList = new List<UICamera>();
    static readonly MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
    static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

    Camera mCam;

    void Awake()
    {
        mCam = GetComponent<Camera>();
        if (currentCamera == null)
            currentCamera = mCam;
    }

    void OnEnable() { mList.Add(this); }

    void OnDisable() { mList.Remove(this); }

    void Update()
    {
        // One UICamera handles input for all of them each frame.
        mList.RemoveAll(c => c == null || c.mCam == null);
        if (mList.Count == 0 || mList[0] != this)
            return;
        mList.Sort((a, b) => b.mCam.depth.CompareTo(a.mCam.depth));

        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                MouseOrTouch t;
                if (!mTouches.TryGetValue(touch.fingerId, out t))
                    mTouches[touch.fingerId] = t = new MouseOrTouch();
                bool up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                Process(t, touch.fingerId, touch.position, touch.phase == TouchPhase.Began, up, 40f);
                if (up)
                    mTouches.Remove(touch.fingerId);
            }
        }
        else
        {
            Vector2 pos = Input.mousePosition;
            for (int b = 0; b < 3; b++)
                Process(mMouse[b], -1 - b, pos, Input.GetMouseButtonDown(b), Input.GetMouseButtonUp(b), 4f);
        }
        currentTouch = null;
        currentTouchID = -1;
    }

    // A drag starts once the pointer has moved dragThreshold pixels since the press; a dragged press is no click.
    static void Process(MouseOrTouch t, int id, Vector2 pos, bool down, bool up, float dragThreshold)
    {
        t.delta = t.seen ? pos - t.pos : Vector2.zero;
        t.pos = pos;
        t.seen = true;
        if (!down && !up && t.pressed == null)
            return;

        currentTouch = t;
        currentTouchID = id;
        if (down || up)
            t.current = Raycast(pos);

        if (down)
        {
            t.pressed = t.current;
            t.totalDelta = Vector2.zero;
            t.dragStarted = false;
            Notify(t.pressed, "OnPress", true);
        }
        else if (t.pressed != null && t.delta != Vector2.zero)
        {
            t.totalDelta += t.delta;
            if (!t.dragStarted && t.totalDelta.magnitude > dragThreshold)
                t.dragStarted = true;
            if (t.dragStarted)
                Notify(t.pressed, "OnDrag", t.delta);
        }

        if (up)
        {
            Notify(t.pressed, "OnPress", false);
            if (!t.dragStarted && t.current == t.pressed)
                Notify(t.pressed, "OnClick", null);
            else if (t.dragStarted && t.current != t.pressed)
                Notify(t.current, "OnDrop", t.pressed);
            t.pressed = null;
        }
    }

    // The nearest hit of the deepest camera that hits anything, on the layers the camera renders.
    static GameObject Raycast(Vector2 pos)
    {
        foreach (UICamera uc in mList)
        {
            Camera cam = uc.mCam;
            if (!cam.enabled)
                continue;
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(pos), out hit, cam.farClipPlane, cam.cullingMask))
            {
                currentCamera = cam;
                lastHit = hit;
                return hit.collider.gameObject;
            }
        }
        if (mList.Count > 0)
            currentCamera = mList[0].mCam;
        lastHit = default(RaycastHit);
        return null;
    }

    static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy)
            return;
        Send(go, funcName, obj);
        if (genericEventHandler != null && genericEventHandler != go)
            Send(genericEventHandler, funcName, obj);
    }

    static void Send(GameObject go, string funcName, object obj)
    {
        if (obj == null)
            go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}

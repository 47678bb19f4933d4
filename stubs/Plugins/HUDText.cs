// Stand-in for NGUI's HUD Text add-on (HUDText, HUDRoot, UIFollowTarget): texts that rise, fade and go, and a UI object that follows a world target.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    const float FadeTime = 1f;
    const float RiseSpeed = 40f;

    class Entry
    {
        public UILabel label;
        public Color color;
        public float start;
        public float stay;
    }

    readonly List<Entry> mEntries = new List<Entry>();

    public int ActiveEntries { get { return mEntries.Count; } }

    /// <summary>
    /// Each call makes its own label with a fixed one-second linear fade and a steady rise, where
    /// the add-on shapes offset, alpha and scale with its curves.
    /// </summary>
    public void Add(object value, Color color, float stayDuration = 0f)
    {
        GameObject go = new GameObject("HUDText entry");
        go.layer = gameObject.layer;
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        Entry e = new Entry { label = go.AddComponent<UILabel>(), color = color, start = Time.time, stay = stayDuration };
        e.label.text = value != null ? value.ToString() : "";
        e.label.color = color;
        mEntries.Add(e);
    }

    void Update()
    {
        for (int i = mEntries.Count - 1; i >= 0; i--)
        {
            Entry e = mEntries[i];
            float age = Time.time - e.start;
            if (e.label == null || age >= e.stay + FadeTime)
            {
                if (e.label != null)
                    Destroy(e.label.gameObject);
                mEntries.RemoveAt(i);
                continue;
            }
            Color c = e.color;
            c.a *= age <= e.stay ? 1f : 1f - (age - e.stay) / FadeTime;
            e.label.color = c;
            e.label.transform.localPosition = new Vector3(0f, age * RiseSpeed, 0f);
        }
    }
}

public class HUDRoot : MonoBehaviour
{
    public static GameObject go;

    void Awake() { go = gameObject; }

    void OnDestroy()
    {
        if (go == gameObject)
            go = null;
    }
}

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;
    public HUDText special;

    void LateUpdate()
    {
        if (target == null || gameCamera == null || uiCamera == null)
            return;
        Vector3 vp = gameCamera.WorldToViewportPoint(target.position);
        if (vp.z <= 0f)
            return;
        transform.position = uiCamera.ViewportToWorldPoint(vp);
        Vector3 local = transform.localPosition;
        transform.localPosition = new Vector3(local.x, local.y, 0f);
    }
}

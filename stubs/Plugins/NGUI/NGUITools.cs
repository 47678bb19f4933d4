// Stand-in for NGUI's NGUITools: child creation, parent lookup, and the sound/music volumes kept in PlayerPrefs.
using UnityEngine;

public static class NGUITools
{
    static GameObject mSoundHost;

    public static float soundVolume
    {
        get { return PlayerPrefs.GetFloat("Sound", 1f); }
        set { PlayerPrefs.SetFloat("Sound", value); }
    }

    public static float musicVolume
    {
        get { return PlayerPrefs.GetFloat("Music", 1f); }
        set { PlayerPrefs.SetFloat("Music", value); }
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T existing = go.GetComponent<T>();
        return existing != null ? existing : go.AddComponent<T>();
    }

    // Plays the clip at soundVolume on an AudioSource of its own, which the caller may keep and replay.
    public static AudioSource PlaySound(AudioClip clip)
    {
        if (clip == null)
            return null;
        if (mSoundHost == null)
        {
            mSoundHost = new GameObject("NGUI Sound");
            Object.DontDestroyOnLoad(mSoundHost);
        }
        AudioSource source = mSoundHost.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = soundVolume;
        source.Play();
        return source;
    }

    // A copy of prefab under parent, at the parent's origin with unit scale, on the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
                return comp;
        }
        return null;
    }

    // NGUI re-finds the panel of each widget below go; widgets here have no panel or geometry to refresh.
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}

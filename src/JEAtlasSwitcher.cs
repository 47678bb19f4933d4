/*
 * Points each listed UIAtlas at its replacement atlas. This happens at once in Awake, or, when
 * runBeforeLevelLoad is set, later when RunBeforeLevelSwitch is called.
 */
using UnityEngine;

public class JEAtlasSwitcher : MonoBehaviour 
{
    [System.Serializable]
    public class AtlasRef
    {
        public UIAtlas CurrentAtlas;
        public UIAtlas ReplacementAtlas;
    }

    public AtlasRef[]   atlasChanges;
    public bool         runBeforeLevelLoad;

    /// <summary>
    /// Holds the one pending switcher. A later Awake with the flag set overwrites it, and
    /// RunBeforeLevelSwitch clears it after running.
    /// </summary>
    private static JEAtlasSwitcher switcher = null;

    void Awake()
    {
        if (runBeforeLevelLoad)
        {
            switcher = this;
        }
        else
        {
            this.Run();
        }
    }

    public static void RunBeforeLevelSwitch()
    {
        if (switcher != null)
        {
            switcher.Run();
        }

        switcher = null;
    }

    public void Run()
    {
        foreach (AtlasRef change in atlasChanges)
        {
            change.CurrentAtlas.replacement = change.ReplacementAtlas;
        }
    }
}

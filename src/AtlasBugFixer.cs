/*
 * Inspector-editable data: arrays pairing UI atlas and font references with name strings, plus a
 * flag named for disabling in the editor.
 */
using UnityEngine;

public class AtlasBugFixer : MonoBehaviour
{
    [System.Serializable]
    public class AtlasRef
    {
        public UIAtlas ReferenceAtlas;
        public string AtlasName;
    }

    [System.Serializable]
    public class FontRef
    {
        public UIFont ReferenceFont;
        public string FontName;
    }

    public AtlasRef[] atlases;
    public FontRef[] fontes;
    public bool disableInEditor = true;

    void Awake()
    {
    }
}

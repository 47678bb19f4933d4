// Stand-in for Unity's rendering side (Renderer, Material, Shader, Texture, ParticleSystem, Terrain, quality and render
// settings, Gizmos): nothing is drawn; each holds its state, and Renderer.material gives the renderer its own copy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        internal Shader() { }

        public static Shader Find(string name)
        {
            if (!loaded.TryGetValue(name, out Shader s)) loaded[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        // The renderer whose instance this is (see Renderer.material).
        internal Renderer owner;
        Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : default(Color); }
        public bool HasProperty(string propertyName) { return colors.ContainsKey(propertyName); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // There is no frame buffer to read: the texture stays as created.
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        // Reading gives this renderer its own copy of the shared material, made once, as Unity does.
        public Material material
        {
            get
            {
                if (sharedMaterial == null) return null;
                if (sharedMaterial.owner != this)
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)", owner = this };
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) { Set(true, withChildren); }
        public void Stop(bool withChildren = true) { Set(false, withChildren); }

        void Set(bool playing, bool withChildren)
        {
            if (!withChildren) { isPlaying = playing; return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.isPlaying = playing;
        }
    }

    // A flat blank placeholder: its surface lies at its own height everywhere.
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain { get { return FindObjectOfType<Terrain>(); } }

        // As in Unity the height is relative to the terrain's position, so a flat terrain answers 0.
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }

    public static class RenderSettings
    {
        public static bool fog;
    }

    public static class QualitySettings
    {
        public static float lodBias = 1f;
    }

    // Editor-only drawing: nothing is drawn, the colour is kept.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

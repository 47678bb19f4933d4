// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle): records what is drawn each frame; buttons answer the host's mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public class Drawn
        {
            public string kind, text;
            public Rect rect;
            public Texture texture;
            public Color color;
            public int depth;
        }

        // What OnGUI drew this frame, in GUI coordinates (y down, before GUI.matrix); cleared before each frame's OnGUI.
        public static readonly List<Drawn> drawn = new List<Drawn>();
        static readonly Stack<Rect> groups = new Stack<Rect>();
        static bool clickUsed;
        internal static float layoutY;

        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        internal static void EngineBeginGUI()
        {
            drawn.Clear();
            groups.Clear();
            clickUsed = false;
            layoutY = 0f;
        }

        static Vector2 Offset { get { return groups.Count > 0 ? new Vector2(groups.Peek().x, groups.Peek().y) : Vector2.zero; } }

        internal static Rect Record(string kind, Rect r, string text, Texture texture)
        {
            Vector2 o = Offset;
            Rect abs = new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
            drawn.Add(new Drawn { kind = kind, rect = abs, text = text, texture = texture, color = color, depth = depth });
            return abs;
        }

        // A click is mouse button 0 going up this frame (Input.GetMouseButtonUp(0)) with both the press and the release
        // position inside the button; Input.mousePosition has y up, so it is flipped (Screen.height - y) into GUI space
        // and taken through GUI.matrix.inverse. The first button hit uses the click, as Unity's event is used.
        static bool Hit(Rect abs)
        {
            if (clickUsed || !Input.GetMouseButtonUp(0)) return false;
            Vector2 release = ToGui(Input.mousePosition), press = ToGui(Input.mouseDownPosition);
            bool inGroup = groups.Count == 0 || (groups.Peek().Contains(release) && groups.Peek().Contains(press));
            return clickUsed = inGroup && abs.Contains(release) && abs.Contains(press);
        }

        static Vector2 ToGui(Vector3 mouse)
        {
            Vector3 p = matrix.inverse.MultiplyPoint3x4(new Vector3(mouse.x, Screen.height - mouse.y, 0f));
            return new Vector2(p.x, p.y);
        }

        public static bool Button(Rect position, string text) { return Hit(Record("Button", position, text, null)); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, null); }
        public static void Box(Rect position, string text) { Record("Box", position, text, null); }
        public static void DrawTexture(Rect position, Texture image) { Record("Texture", position, null, image); }

        public static void BeginGroup(Rect position)
        {
            Vector2 o = Offset;
            groups.Push(new Rect(position.x + o.x, position.y + o.y, position.width, position.height));
        }

        public static void EndGroup() { groups.Pop(); }
    }

    public static class GUILayout
    {
        // Labels stack down the screen from the top left, one line each.
        public static void Label(string text)
        {
            GUI.Record("Label", new Rect(0f, GUI.layoutY, Screen.width, 20f), text, null);
            GUI.layoutY += 20f;
        }
    }
}

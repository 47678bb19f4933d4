// Stand-in for the Unity player loop: UnityHost steps frames (Start, FixedUpdate, physics, Update, coroutines and
// Invokes, LateUpdate, OnGUI, destruction), loads the scenes registered by the caller, and counts what was logged.
// Also Time, Debug, Application, coroutines and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class UnityHost
    {
        public static float FrameTime = 0.02f;
        public static bool Echo = true;
        public static readonly List<string> Log = new List<string>();
        public static int Exceptions, Errors;
        public static bool QuitRequested;
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly SortedDictionary<int, KeyValuePair<string, Action>> scenes = new SortedDictionary<int, KeyValuePair<string, Action>>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

        public static void RegisterScene(int index, string name, Action build) { scenes[index] = new KeyValuePair<string, Action>(name, build); }
        internal static int SceneCount { get { return scenes.Count; } }
        internal static int SceneIndex(string name)
        {
            foreach (var s in scenes) if (s.Value.Key == name) return s.Key;
            return -1;
        }

        // Empties the scene and the engine's own state (time, input, logs, registered scenes).
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear(); pendingDestroy.Clear(); coroutines.Clear(); invokes.Clear(); loads.Clear(); scenes.Clear();
            Log.Clear(); OpenedUrls.Clear(); Exceptions = Errors = 0; QuitRequested = false;
            Time.Reset();
            FrameTime = 0.02f;
            Screen.SetResolution(1280, 720, true);
            Screen.lockCursor = false;
            Screen.autorotateToPortrait = Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeLeft = Screen.autorotateToLandscapeRight = true;
            Cursor.visible = true;
            RenderSettings.fog = false;
            QualitySettings.lodBias = 1f;
            Input.Clear();
            Physics.EngineReset();
            Application.loadedLevel = -1; Application.loadedLevelName = "";
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static void RunFor(float seconds) { Step(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime))); }
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
            return condition();
        }

        static IEnumerable<T> Live<T>() where T : Component
        {
            return objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<T>().Where(c => !c.destroyed && c.IsEnabled && c.gameObject.activeInHierarchy);
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in Live<MonoBehaviour>().ToList())
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, null);
        }

        static void Frame()
        {
            float dt = FrameTime * Time.timeScale;
            Time.Advance(FrameTime, dt);
            Input.EngineBeginFrame();
            foreach (MonoBehaviour mb in Live<MonoBehaviour>().ToList())
                if (mb.awoken && !mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start", null);
                }
            // FixedUpdate and physics run exactly once per frame whenever scaled time moves, using
            // the whole frame delta; Unity instead runs them zero or more times per frame from a
            // fixed-timestep accumulator.
            if (dt > 0f)
            {
                Time.inFixedStep = true;
                Each("FixedUpdate");
                Time.inFixedStep = false;
                Physics.EngineStep(dt);
            }
            Each("Update");
            foreach (Component c in Live<Component>().ToList()) c.EngineUpdate(dt);
            RunCoroutines();
            RunInvokes();
            Each("LateUpdate");
            GUI.EngineBeginGUI();
            Each("OnGUI");
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (var due in pendingDestroy.Where(p => p.Value <= Time.time).ToList())
            {
                pendingDestroy.Remove(due);
                DestroyNow(due.Key);
            }
            foreach (AsyncOperation op in PendingLoads())
            {
                // Progress climbs by a flat 0.3 each frame whatever the scene holds, whereas
                // Unity's value follows the real loading work.
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                if (op.progress < 0.9f || !op.allowSceneActivation) continue;
                loads.Remove(op);
                Load(op.sceneIndex, op.additive);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        // The loads queued before this frame's end, then the ones (not async) that the scenes just loaded ask for in
        // their Awake: those come in with them, before their objects start, as the game expects of Unity.
        static IEnumerable<AsyncOperation> PendingLoads()
        {
            var seen = new HashSet<AsyncOperation>(loads);
            for (List<AsyncOperation> pass = loads.ToList(); pass.Count > 0; pass = loads.Where(o => o.progress >= 0.9f && seen.Add(o)).ToList())
                foreach (AsyncOperation op in pass) yield return op;
        }

        internal static AsyncOperation QueueLoad(int index, bool additive, bool immediate)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                return new AsyncOperation { isDone = true, progress = 1f };
            }
            var op = new AsyncOperation { sceneIndex = index, additive = additive };
            if (immediate) op.progress = 0.9f;
            loads.Add(op);
            return op;
        }

        static void Load(int index, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
                Application.loadedLevel = index;
                Application.loadedLevelName = scenes[index].Key;
                Time.timeSinceLevelLoadStart = Time.time;
            }
            try { scenes[index].Value(); }
            catch (Exception e) { Debug.LogException(e); }
            if (!additive)
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed) go.SendMessage("OnLevelWasLoaded", index, SendMessageOptions.DontRequireReceiver);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var tree = go.transform.SelfAndDescendants().Reverse().ToList();
                foreach (Transform t in tree)
                    if (t.gameObject.activeInHierarchy) t.gameObject.ActivationChanged(false);
                foreach (Transform t in tree)
                    foreach (Component c in t.gameObject.components.ToArray())
                        if (c.awoken && !c.destroyed) Messages.Send(c, "OnDestroy", null);
                go.transform.Attach(null);
                foreach (Transform t in tree) MarkDestroyed(t.gameObject);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c.gameObject.activeInHierarchy) c.Deactivate();
                if (c.awoken) Messages.Send(c, "OnDestroy", null);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                invokes.RemoveAll(i => i.owner == (object)c);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutines(mb, null); invokes.RemoveAll(i => i.owner == mb); }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && (which == null || which(c))).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || co.frame == Time.frameCount || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) continue;
                if (!Ready(co.waiting)) continue;
                Advance(co);
            }
        }

        static bool Ready(object waiting)
        {
            switch (waiting)
            {
                case WaitForSeconds w: return Time.time >= w.resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the coroutine up to its next yield; nested enumerators run at once, as Unity runs them.
        static void Advance(Coroutine co)
        {
            co.waiting = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); break; }
                if (!more) { co.stack.Pop(); continue; }
                object value = top.Current;
                if (value is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (value is WaitForSeconds w) w.resumeAt = Time.time + w.seconds;
                co.waiting = value;
                co.frame = Time.frameCount;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (!invokes.Contains(inv) || inv.owner.destroyed || !inv.owner.gameObject.activeInHierarchy) continue;
                if (inv.repeat >= 0f) inv.at += Mathf.Max(inv.repeat, 0.0001f);
                else invokes.Remove(inv);
                if (!Messages.Send(inv.owner, inv.method, null))
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        internal static void Write(string line, bool error)
        {
            Log.Add(line);
            if (Echo) (error ? Console.Error : Console.Out).WriteLine(line);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This sums the stepped frame times instead of reading the wall clock, so it stands still
        /// between Step calls; Unity's value is real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - timeSinceLevelLoadStart; } }
        /// <summary>
        /// There is no smoothing here, only the last scaled frame delta; Unity returns a smoothed
        /// average.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDelta; } }
        /// <summary>
        /// This is the same as time here, while Unity gives the time at which the latest
        /// FixedUpdate began.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static int frameCount { get; private set; }
        internal static bool inFixedStep;
        internal static float timeSinceLevelLoadStart;
        static float frameDelta;

        internal static void Advance(float unscaled, float scaled)
        {
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            frameDelta = scaled;
            // Each frame overwrites this with the scaled delta, so a value the game sets lasts
            // only until the next Step; in Unity it is a setting the engine leaves alone.
            fixedDeltaTime = scaled;
            time += scaled;
            frameCount++;
        }
        internal static void Reset()
        {
            time = unscaledTime = frameDelta = unscaledDeltaTime = timeSinceLevelLoadStart = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This is always false here, while Unity reports true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { UnityHost.Write(Convert.ToString(message), false); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { UnityHost.Write("Warning: " + message, false); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { UnityHost.Errors++; UnityHost.Write("Error: " + message, true); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { UnityHost.Exceptions++; UnityHost.Write("Exception: " + exception, true); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        // Editor-only drawing: nothing to draw on.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static int levelCount { get { return UnityHost.SceneCount; } }
        /// <summary>
        /// This stays false even while a load is queued, unlike Unity, which reports true during a
        /// level load.
        /// </summary>
        public static bool isLoadingLevel { get { return false; } }
        /// <summary>
        /// This, isMobilePlatform and platform are fixed, so code always sees an Android player
        /// outside the editor; Unity reports the platform it is actually running on.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// This is settable and sits under the system temp folder, whereas in Unity the property is
        /// read-only and chosen per platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-stand-in");
        /// <summary>
        /// This and runInBackground are only stored; nothing reads them to pace frames or pause,
        /// unlike Unity.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        static int Index(string name)
        {
            int i = UnityHost.SceneIndex(name);
            if (i < 0) Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }
        public static void LoadLevel(int index) { UnityHost.QueueLoad(index, false, true); }
        public static void LoadLevel(string name) { int i = Index(name); if (i >= 0) LoadLevel(i); }
        public static AsyncOperation LoadLevelAsync(int index) { return UnityHost.QueueLoad(index, false, false); }
        public static AsyncOperation LoadLevelAsync(string name) { int i = Index(name); return i >= 0 ? LoadLevelAsync(i) : null; }
        public static void LoadLevelAdditive(int index) { UnityHost.QueueLoad(index, true, true); }
        public static void LoadLevelAdditive(string name) { int i = Index(name); if (i >= 0) LoadLevelAdditive(i); }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return UnityHost.QueueLoad(index, true, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { int i = Index(name); return i >= 0 ? LoadLevelAdditiveAsync(i) : null; }

        /// <summary>
        /// This sets a flag and sends OnApplicationQuit at once while frames keep stepping; a Unity
        /// player sends that message and then shuts down, and the Unity editor ignores the call.
        /// </summary>
        public static void Quit()
        {
            UnityHost.QuitRequested = true;
            foreach (GameObject go in UnityHost.objects.ToArray())
                if (!go.destroyed) go.SendMessage("OnApplicationQuit", null, SendMessageOptions.DontRequireReceiver);
        }
        /// <summary>
        /// The URL is only recorded here, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { UnityHost.OpenedUrls.Add(url); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float resumeAt;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    /// <summary>
    /// Ready has no case for this, so a coroutine that yields it resumes on the next frame's
    /// coroutine pass; Unity resumes it at the end of the same frame, after rendering.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// This likewise falls to Ready's default and resumes on the next coroutine pass after Update,
    /// not right after the next FixedUpdate as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        internal bool additive;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute
    {
        public MultilineAttribute() { }
        public MultilineAttribute(int lines) { }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
        }
    }
}

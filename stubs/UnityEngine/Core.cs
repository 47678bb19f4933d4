// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour):
// destroyed objects compare equal to null, components by type, activation messages, Instantiate with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId;
        string objectName = "";
        internal bool destroyed;
        internal bool keepOnLoad;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return instanceId != 0 ? instanceId : instanceId = ++nextId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return GetInstanceID(); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, null, null, parent); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, position, rotation, null); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            UnityHost.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { UnityHost.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var live = UnityHost.objects.Where(g => !g.destroyed && g.activeInHierarchy);
            if (typeof(GameObject).IsAssignableFrom(type)) return live.ToArray();
            return live.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            UnityHost.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        internal void SetActiveSilently(bool value) { activeSelfValue = value; }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            var before = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            var was = before.Select(g => g.activeInHierarchy).ToList();
            activeSelfValue = value;
            for (int i = 0; i < before.Count; i++)
                if (before[i].activeInHierarchy != was[i]) before[i].ActivationChanged(!was[i]);
        }

        internal void ActivationChanged(bool nowActive)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                if (nowActive) c.Activate();
                else c.Deactivate();
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Serialization.FillDefaults(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.components).Where(type.IsInstanceOfType).ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            return default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (!c.destroyed && Messages.Send(c, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (Transform t in transform.SelfAndDescendants(false))
                t.gameObject.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            foreach (GameObject go in UnityHost.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (!path.Contains('/')) { if (go.name == path) return go; continue; }
                if (go.transform.parent == null && (path.StartsWith(go.name + "/")))
                {
                    Transform t = go.transform.Find(path.Substring(go.name.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return UnityHost.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        internal bool awoken, started;
        internal virtual bool IsEnabled { get { return true; } }
        internal virtual void EngineUpdate(float dt) { }
        // Engine components rebuild per-instance state here after Instantiate copied their fields.
        internal virtual void AfterClone(Component original) { }

        internal void Activate()
        {
            if (!awoken) { awoken = true; Messages.Send(this, "Awake", null); }
            if (!destroyed && IsEnabled && gameObject.activeInHierarchy) Messages.Send(this, "OnEnable", null);
        }
        internal void Deactivate()
        {
            if (awoken && IsEnabled) Messages.Send(this, "OnDisable", null);
            if (this is MonoBehaviour mb) UnityHost.StopCoroutines(mb, null);
        }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }
        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, parameter, options); }

        public Renderer renderer { get { return gameObject.renderer; } }
        public Collider collider { get { return gameObject.collider; } }
        public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
        public Animation animation { get { return gameObject.animation; } }
        public Camera camera { get { return gameObject.camera; } }
        public AudioSource audio { get { return gameObject.audio; } }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal override bool IsEnabled { get { return enabledValue; } }
        public bool isActiveAndEnabled { get { return enabledValue && gameObject.activeInHierarchy; } }
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (destroyed || !awoken || !gameObject.activeInHierarchy) return;
                Messages.Send(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return UnityHost.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return UnityHost.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { UnityHost.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { UnityHost.StopCoroutines(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { UnityHost.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { UnityHost.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { UnityHost.invokes.Add(new UnityHost.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = -1f }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            UnityHost.invokes.Add(new UnityHost.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }
        public void CancelInvoke() { UnityHost.invokes.RemoveAll(i => i.owner == (object)this); }
        public void CancelInvoke(string methodName) { UnityHost.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
        public bool IsInvoking() { return UnityHost.invokes.Any(i => i.owner == (object)this); }
        public bool IsInvoking(string methodName) { return UnityHost.invokes.Any(i => i.owner == (object)this && i.method == methodName); }
    }

    // Finds and calls the messages the engine sends by name: the most-derived declaration, private ones included.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            MethodInfo fallback = null;
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == argCount) { found = m; break; }
                    if (n <= 1 && fallback == null) fallback = m;
                }
            return cache[key] = found ?? fallback;
        }

        // Calls the message on one component; false when the component has no such method.
        internal static bool Send(Component target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return false;
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) UnityHost.StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }
    }

    // Unity's serializer in plain terms: which fields a scene or a prefab keeps, defaults for scene objects, and copies for Instantiate.
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }
        // Engine and plug-in components keep all their state in a copy; the game's own scripts follow Unity's field rules.
        static bool CopiesAll(Type t) { return IsEngineType(t) || t.Assembly.GetName().Name == "Plugins"; }

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool all = CopiesAll(t);
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly;
                    if (all || (serialized && IsSerializable(f.FieldType))) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (IsEngineType(t) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract;
        }

        static bool IsPlainClass(Type t)
        {
            return t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        // A scene object's null arrays, lists, strings and [Serializable] class fields come up empty, as Unity's serializer leaves them.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7 || IsEngineType(target.GetType())) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (IsEngineType(f.DeclaringType) || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object value = Activator.CreateInstance(t, true);
                    f.SetValue(target, value);
                    FillDefaults(value, depth + 1);
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return copy;
                case IDictionary dict:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) newDict[CloneValue(e.Key, map, depth)] = CloneValue(e.Value, map, depth);
                    return newDict;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CloneValue(item, map, depth));
                    return newList;
            }
            if (depth < 7 && IsPlainClass(value.GetType()))
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }

    // Instantiate: clones a hierarchy with its components' fields; references inside the clone point into the clone.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.Attach(parent);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serialization.CopyFields(c, pair.Value, map);
                    ((Component)pair.Value).AfterClone(c);
                }
            foreach (Transform t in root.transform.SelfAndDescendants(true).ToList())
                if (t.gameObject.activeInHierarchy) t.gameObject.ActivationChanged(true);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true) { layer = source.layer, tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            go.SetActiveSilently(source.activeSelf);
            if (parent != null) go.transform.Attach(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b && !b.enabled) ((Behaviour)copy).enabled = false;
            }
            foreach (Transform child in source.transform.Children())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(original.GetType());
            Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

}

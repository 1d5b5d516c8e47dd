// Stand-in for the Unity engine's object model, frames, coroutines and scenes: only what the game,
// its start and its tests call. Not Unity; a plain host that runs the game's scripts in one process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o == null);
        public override string ToString() => name;

        internal Object CloneRaw() { var o = (Object)MemberwiseClone(); o.id = ++nextId; return o; }

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = EngineHost.CloneTree(source, map);
            foreach (var cc in map.Values.OfType<Component>().ToArray()) EngineHost.Remap(cc, map);
            copy.transform.parent = parent;
            EngineHost.Place(copy);
            return (T)map[original];
        }

        public static void Destroy(Object o)
        {
            if (o is GameObject go) EngineHost.DestroyTree(go);
            else if (o is Component c && !c.destroyed) { EngineHost.DestroyComponent(c); c.gameObject.components.Remove(c); }
        }

        public static void DontDestroyOnLoad(Object o)
        {
            Transform t = o is Component c ? c.transform : ((GameObject)o).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => FindObjectsOfType<T>();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, isPrefab;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject") : this(name, false) => EngineHost.objects.Add(this);

        /// <summary>An object outside the scene: a prefab, or a copy that Instantiate has yet to place.</summary>
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => !destroyed && !isPrefab && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) EngineHost.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeSelf) return;
                list.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return list.ToArray();
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value && activeInHierarchy) EngineHost.AwakenTree(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            routines.Add(c);
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine c)
        {
            if (c != null) c.done = true;
        }

        internal virtual void OnAwoken() { }
        internal virtual void AfterFrame() { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float resumeAt;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    /// <summary>The host-facing side of the stand-in: what a Unity player does around the scripts.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        public static bool QuitRequested { get; internal set; }
        public static float FixedDeltaTime = 0.02f;
        private static float physicsTime;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        /// <summary>Destroys every object and clears the engine's state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) DestroyTree(go);
            objects.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0; physicsTime = 0;
            QuitRequested = false;
            SceneManagement.SceneManager.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            Physics2D.Clear();
            Mirror.NetworkServer.active = Mirror.NetworkClient.active = false;
        }

        /// <summary>Runs one frame: Start, physics steps, Update, coroutines, LateUpdate, tweens, SyncVar hooks, scene loads.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in Live()) if (!b.started && Alive(b)) { b.started = true; Message(b, "Start"); }
            physicsTime += deltaTime;
            while (physicsTime >= FixedDeltaTime) { physicsTime -= FixedDeltaTime; Physics2D.Step(FixedDeltaTime); }
            foreach (var b in Live()) if (b.started && Alive(b)) Message(b, "Update");
            foreach (var b in Live())
                foreach (var c in b.routines.ToArray())
                    if (Alive(b)) Advance(c);
            foreach (var b in Live()) if (b.started && Alive(b)) Message(b, "LateUpdate");
            DG.Tweening.DOTween.Step(deltaTime);
            foreach (var b in Live()) if (Alive(b)) b.AfterFrame();
            SceneManagement.SceneManager.LoadPending();
        }

        private static List<MonoBehaviour> Live() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        private static bool Alive(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        internal static void Message(Component c, string method, params object[] args)
        {
            var key = (c.GetType(), method);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null,
                        args.Select(a => a.GetType()).ToArray(), null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Awaken(Component c)
        {
            if (c is not MonoBehaviour b || b.awoken) return;
            b.awoken = true;
            b.OnAwoken();
            Message(b, "Awake");
        }

        internal static void AwakenTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (go.activeInHierarchy) Awaken(c);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) AwakenTree(child.gameObject);
        }

        internal static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            objects.Remove(go);
            go.transform.parent = null;
        }

        /// <summary>An awoken script gets OnDestroy; then the component compares equal to null.</summary>
        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && b.awoken) Message(c, "OnDestroy");
            c.destroyed = true;
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)c.CloneRaw();
                cc.gameObject = copy;
                if (cc is MonoBehaviour b) { b.awoken = b.started = false; b.routines = new List<Coroutine>(); }
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Transform)) continue;
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
                    else if (v is Events.UnityEventBase e) f.SetValue(c, e.Copy());
                    else if (v is Material m) f.SetValue(c, new Material { color = m.color });
                }
        }

        internal static void Place(GameObject root)
        {
            void Register(GameObject g) { objects.Add(g); foreach (var ch in g.transform.children) Register(ch.gameObject); }
            Register(root);
            if (root.activeInHierarchy) AwakenTree(root);
        }

        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.wait != null)
                {
                    bool ready = c.wait switch
                    {
                        WaitForSeconds _ => Time.time >= c.resumeAt,
                        Coroutine other => other.done,
                        AsyncOperation op => op.isDone,
                        int frame => Time.frameCount > frame,
                        _ => true
                    };
                    if (!ready) return;
                    c.wait = null;
                }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; break; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case null: c.wait = Time.frameCount; return;
                    case WaitForSeconds w: c.wait = w; c.resumeAt = Time.time + w.seconds; return;
                    case IEnumerator nested: c.stack.Push(nested); break;
                    default: c.wait = top.Current; break;
                }
            }
            c.owner.routines.Remove(c);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string version => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        /// <summary>Host-facing: the start sets the axes that a device would.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class PlayerPrefs
    {
        /// <summary>Host-facing: the file the preferences are kept in.</summary>
        public static string FilePath = ".playerprefs";
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = System.IO.File.Exists(FilePath)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => System.IO.File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class JsonUtility
    {
        private static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json)
        {
            try { return System.Text.Json.JsonSerializer.Deserialize<T>(json, options); }
            catch (System.Text.Json.JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)] public class FormerlySerializedAs : Attribute { public FormerlySerializedAs(string oldName) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Host-facing: the scenes in build order.</summary>
        public static List<string> BuildScenes = new List<string>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        private static string pending;
        private static Scene active;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => pending = sceneName;
        public static void LoadScene(int sceneBuildIndex) => pending = BuildScenes[sceneBuildIndex];

        internal static void Clear() { pending = null; active = default; sceneLoaded = null; }

        /// <summary>Ends a requested load: every object not kept is destroyed, then sceneLoaded is raised.</summary>
        public static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (var go in EngineHost.objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray())
                EngineHost.DestroyTree(go);
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

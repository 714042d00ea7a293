/*
 * Stand-in for the Unity engine's core (not the engine): objects, game objects, components, the
 * transform, maths, time, input, the cursor and scenes, with only the members the plug-in calls.
 * Engine is the host's side: it loads scenes, runs frames (Update, LateUpdate, then OnGUI for
 * Layout, any mouse events and Repaint), presses keys and clicks for the next frame, and keeps
 * what GUI drew in the last Repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public Object() { Engine.all.Add(this); }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        /// <summary>
        /// The sort argument is ignored; results come in creation order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object =>
            Engine.all.OfType<T>().Where(o => inactive == FindObjectsInactive.Include || !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        /// <summary>
        /// Destruction happens at once here and no OnDestroy is sent; Unity destroys at the end of
        /// the frame and sends OnDestroy.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.comps.ToArray()) Destroy(c);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.isActiveAndEnabled) Engine.Send(b, "OnDisable");
                c.gameObject.comps.Remove(c);
            }
            o.destroyed = true;
            Engine.all.Remove(o);
        }

        /// <summary>
        /// Unity applies this only to root objects; here any object just has its scene set.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) =>
            ((o as Component)?.gameObject ?? (GameObject)o).scene = new SceneManagement.Scene { name = "DontDestroyOnLoad" };
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        bool activeSelf = true;
        public Transform transform { get; }
        public SceneManagement.Scene scene { get; internal set; }

        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManagement.SceneManager.GetActiveScene();
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Behaviours below whose active state changes get Awake (once), OnEnable or OnDisable.
        public void SetActive(bool value)
        {
            var before = Behaviours().ToDictionary(b => b, b => b.isActiveAndEnabled);
            activeSelf = value;
            foreach (var kv in before) Engine.Changed(kv.Key, kv.Value);
        }

        IEnumerable<Behaviour> Behaviours() =>
            comps.OfType<Behaviour>().Concat(transform.children.SelectMany(t => t.gameObject.Behaviours()));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            comps.Add(c);
            if (c is Behaviour b) Engine.Changed(b, false);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only whole names match here; Unity's Find also takes a path such as Parent/Child.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.all.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.comps.FirstOrDefault(c => c.GetType().Name == type);

        /// <summary>
        /// Inactive objects are included here, while Unity's overload without an argument leaves
        /// them out.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) found.AddRange(t.gameObject.comps.OfType<T>());
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default(T);
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        internal bool awoken;
        public bool enabled
        {
            get => on;
            set { bool was = isActiveAndEnabled; on = value; Engine.Changed(this, was); }
        }
        public bool isActiveAndEnabled => on && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform up;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// Position is not relative to the parent here, so a child does not move with its parent as
        /// it would in Unity.
        /// </summary>
        public Vector3 position;
        public Transform parent
        {
            get => up;
            set { up?.children.Remove(this); up = value; value?.children.Add(this); }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public float sqrMagnitude => x * x + y * y;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float k) => new Vector2(a.x * k, a.y * k);
        public static Vector2 operator /(Vector2 a, float k) => new Vector2(a.x / k, a.y / k);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public override string ToString() => "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Abs(float v) => Math.Abs(v);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float Round(float v) => (float)Math.Round(v);
        public static int RoundToInt(float v) => (int)Math.Round(v);
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static float Sin(float v) => (float)Math.Sin(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        /// <summary>
        /// Unity's SmoothStep blends from and to by t; here from and to are edges and the result
        /// runs from 0 to 1. SmoothStep(0, 10, 0.5) gives 5 in Unity but 0.00725 here.
        /// </summary>
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp((t - from) / (to - from), 0f, 1f);
            return t * t * (3f - 2f * t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum KeyCode { Return, UpArrow, DownArrow, KeypadEnter, F8, F9 }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        // The engine's mouse position counts up from the bottom of the screen.
        public static Vector3 mousePosition => new Vector3(Engine.mouse.x, Screen.height - Engine.mouse.y, 0f);
    }

    /// <summary>One thing GUI drew in the last Repaint, in screen coordinates.</summary>
    public struct Drawn
    {
        public string kind, text, font;
        public Rect rect;
        public float alpha;
    }

    /// <summary>The host's side of the engine.</summary>
    public static class Engine
    {
        internal static readonly List<Object> all = new List<Object>();
        internal static string activeScene = "";
        internal static Vector2 mouse;
        static HashSet<KeyCode> next = new HashSet<KeyCode>();
        static bool click;
        public static readonly List<Drawn> drawn = new List<Drawn>();

        /// <summary>Forgets every object and input: a new start of the game.</summary>
        public static void Reset()
        {
            all.Clear(); drawn.Clear(); next.Clear(); Input.down.Clear();
            activeScene = ""; click = false; mouse = new Vector2(0f, 0f);
            Time.unscaledTime = 0f; Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>Destroys the objects of the old scene, except those kept across loads.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in all.OfType<GameObject>().ToArray())
                if (go.scene.name != "DontDestroyOnLoad" && go.transform.parent == null) Object.Destroy(go);
            activeScene = name;
        }

        public static void PressKey(KeyCode k) => next.Add(k);
        public static void Click(float x, float y) { mouse = new Vector2(x, y); click = true; }

        public static void Frame()
        {
            Time.unscaledDeltaTime = 1f / 60f;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Input.down = next; next = new HashSet<KeyCode>();
            foreach (string m in new[] { "Update", "LateUpdate" })
                foreach (var b in Live()) Send(b, m);
            var events = click ? new[] { EventType.Layout, EventType.MouseDown, EventType.MouseUp, EventType.Repaint }
                : new[] { EventType.Layout, EventType.Repaint };
            foreach (EventType t in events)
            {
                Event.current = new Event { type = t, mousePosition = mouse };
                if (t == EventType.Repaint) drawn.Clear();
                foreach (var b in Live()) Send(b, "OnGUI");
            }
            click = false;
        }

        static List<MonoBehaviour> Live() => all.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();

        internal static void Changed(Behaviour b, bool was)
        {
            bool now = b.isActiveAndEnabled;
            // Awake waits here until the behaviour is also enabled; Unity sends Awake once the
            // object is active, even to a disabled behaviour.
            if (now && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (now && !was) Send(b, "OnEnable");
            if (!now && was) Send(b, "OnDisable");
        }

        // Message methods are private in the behaviours, so they are found by name; an exception
        // is logged and the frame goes on, as the engine does.
        internal static void Send(Object o, string message)
        {
            try { o.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(o, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Exception] " + e.InnerException); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public bool isLoaded => name != null;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}

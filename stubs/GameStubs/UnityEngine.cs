// Stand-in for the engine (UnityEngine), which only the game ships: plain objects that hold what
// the mod sets and reads. The scene is the list of live GameObjects, each with its components and
// a transform tree. No physics and no drawing; stubs/GameHost sets Screen, Time and the assets
// that Resources serves, and prints the scene and the UI.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color yellow => new Color(1f, 1f, 0f);
        public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    /// <summary>
    /// x, y is the corner with the smallest coordinates; Contains includes that edge only.
    /// </summary>
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Sqrt(float v) => (float)System.Math.Sqrt(v);
    }

    public static class Screen
    {
        public static int width, height;
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the start; the host advances it by one frame's length per frame.
        /// </summary>
        public static float time;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>
        /// For the host: an asset that the game ships under path.
        /// </summary>
        public static void Register(string path, Object asset) { _assets[path] = asset; }

        public static T Load<T>(string path) where T : Object => _assets.TryGetValue(path, out Object a) ? a as T : null;
    }

    public enum RenderMode { ScreenSpaceOverlay }
    public enum PrimitiveType { Sphere, Cube }
    public enum TextAnchor { MiddleLeft, MiddleCenter }
    public enum HorizontalWrapMode { Overflow }
    public enum VerticalWrapMode { Overflow }

    public class Object
    {
        public string name = "";

        /// <summary>
        /// Active GameObjects of type T, or the components of type T on active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.All.Where(g => g.activeInHierarchy))
            {
                if (go is T t) found.Add(t);
                found.AddRange(go.Components.OfType<T>());
            }
            return found.ToArray();
        }

        /// <summary>
        /// Takes the object and everything under it out of the scene at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var go = (GameObject)obj;
            foreach (GameObject g in go.Tree().ToList()) GameObject.All.Remove(g);
            go.transform.SetParent(null, false);
        }

        /// <summary>
        /// Nothing to do: the host never loads another scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The scene: every live GameObject, in the order it was made.
        /// </summary>
        public static readonly List<GameObject> All = new List<GameObject>();

        /// <summary>
        /// The first component is always the transform.
        /// </summary>
        internal readonly List<Component> Components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            All.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { _active = value; }

        /// <summary>
        /// Adding a RectTransform replaces the plain transform, keeping its place in the tree.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            if (c is Transform t && Components.Count > 0)
            {
                transform.MoveTo(t);
                Components[0] = t;
            }
            else
            {
                Components.Add(c);
            }
            return c;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This object's and its descendants' components, of active objects only.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component =>
            Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.Children.SelectMany(t => t.gameObject.Tree()));

        /// <summary>
        /// A shape with a collider and a renderer of its own material.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<Collider>().material = new PhysicMaterial();
            go.AddComponent<Renderer>().material = new Material();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        internal readonly List<Transform> Children = new List<Transform>();

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = p;
            p?.Children.Add(this);
        }

        /// <summary>
        /// Hands this transform's place, values and children on to t.
        /// </summary>
        internal void MoveTo(Transform t)
        {
            t.position = position;
            t.localScale = localScale;
            t.parent = parent;
            if (parent != null) parent.Children[parent.Children.IndexOf(this)] = t;
            foreach (Transform c in Children) c.parent = t;
            t.Children.AddRange(Children);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition;
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class Font : Object
    {
        /// <summary>
        /// There are no OS fonts to look up: the font is named after the first choice.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(Il2CppStringArray fontnames, int size) => new Font { name = fontnames[0] };
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public bool HasProperty(string property) => property == "_Color";
        public Color GetColor(string property) => color;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f;
    }

    public class Collider : Component
    {
        public PhysicMaterial material;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float mass = 1f;
    }

    public class Animator : Component
    {
        public float speed = 1f;
    }
}

// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform, textures
// and sprites) and UnityEngine.SceneManagement: plain objects in a list, no engine loop, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        private string _name = "";
        internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => $"{name} ({GetType().Name})";

        // As in Unity, a destroyed object compares equal to null.
        private static bool Dead(Object o) => o is null || o.Destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && Destroyed;
        public override int GetHashCode() => _id;

        /// <summary>Immediate: the object, its children and components are gone at once.</summary>
        public static void Destroy(Object obj) { if (!Dead(obj)) obj.Kill(); }
        public static void DestroyImmediate(Object obj) => Destroy(obj);
        internal virtual void Kill() => Destroyed = true;

        /// <summary>Marks the root of the object's tree to survive SceneManager.UnloadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var t = target is GameObject g ? g.transform : (target as Component)?.transform;
            if (t is null) return;
            while (t.parent is not null) t = t.parent;
            t.gameObject.Kept = true;
        }

        /// <summary>
        /// Deep-copies the tree. References from a copied component to an object inside the copied
        /// tree point to the copy; events start without listeners.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = original.CloneTree(map);
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(c);
                        if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                        else if (v is UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType()));
                    }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy;
        }

        internal Object CloneObject()
        {
            // MemberwiseClone copies every field, private and unserialized ones included, whereas
            // Unity's Instantiate carries over only serialized fields.
            var o = (Object)MemberwiseClone();
            o._id = ++_nextId;
            return o;
        }

        /// <summary>Components on active objects.</summary>
        public static Il2CppArrayBase<T> FindObjectsOfType<T>() where T : Object =>
            new(GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>());

        // host: all live root GameObjects, in creation order.
        public static List<GameObject> LiveRoots() => GameObject.All.Where(g => g.transform.parent is null).ToList();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> Components = new();
        internal bool Kept;
        private bool _active = true;

        public GameObject(string name) : this(name, true) { }
        public GameObject() : this("New Game Object", true) { }

        private GameObject(string name, bool withTransform)
        {
            this.name = name;
            All.Add(this);
            if (withTransform) Components.Add(new Transform { gameObject = this });
        }

        public int layer { get; set; }
        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity would also run OnEnable or OnDisable on the scripts of
        /// the object and its active children.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            if (c is Transform)
            {
                // A RectTransform takes the plain Transform's place, keeping parent and children.
                if (c is RectTransform rt && transform is not RectTransform) UseRect(rt);
                return transform as T;
            }
            if (c.NeedsRect && transform is not RectTransform) UseRect(new RectTransform());
            c.gameObject = this;
            Components.Add(c);
            return c;
        }

        private void UseRect(RectTransform rt)
        {
            var old = transform;
            rt.gameObject = this;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.Parent = old.Parent;
            rt.Children = old.Children;
            foreach (var child in rt.Children) child.Parent = rt;
            if (old.Parent is not null) old.Parent.Children[old.Parent.Children.IndexOf(old)] = rt;
            old.Destroyed = true;
            Components[0] = rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool all)
        {
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children)
                if (all || child.gameObject._active) child.gameObject.Collect(found, all);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.Parent)
                if (t.gameObject.GetComponent<T>() is { } c) return c;
            return default;
        }

        internal override void Kill()
        {
            transform.Parent?.Children.Remove(transform);
            transform.Parent = null;
            MarkTree();
            All.RemoveAll(g => g.Destroyed);
        }

        private void MarkTree()
        {
            Destroyed = true;
            foreach (var c in Components) c.Destroyed = true;
            foreach (var child in transform.Children) child.gameObject.MarkTree();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var go = new GameObject(name, false) { layer = layer, _active = _active };
            map[this] = go;
            foreach (var c in Components)
            {
                var k = (Component)c.CloneObject();
                k.gameObject = go;
                go.Components.Add(k);
                map[c] = k;
            }
            var t = go.transform;
            t.Parent = null;
            t.Children = new List<Transform>();
            foreach (var child in transform.Children)
            {
                var ct = child.gameObject.CloneTree(map).transform;
                ct.Parent = t;
                t.Children.Add(ct);
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary>UI components bring a RectTransform with them, as their Unity counterparts require.</summary>
        internal virtual bool NeedsRect => false;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void Kill()
        {
            gameObject.Components.Remove(this);
            Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal Transform Parent;
        internal List<Transform> Children = new();
        private Vector3 _localPosition;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => Parent;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// A root Transform always reports 0 here, while Unity gives its position among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => Parent?.Children.IndexOf(this) ?? 0;

        public void SetAsLastSibling()
        {
            if (Parent is null) return;
            Parent.Children.Remove(this);
            Parent.Children.Add(this);
        }

        /// <summary>A path of direct-child names, e.g. "Mask/Image"; inactive children count.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.Children.Find(c => c.name == part)) is null) return null;
            return t;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var pos = TransformPoint(Vector3.zero);
            var rot = WorldRotation;
            var scale = WorldScale;
            Parent?.Children.Remove(this);
            Parent = parent;
            parent?.Children.Add(this);
            if (!worldPositionStays) return;
            localRotation = Quaternion.Inverse(parent?.WorldRotation ?? Quaternion.identity) * rot;
            var ps = parent?.WorldScale ?? Vector3.one;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            localPosition = parent is null ? pos : parent.InverseTransformPoint(pos);
        }

        /// <summary>
        /// A root screen-space canvas is laid over the screen: its world space is screen pixels,
        /// its centre at the screen's centre, scaled by the canvas's scale factor.
        /// </summary>
        internal bool ScreenRoot(out float scale)
        {
            var canvas = gameObject.GetComponent<Canvas>();
            scale = canvas is null || canvas.scaleFactor <= 0 ? 1 : canvas.scaleFactor;
            return canvas is not null && canvas.renderMode != RenderMode.WorldSpace && canvas.IsRoot;
        }

        private Quaternion WorldRotation => ScreenRoot(out _) ? Quaternion.identity
            : Parent is null ? localRotation : Parent.WorldRotation * localRotation;

        private Vector3 WorldScale => ScreenRoot(out var s) ? new Vector3(s, s, s)
            : Parent is null ? localScale : Vector3.Scale(Parent.WorldScale, localScale);

        public Vector3 TransformPoint(Vector3 position)
        {
            if (ScreenRoot(out var s))
                return new Vector3(Screen.width / 2f + position.x * s, Screen.height / 2f + position.y * s, position.z * s);
            var p = localPosition + localRotation * Vector3.Scale(localScale, position);
            return Parent is null ? p : Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (ScreenRoot(out var s))
                return new Vector3((position.x - Screen.width / 2f) / s, (position.y - Screen.height / 2f) / s, position.z / s);
            if (Parent is not null) position = Parent.InverseTransformPoint(position);
            var p = Quaternion.Inverse(localRotation) * (position - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        // Unity refuses to destroy a Transform on its own.
        internal override void Kill() { }
    }

    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture2D : Object
    {
        private readonly Color[] _pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored, so this texture keeps no format and no mip
        /// levels, unlike Unity's.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && x < width && y >= 0 && y < height) _pixels[y * width + x] = color; }
        /// <summary>
        /// Out-of-range coordinates are always clamped here, whatever wrapMode holds; Unity clamps
        /// or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// The pivot, extrude and meshType arguments are dropped, so this Sprite has no pivot,
        /// unlike Unity's, which keeps the one it was given.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new() { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // host: destroys every live root GameObject not marked DontDestroyOnLoad.
        public static void UnloadScene()
        {
            foreach (var root in Object.LiveRoots())
                if (!root.Kept) Object.Destroy(root);
        }
    }
}

// Stand-in for UnityEngine's object model: Object (with Unity's == that makes a destroyed object equal
// null), GameObject, Component, Behaviour, MonoBehaviour, Transform, ScriptableObject, Resources and
// the active scene. Every live object is kept in one list, which is what cameras, lights, raycasts and
// scene changes look through.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object : Il2CppObjectBase
    {
        private static int _lastId;
        internal static readonly List<Object> Live = new List<Object>();
        private int _id;
        internal bool Destroyed, Kept;

        public Object() { _id = ++_lastId; Live.Add(this); }

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Destroyed, bn = b is null || b.Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && Destroyed;
        public override int GetHashCode() => _id;

        /// <summary>
        /// Removes the object at once, unlike Unity, where Destroy waits until the end of the
        /// frame, so later code in the same frame already sees it equal null.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);
        public static void DestroyImmediate(Object o)
        {
            if (!(o is null) && !o.Destroyed) o.Remove();
        }
        internal virtual void Remove() { Destroyed = true; Live.Remove(this); }

        public static void DontDestroyOnLoad(Object o)
        {
            // Marks a child as readily as a root, unlike Unity, which keeps only root objects; a
            // marked child still goes when SceneManager.Load destroys its unmarked root.
            if (o is GameObject go) go.Kept = true;
            else if (o is Component c) c.gameObject.Kept = true;
        }

        /// <summary>
        /// A component is cloned alone through MemberwiseClone and still points at the original's
        /// game object without joining its Components list, unlike Unity, which clones the whole
        /// game object and returns the matching component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

        // A copy with its own id: components copy their fields, game objects their whole tree.
        internal virtual Object Copy()
        {
            var o = (Object)MemberwiseClone();
            o._id = ++_lastId;
            o.Destroyed = o.Kept = false;
            Live.Add(o);
            return o;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            return c;
        }
        private void Attach(Component c) { c.gameObject = this; Components.Add(c); }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !_active) return;
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children) child.gameObject.Collect(found, includeInactive);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Every primitive but the cube gets a MeshCollider, unlike Unity, which gives spheres
            // a SphereCollider and capsules and cylinders a CapsuleCollider, and the mesh is an
            // empty Mesh named after the type.
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>();
            return go;
        }

        internal override Object Copy() => CopyUnder(null, name + "(Clone)");
        private GameObject CopyUnder(Transform parent, string copyName)
        {
            var go = new GameObject(copyName) { layer = layer, _active = _active };
            go.transform.SetParent(parent, false);
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            foreach (var c in Components)
                if (!(c is Transform)) go.Attach((Component)c.Copy());
            foreach (var child in transform.Children) child.gameObject.CopyUnder(go.transform, child.name);
            return go;
        }

        internal override void Remove()
        {
            foreach (var child in transform.Children.ToList()) child.gameObject.Remove();
            foreach (var c in Components.ToList()) c.Remove();
            transform.SetParent(null, false);
            base.Remove();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal override void Remove() { gameObject?.Components.Remove(this); base.Remove(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            // Only position and rotation are kept and localScale is left as it was, unlike Unity,
            // which also adjusts the scale to keep the world scale.
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Add(this);
        }

        public Matrix4x4 localToWorldMatrix
            => (_parent == null ? Matrix4x4.identity : _parent.localToWorldMatrix) * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix
            => Matrix4x4.InverseTRS(localPosition, localRotation, localScale) * (_parent == null ? Matrix4x4.identity : _parent.worldToLocalMatrix);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string Active = "Menu";
        public static Scene GetActiveScene() => new Scene { name = Active };

        // A single-mode load: every object not kept with DontDestroyOnLoad goes with the old scene.
        internal static void Load(string scene)
        {
            foreach (var o in Object.Live.OfType<GameObject>().ToList())
                if (o.transform.parent == null && !o.Kept) Object.Destroy(o);
            Active = scene;
        }
    }
}

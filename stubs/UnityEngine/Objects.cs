// Plain stand-in for the Unity engine: objects, components, the hierarchy and Instantiate.
// Not Unity's code; only what the project's scripts and the host need.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int min, int max) { } }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o)
        {
            if (o is GameObject go) Engine.DestroyLater(go);
            else if (o is Component c) Engine.DestroyLater(c);
            else if (o != null) o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            go.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var copy = Cloner.Clone(source, parent);
            if (original is GameObject) return copy as T;
            return copy.GetComponents<Component>()[Array.IndexOf(source.GetComponents<Component>(), original)] as T;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true, keep, asset, pendingDestroy;
        public Transform transform { get; }
        /// <summary>
        /// Layer and tag are plain fields that take any value here. In Unity, setting a layer
        /// outside 0 to 31 logs an error, and setting a tag that is not defined throws.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every new object gets a RectTransform here, unlike Unity, where a new GameObject
            // gets a plain Transform.
            transform = new RectTransform();
            Attach(transform);
            Engine.Register(this);
        }

        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelf_) return;
            var before = Engine.ActiveStates(this);
            activeSelf_ = value;
            Engine.ApplyActivation(before);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            // The name is copied once, so renaming the object later leaves its components' names
            // unchanged. In Unity, a component's name always reads and writes its GameObject's
            // name.
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)(type.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type));
            Attach(c);
            Engine.Created(c);
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault(c => !(c as Component).destroyed);
        public T[] GetComponents<T>() where T : class => components.OfType<T>().Where(c => !(c as Component).destroyed).ToArray();
        public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() where T : class
        {
            var result = new List<T>();
            foreach (var go in Engine.Subtree(this))
                if (go.activeInHierarchy || go == this) result.AddRange(go.GetComponents<T>());
            return result.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        internal virtual string Describe() => null;
    }

    public class Behaviour : Component
    {
        internal bool enabled_ = true, awoken, started;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (value == enabled_) return;
                bool was = isActiveAndEnabled;
                enabled_ = value;
                if (!was && isActiveAndEnabled) Engine.Enable(this);
                else if (was && !isActiveAndEnabled) Engine.Call(this, "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled_ && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObject.activeInHierarchy) return Coroutines.Start(this, routine);
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    public class Transform : Component
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parent_; set => SetParent(value); }
        public Transform root => parent_ == null ? this : parent_.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position; var rot = rotation;
            var before = Engine.ActiveStates(gameObject);
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
            // Only world position and rotation are restored. localScale is left as it was, so the
            // world scale changes under a scaled parent. Unity also adjusts the local scale so the
            // world scale stays the same.
            if (worldPositionStays) { position = pos; rotation = rot; }
            Engine.ApplyActivation(before);
        }

        public Vector3 lossyScale => parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);
        public Vector3 position
        {
            get => parent_ == null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        internal override string Describe() =>
            $"position {position} rotation {eulerAngles} localPosition {localPosition} localRotation {localEulerAngles} scale {localScale}";
    }

    public class RectTransform : Transform
    {
        // Screen-space rectangle of the element: anchoredPosition is its centre in pixels.
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition;
        public bool Contains(Vector2 p) =>
            Mathf.Abs(p.x - anchoredPosition.x) <= sizeDelta.x / 2 && Mathf.Abs(p.y - anchoredPosition.y) <= sizeDelta.y / 2;
    }

    // Copies a hierarchy with its components' field values; references into the copied hierarchy
    // (fields, and the targets of UnityEvent listeners) point at the copies.
    static class Cloner
    {
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            var copy = Copy(source, parent, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (_, to) in pairs) Remap(to, map);
            Engine.ApplyActivation(Engine.ActiveStates(copy, false));
            return copy;
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = (GameObject)RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
            typeof(GameObject).GetField("<transform>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(go, memberwise.Invoke(source.transform, null));
            go.name = source.name; go.layer = source.layer; go.tag = source.tag;
            go.activeSelf_ = source.activeSelf_;
            typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, new List<Component>());
            map[source] = go;
            foreach (var c in source.components)
            {
                // MemberwiseClone copies every field, private and unserialized ones included.
                // Remap only swaps whole field values, so a list or array field stays shared
                // between the original and the copy. Unity's Instantiate copies serialized fields,
                // giving the copy its own lists and arrays, and leaves unserialized fields at
                // their defaults.
                var cc = c == source.transform ? go.transform : (Component)memberwise.Invoke(c, null);
                if (cc is Behaviour b) { b.awoken = false; b.started = false; }
                go.Attach(cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            var t = go.transform;
            typeof(Transform).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, new List<Transform>());
            t.parent_ = parent;
            parent?.children.Add(t);
            Engine.Register(go);
            foreach (var child in source.transform.children) Copy(child.gameObject, t, map, pairs);
            return go;
        }

        static void Remap(object obj, Dictionary<object, object> map)
        {
            for (var type = obj.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(obj);
                    if (value == null) continue;
                    if (map.TryGetValue(value, out var mapped)) f.SetValue(obj, mapped);
                    else if (value is Events.UnityEventBase ev) f.SetValue(obj, ev.Remapped(d => RemapDelegate(d, map)));
                }
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            if (d.Target == null) return d;
            if (map.TryGetValue(d.Target, out var target)) return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            if (d.Target is Object) return d;
            var closure = memberwise.Invoke(d.Target, null);
            foreach (var f in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(closure) is { } v && map.TryGetValue(v, out var m)) f.SetValue(closure, m);
            return Delegate.CreateDelegate(d.GetType(), closure, d.Method);
        }
    }
}

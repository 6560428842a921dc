// Stand-in of the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and Transform,
// with the component life cycle (Awake, OnEnable, OnDisable) and Instantiate's copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, while Unity shows it above the field in the Inspector.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        public string name
        {
            get { return this is Component c ? c.gameObject.objectName : objectName; }
            set
            {
                if (this is Component c)
                    c.gameObject.objectName = value;
                else
                    objectName = value;
            }
        }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

        // Done at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!Dead(obj))
                Player.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of a child's tree as kept, while Unity only logs a warning for a
            // non-root GameObject and does not keep it.
            if (g != null)
                g.transform.root.gameObject.keep = true;
        }

        public static T FindAnyObjectByType<T>() where T : Object => Player.FindAll<T>().FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => Player.FindAll<T>().FirstOrDefault();

        // A deep copy of the original's GameObject tree; references into the tree point at the copies.
        static T Clone<T>(T original, Transform parent) where T : Object
        {
            if (Dead(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is not GameObject && original is not Component)
                return (T)original.MemberwiseClone();
            GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(src, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component c && c is not Transform)
                    CopyFields(c, (Component)pair.Value, map);
            }
            root.name = src.name + "(Clone)";
            if (parent != null)
                root.transform.SetParent(parent, false);
            else
                root.transform.localPosition = src.transform.position;
            Player.RefreshTree(root);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, activeValue = src.activeValue };
            Transform from = src.transform, to = g.transform;
            map[src] = g;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.rightDir = from.rightDir;
            foreach (Component c in src.components.Where(c => c is not Transform))
                map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true), false);
            foreach (Transform child in from.children)
            {
                Transform copy = CopyTree(child.gameObject, map).transform;
                copy.parentValue = to;
                to.children.Add(copy);
            }
            return g;
        }

        // The project's scripts keep what Unity serializes (public and [SerializeField] fields of
        // serializable types); the stand-in's own components keep all their state.
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (own ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
            if (src is Behaviour b)
                ((Behaviour)dst).enabledValue = b.enabledValue;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            // Any struct passes here, where Unity needs [Serializable] on a custom struct; a
            // custom [Serializable] class fails, though Unity copies it; nested containers such as
            // List<List<int>> or int[][] pass, though Unity skips them.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t);
        }

        // Objects of the tree map to their copies, UnityEvents start empty, containers are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out object copy) ? copy : o;
                case UnityEventBase:
                    // Unity copies the persistent listeners set in the Inspector into the clone's
                    // event, so only listeners added from code are missing there.
                    return Activator.CreateInstance(v.GetType());
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l)
                        nl.Add(CopyValue(x, map));
                    return nl;
                case IDictionary d:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d)
                        nd.Add(e.Key, e.Value);
                    return nd;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeValue = true, isAsset, keep;
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform(), false);
            Player.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => activeValue;
        public bool activeInHierarchy => activeValue && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeValue == value)
                return;
            activeValue = value;
            Player.RefreshTree(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)Attach((T)Activator.CreateInstance(typeof(T), true), true);

        internal Component Attach(Component c, bool refresh)
        {
            c.gameObjectValue = this;
            components.Add(c);
            if (c is MonoBehaviour mb && !isAsset)
            {
                Player.behaviours.Add(mb);
                if (refresh)
                    mb.Refresh();
            }
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue.transform;
        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                enabledValue = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, isOn, started;

        // Awake once when first active in the hierarchy, then OnEnable/OnDisable as "active and enabled"
        // changes; an object leaving the hierarchy's activity stops its coroutines.
        internal void Refresh()
        {
            if (destroyed || Player.building)
                return;
            bool live = gameObject.activeInHierarchy;
            if (live && !awoken)
            {
                awoken = true;
                Player.Send(this, "Awake");
                live = !destroyed && gameObject.activeInHierarchy;
            }
            if (live && enabledValue != isOn)
            {
                isOn = !isOn;
                Player.Send(this, isOn ? "OnEnable" : "OnDisable");
            }
            else if (!live && isOn)
            {
                isOn = false;
                Player.Send(this, "OnDisable");
            }
            if (!live)
                Player.routines.ForEach(r => r.done |= r.owner == this);
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Player.invokes.Add(new Player.Job { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });

        public void CancelInvoke() => Player.invokes.ForEach(t => t.done |= t.owner == this);
        public void CancelInvoke(string methodName) => Player.invokes.ForEach(t => t.done |= t.owner == this && t.method == methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartRoutine(this, routine);
        public void StopAllCoroutines() => Player.routines.ForEach(r => r.done |= r.owner == this);
    }

    // World position = parent's position + localPosition; right is a stored direction.
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 rightDir = new Vector3(1, 0, 0);
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 position
        {
            // Parent rotation and scale do not enter the world position, unlike Unity's Transform.
            get { return parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = parentValue == null ? value : value - parentValue.position; }
        }

        public Vector3 right
        {
            get { return rightDir; }
            set { rightDir = value.normalized; }
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value); }
        }

        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays)
                position = world;
            if (was != gameObject.activeInHierarchy)
                Player.RefreshTree(gameObject);
        }

        // By name or path ("a/b"), inactive children included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        /// <summary>
        /// Walks a copy of the child list, so children added or removed during the loop are not
        /// seen, unlike Unity's enumerator, which reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // The children become roots, keeping their world positions.
        public void DetachChildren() => children.ToList().ForEach(c => c.SetParent(null));
    }
}

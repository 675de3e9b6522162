// Stand-in for Unity's UnityEngine.Object (the engine is not rebuilt): lifetime, Unity-style null, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, dying;
        string mName;

        Object Named() => this is Component c && (object)c.gameObject != null ? c.gameObject : this;
        public string name { get => Named().mName; set => Named().mName = value; }

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => (object)a == b || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => ReferenceEquals(this, o) || o == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj, float t = 0f) => Player.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g) g.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new();
            foreach (var g in Player.objects)
                if (g.activeInHierarchy && !g.IsAsset)
                    foreach (var c in g.components)
                        if (c is T x) found.Add(x);
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Clone(original, parent, true, position, rotation);

        // Clones the hierarchy of a GameObject/Component; references into it are remapped to the clone.
        static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a GameObject nor a component comes back as a shallow
            // memberwise copy that keeps its name. Unity copies its serialized data into a new
            // object named with a (Clone) suffix.
            if (!src) return (T)original.MemberwiseClone();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            var t = CloneTree(src, map, pairs).transform;
            t.name = src.name + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2)
            {
                CopyFields(pairs[i], pairs[i + 1], pairs[i].GetType(), map, 0);
                if (pairs[i] is Behaviour b) ((Behaviour)pairs[i + 1]).enabled = b.enabled;
            }
            if (parent) t.SetParent(parent, place);
            if (!place && !parent)
            {
                position = src.transform.position;
                rotation = src.transform.rotation;
            }
            if (place || !parent)
            {
                t.position = position;
                t.rotation = rotation;
            }
            Player.Wake(t.gameObject);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            var st = src.transform;
            var g = new GameObject(src.name, st is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { active = src.active };
            g.transform.CopyFrom(st);
            map[src] = g;
            map[st] = g.transform;
            foreach (var c in src.components)
                if (c != st)
                {
                    var n = g.Attach(c.GetType());
                    map[c] = n;
                    pairs.Add(c);
                    pairs.Add(n);
                }
            foreach (var ch in st.children)
            {
                var t = CloneTree(ch.gameObject, map, pairs).transform;
                t.mParent = g.transform;
                g.transform.children.Add(t);
            }
            return g;
        }

        // All instance fields up to the engine's base classes; containers the clone's own
        // initializers made (dictionaries, ...) stay the clone's.
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            // Private fields without SerializeField are copied as well. Unity's Instantiate gives
            // the copy only serialized fields and leaves the others at their initial values.
            for (var t = type; t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(src);
                    var r = Remap(v, map, depth);
                    if (ReferenceEquals(r, v) && v != null && !(v is Object || v is string || v is Delegate) && !v.GetType().IsValueType
                        && f.GetValue(dst) is object own && own.GetType() == v.GetType())
                        r = own;
                    f.SetValue(dst, r);
                }
        }

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Delegate d:
                    Delegate res = null;
                    foreach (var x in d.GetInvocationList())
                        res = Delegate.Combine(res, x.Target != null && map.TryGetValue(x.Target, out var to) ? Delegate.CreateDelegate(x.GetType(), to, x.Method) : x);
                    return res;
                case Array a when a.Rank == 1:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        arr.SetValue(Remap(a.GetValue(i), map, depth), i);
                    return arr;
                case Array a: return a.Clone();
            }
            var type = v.GetType();
            if (type.IsValueType || v is string) return v;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v)
                    list.Add(Remap(x, map, depth));
                return list;
            }
            var ns = type.Namespace ?? "";
            if (depth > 8 || ns.StartsWith("System") || !type.IsDefined(typeof(SerializableAttribute), false) && ns != "UnityEngine.Events")
                return v;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, type, map, depth + 1);
            return copy;
        }
    }
}

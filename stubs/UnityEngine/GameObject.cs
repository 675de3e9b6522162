// Stand-in for Unity's GameObject (the engine is not rebuilt): components, activity, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool active = true, asset, keep;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            components ??= Type.EmptyTypes;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            this.name = name;
            Player.objects.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && ((object)transform.mParent == null || transform.mParent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            // Deactivating only clears the flag, with no OnDisable call as Unity makes; activating
            // hands the object to Player.Wake.
            active = value;
            if (value) Player.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = Attach(componentType);
            Player.Wake(this, false);
            return c;
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Player.behaviours.Add(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T x) return x;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, bool all, List<T> found)
        {
            if (!all && !g.activeInHierarchy) return;
            foreach (var c in g.components)
                if (c is T x) found.Add(x);
            foreach (var t in g.transform.children)
                Collect(t.gameObject, all, found);
        }

        // "A/B" finds an active B whose parent is A; a leading "/" asks for a root.
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in Player.objects)
            {
                if (!g.activeInHierarchy || g.IsAsset) continue;
                var t = g.transform;
                int i = parts.Length - 1;
                for (; i >= 0 && (object)t != null && t.name == parts[i]; i--)
                    t = t.mParent;
                if (i < 0 && (!name.StartsWith("/") || (object)t == null)) return g;
            }
            return null;
        }
    }
}

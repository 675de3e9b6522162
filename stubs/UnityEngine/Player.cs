// Stand-in only, not part of Unity: the player loop, scene builders, prefabs, input feeding and
// reset that the host and the tests drive the engine stand-in with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        internal const double Step = 1.0 / 60;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Coroutine> routines = new();
        internal static readonly List<Timer> timers = new();
        internal static readonly List<AsyncOperation> loads = new();
        static readonly List<(Object obj, double due)> doomed = new();
        static readonly Dictionary<string, Action> scenes = new();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();
        internal static string activeScene = "", pendingScene;
        internal static bool building;

        // Other stand-ins clear their state on Resetting; Ticks fires each frame after the coroutines.
        internal static event Action Resetting, Ticks;

        public static bool HasQuit { get; internal set; }
        public static string PersistentDataPath { get; set; }
        public static int ExceptionCount { get; private set; }

        // An Invoke (owner, method) or a Later action, due at game time `due`, not before the frame after `frame`.
        internal sealed class Timer { internal MonoBehaviour owner; internal string method; internal Action action; internal double due; internal int frame; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static GameObject NewPrefab(string name) => NewPrefab(name, typeof(Transform));
        public static GameObject NewPrefab(string name, Type transformType) => new GameObject(name, transformType) { asset = true };
        public static void RegisterPoolItem(string name, Transform prefab) => DarkTonic.PoolBoss.PoolBoss.Register(name, prefab);
        internal static void Later(Action a) => timers.Add(new Timer { action = a, due = Time.now, frame = Time.frame });
        public static void PressKey(KeyCode key) => Input.keys.Add(key);

        public static void SetMouse(Vector3 screenPosition, bool pressed)
        {
            Input.mouse = screenPosition;
            Input.down |= pressed && !Input.held;
            Input.up |= !pressed && Input.held;
            Input.held = pressed;
        }


        static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (b.awoken && !b.destroyed)
                    Send(b, message, args);
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / Step); n > 0 && !HasQuit; n--)
                Frame();
        }

        public static void Frame()
        {
            Time.frame++;
            Time.now += Step * Time.timeScale;
            Time.real += Step;
            var s = pendingScene;
            pendingScene = null;
            if (s != null) Load(s);
            foreach (var op in loads.ToArray())
                if (op.progress >= 0.9f && op.allowSceneActivation && loads.Remove(op))
                {
                    Load(op.scene);
                    (op.progress, op.isDone) = (1f, true);
                }
                else
                    op.progress = Math.Min(0.9f, op.progress + 0.35f);
            foreach (var b in behaviours.ToArray())
                if (b.awoken && !b.started && Live(b))
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator e)
                        b.StartCoroutine(e);
                }
            foreach (var b in behaviours.ToArray())
                if (b.started && Live(b))
                    Send(b, "Update");
            foreach (var t in timers.ToArray())
                if (t.frame < Time.frame && Time.now + 1e-9 >= t.due && timers.Remove(t))
                    Try(t.action ?? (() => { if (t.owner) Send(t.owner, t.method); }));
            foreach (var c in routines.ToArray())
                c.Tick(false);
            Try(Ticks);
            foreach (var c in routines.ToArray())
                c.Tick(true);
            for (int i = 0; i < doomed.Count; i++)
                if (Time.now + 1e-9 >= doomed[i].due)
                {
                    var o = doomed[i].obj;
                    doomed.RemoveAt(i--);
                    Kill(o);
                }
            routines.RemoveAll(c => c.done);
            ClearInput();
        }

        static void ClearInput()
        {
            Input.keys.Clear();
            Input.down = Input.up = false;
        }

        // Wipes every object, scene, builder, prefab, timer and input, then raises Resetting.
        public static void Reset()
        {
            foreach (var g in objects)
                foreach (var c in g.components)
                    c.destroyed = g.destroyed = true;
            objects.Clear(); behaviours.Clear(); routines.Clear(); timers.Clear(); loads.Clear(); doomed.Clear(); scenes.Clear();
            (activeScene, pendingScene, building, HasQuit, ExceptionCount) = ("", null, false, false, 0);
            (Time.frame, Time.now, Time.real, Time.timeScale, Application.targetFrameRate) = (0, 0, 0, 1f, -1);
            (Input.mouse, Input.held) = (default, false);
            ClearInput();
            Resetting?.Invoke();
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && !b.dying && !b.gameObject.dying && b.enabled && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset;

        static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered");
                return;
            }
            foreach (var g in objects.ToArray())
                if ((object)g.transform.mParent == null && !g.asset && !g.keep)
                    Kill(g);
            activeScene = name;
            building = true;
            Try(build);
            building = false;
            foreach (var g in objects.ToArray())
                Wake(g, false);
        }

        // Awake for the behaviours of an active scene object (and its children); deferred while a scene builds.
        internal static void Wake(GameObject g, bool deep = true)
        {
            if (building || !g.activeInHierarchy || g.IsAsset) return;
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed && g.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            if (deep)
                foreach (var t in g.transform.children.ToArray())
                    Wake(t.gameObject);
        }

        internal static void Destroy(Object o, float t)
        {
            if (!o) return;
            o.dying |= t <= 0;
            doomed.Add((o, t <= 0 ? double.MinValue : Time.now + t));
        }

        internal static void Kill(Object o)
        {
            // A Transform passed here is silently left alone, whereas Unity logs an error when
            // asked to destroy a Transform.
            if (!o || o is Transform) return;
            var g = o as GameObject;
            var all = g ? g.GetComponentsInChildren<Component>(true) : o is Component one ? new[] { one } : null;
            if (all == null)
            {
                o.destroyed = true;
                return;
            }
            // Only OnDestroy is sent here; Unity first sends OnDisable to behaviours that were
            // enabled and active.
            foreach (var c in all)
                if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                    Send(b, "OnDestroy");
            if (g)
                g.transform.mParent?.children.Remove(g.transform);
            else
                ((Component)o).gameObject.components.Remove((Component)o);
            foreach (var c in all)
            {
                c.destroyed = true;
                if (c is MonoBehaviour b)
                    behaviours.Remove(b);
                if (c is Transform t)
                {
                    objects.Remove(t.gameObject);
                    t.gameObject.destroyed = true;
                }
            }
        }

        internal static void Quit()
        {
            if (HasQuit) return;
            Broadcast("OnApplicationQuit");
            HasQuit = true;
        }

        internal static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name && x.GetParameters().Length == argc)
                        m ??= x;
            return methods[(type, name, argc)] = m;
        }

        // Calls a message by name (any visibility). As in Unity, an exception is printed and the game goes on.
        internal static object Send(MonoBehaviour b, string name, params object[] args)
        {
            try { return Method(b.GetType(), name, args.Length)?.Invoke(b, args); }
            catch (Exception e) { Fail(e); return null; }
        }

        static void Try(Action a)
        {
            try { a?.Invoke(); }
            catch (Exception e) { Fail(e); }
        }

        internal static void Fail(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            ExceptionCount++;
            Console.WriteLine("Exception: " + e);
        }
    }
}

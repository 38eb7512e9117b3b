// Plain stand-in for the Unity engine: the frame loop, scenes, coroutines and time.
// Engine is the host's side: it registers scene builders and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Action> Updaters = new List<Action>();
        static string pendingScene;
        static float fixedAccumulator;

        public static string ActiveScene { get; private set; }
        public static event Action<string> SceneLoaded;
        /// <summary>Exceptions thrown by scripts; logged and kept, as Unity logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static int FrameCount { get; private set; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Loads a registered scene now (the host's start).</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.keep && !g.asset).ToList()) DestroyNow(go);
            ActiveScene = name;
            // An unregistered name throws, and this escapes Frame when the load came from
            // SceneManager; Unity logs an error for a scene that is not in the build and loads
            // nothing.
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("no scene registered as " + name);
            build();
            SceneLoaded?.Invoke(name);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Destroys every object and clears engine state (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear(); toDestroy.Clear(); Coroutines.running.Clear(); Updaters.Clear(); Errors.Clear();
            pendingScene = null; ActiveScene = null; fixedAccumulator = 0; FrameCount = 0;
            Time.time = 0; Time.timeScale = 1;
            Input.Reset(); XR.XRSettings.Reset(); Application.quitRequested = false;
            AudioSource.Reset();
            CardboardMagnetSensor.Reset();
            SceneLoaded = null;
        }

        public static void Frame(float dt)
        {
            FrameCount++;
            Time.unscaledDeltaTime = dt;
            // Neither deltaTime nor the fixed-step loop below is capped, so a long dt runs more
            // FixedUpdate calls here than in Unity, which limits both by Time.maximumDeltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours()) if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            for (fixedAccumulator += Time.deltaTime; fixedAccumulator >= Time.fixedDeltaTime; fixedAccumulator -= Time.fixedDeltaTime)
                foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "FixedUpdate");
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            Coroutines.Tick();
            foreach (var u in Updaters.ToList()) Guard(u);
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            AudioSource.Tick(dt);
            Input.EndFrame();
            foreach (var o in toDestroy.ToList()) if (o is GameObject go) DestroyNow(go); else DestroyNow((Component)o);
            toDestroy.Clear();
            if (pendingScene != null) LoadScene(pendingScene);
        }

        public static void Run(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f && !Application.quitRequested; t += dt) Frame(dt);
        }

        static List<Behaviour> Behaviours() =>
            objects.Where(g => !g.destroyed && !IsAsset(g)).SelectMany(g => g.components.OfType<Behaviour>()).ToList();

        internal static IEnumerable<T> Live<T>() where T : Object =>
            objects.Where(g => !g.destroyed && !g.pendingDestroy && !IsAsset(g) && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>().Where(c => !c.destroyed));

        public static IEnumerable<GameObject> AllObjects => objects.Where(g => !g.destroyed && !IsAsset(g)).ToList();

        /// <summary>Marks a hierarchy as an asset (a prefab): it takes no part in the scene until instantiated.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            go.asset = true;
            return go;
        }

        static bool IsAsset(GameObject go) => go.transform.root.gameObject.asset;

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        internal static List<(Behaviour b, bool was)> ActiveStates(GameObject root, bool current = true) =>
            Subtree(root).SelectMany(g => g.components.OfType<Behaviour>()).Select(b => (b, current && b.isActiveAndEnabled)).ToList();

        internal static void ApplyActivation(List<(Behaviour b, bool was)> before)
        {
            foreach (var (b, was) in before)
            {
                if (b.destroyed || IsAsset(b.gameObject)) continue;
                if (!b.gameObject.activeInHierarchy) Coroutines.StopAll(b as MonoBehaviour);
                if (!b.awoken && b.gameObject.activeInHierarchy) { b.awoken = true; Call(b, "Awake"); }
                bool now = b.isActiveAndEnabled;
                if (now && !was) Call(b, "OnEnable");
                else if (was && !now) Call(b, "OnDisable");
            }
        }

        internal static void Created(Component c)
        {
            if (c is Behaviour b) ApplyActivation(new List<(Behaviour, bool)> { (b, false) });
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            Call(b, "OnEnable");
        }

        internal static void DestroyLater(GameObject go)
        {
            foreach (var g in Subtree(go)) g.pendingDestroy = true;
            toDestroy.Add(go);
        }

        internal static void DestroyLater(Component c) => toDestroy.Add(c);

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            var all = Subtree(go).ToList();
            foreach (var g in all)
                foreach (var c in g.components.ToList()) DestroyNow(c);
            go.transform.parent_?.children.Remove(go.transform);
            foreach (var g in all) { g.destroyed = true; objects.Remove(g); }
        }

        static void DestroyNow(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.isActiveAndEnabled) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                Coroutines.StopAll(b as MonoBehaviour);
            }
            c.destroyed = true;
        }

        internal static void Call(Behaviour b, string method, params object[] args)
        {
            var m = Method(b.GetType(), method);
            if (m != null) Guard(() => m.Invoke(b, args));
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return methods[(type, name)] = m;
        }

        /// <summary>Runs a, and logs what it throws, as Unity does for a script's callbacks.</summary>
        public static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException { InnerException: { } inner }) e = inner;
                Errors.Add(e);
                Console.Error.WriteLine("[exception] " + e);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 30f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }
        public static int frameCount => Engine.FrameCount;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil;
        internal Coroutine waitFor;
        internal bool done;
        internal int steppedFrame;
    }

    static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) running.Add(co);
            return co;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            if (owner == null && !(owner is object)) return;
            foreach (var co in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) { co.done = true; running.Remove(co); }
        }

        public static void Tick()
        {
            foreach (var co in running.ToList())
            {
                if (co.done || co.owner.destroyed) { running.Remove(co); continue; }
                if (co.steppedFrame == Engine.FrameCount || Time.time < co.waitUntil || co.waitFor is { done: false }) continue;
                co.waitFor = null;
                Step(co);
                if (co.done) running.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            co.steppedFrame = Engine.FrameCount;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more = false;
                Engine.Guard(() => more = top.MoveNext());
                if (!more) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.waitUntil = Time.time + w.seconds; return;
                    case Coroutine c: co.waitFor = c; return;
                    default: return;
                }
            }
            co.done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// This only loads by name in single mode; Unity's SceneManager.LoadScene also takes a
        /// build index and a LoadSceneMode for additive loading.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}

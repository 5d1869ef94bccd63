// Stand-in for the Unity engine's player loop: the object registry, MonoBehaviour messages (found by
// reflection), Destroy, coroutines, Time, and the Host API through which a host steps frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Drives the stand-in engine: the host (example, tests) steps frames here.</summary>
    public static class Host
    {
        internal static bool inFrame, inEndOfFrame, quitPending;
        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }
        public static event Action BeforeFrame;

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, destroys, scene loads.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            BeforeFrame?.Invoke();
            Time.Advance(deltaTime);
            inFrame = true;
            try
            {
                for (int pass = 0; pass < 10 && Lifecycle.Each("Start", mb => !mb.started, mb => mb.started = true); pass++) { }
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    try { Lifecycle.Each("FixedUpdate", mb => mb.started, null); } finally { Time.inFixedStep = false; }
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                Lifecycle.Each("Update", mb => mb.started, null);
                Coroutines.Run();
                Lifecycle.Each("LateUpdate", mb => mb.started, null);
                // OnGUI runs exactly once per frame here and gets no GUI events. Unity calls it
                // several times per frame, once for each GUI event such as layout and repaint.
                Lifecycle.Each("OnGUI", mb => true, null);
                inEndOfFrame = true;
                Coroutines.Run();
                inEndOfFrame = false;
                Lifecycle.EndOfFrame();
                SceneManager.RunPending();
                if (quitPending) SendQuit();
            }
            finally { inFrame = inEndOfFrame = false; }
        }

        internal static void SendQuit()
        {
            quitPending = false;
            Lifecycle.Each("OnApplicationQuit", mb => true, null);
        }

        /// <summary>Destroys every object (also DontDestroyOnLoad ones and prefabs) without messages, and resets Time and scenes.</summary>
        public static void Reset()
        {
            // As when Unity destroys a scene's objects: enabled behaviours get OnDisable first, then awoken ones OnDestroy.
            foreach (var mb in Lifecycle.behaviours.ToArray()) if (mb.enabledCalled && !mb.destroyed) { mb.enabledCalled = false; Messages.Call(mb, "OnDisable"); }
            foreach (var mb in Lifecycle.behaviours.ToArray()) if (mb.awoken && !mb.destroyed) Messages.Call(mb, "OnDestroy");
            foreach (var go in Lifecycle.objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            foreach (var o in Lifecycle.loose) o.destroyed = true;
            Lifecycle.objects.Clear(); Lifecycle.behaviours.Clear(); Lifecycle.loose.Clear();
            Lifecycle.pending.Clear(); Lifecycle.deferred.Clear(); Lifecycle.deferring = false;
            Coroutines.running.Clear();
            SceneManager.ResetState();
            Time.ResetState();
            Application.ResetState();
            GUI.ResetState();
            UnityEngine.InputSystem.InputSystem.ResetState();
            QuitRequested = quitPending = false;
            ExitCode = 0;
        }

        /// <summary>Takes a root out of the scene: it gets no messages, is not found by Find*, survives scene loads.</summary>
        public static void MakePrefab(GameObject go)
        {
            go.isPrefab = true;
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            go.sceneHandle = 0;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) { mb.enabledCalled = false; Coroutines.StopAll(mb); }
        }
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return cache[(type, name)] = m;
        }

        internal static void Call(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Awake included. In Unity, Awake cannot act as a coroutine.
                if (m.Invoke(target, null) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    static class Lifecycle
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> loose = new List<Object>();
        internal static readonly List<(float due, Object obj)> pending = new List<(float, Object)>();
        internal static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        internal static bool deferring;

        internal static bool InScene(GameObject go) => !go.destroyed && !go.transform.root.gameObject.isPrefab;
        internal static IEnumerable<GameObject> Live() { foreach (var go in objects.ToArray()) if (InScene(go)) yield return go; }

        internal static List<GameObject> SceneRoots(int handle)
        {
            var l = new List<GameObject>();
            foreach (var go in objects) if (!go.destroyed && go.transform.parent == null && go.sceneHandle == handle && !go.isPrefab) l.Add(go);
            return l;
        }

        /// <summary>Calls a message on every ready behaviour that passes the filter; true if any was called.</summary>
        internal static bool Each(string message, Func<MonoBehaviour, bool> filter, Action<MonoBehaviour> before)
        {
            bool any = false;
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.enabledCalled || !filter(mb)) continue;
                before?.Invoke(mb);
                if (Messages.Find(mb.GetType(), message) == null) continue;
                any = true;
                Messages.Call(mb, message);
            }
            return any;
        }

        // Brings each behaviour of the subtree in line with its object's state: Awake, OnEnable, OnDisable.
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
            foreach (var t in go.transform.children.ToArray()) Refresh(t.gameObject);
        }
        internal static void Activate(Component c) { if (c is MonoBehaviour mb) Sync(mb); }
        internal static void EnableChanged(MonoBehaviour mb) => Sync(mb);

        static void Sync(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go == null) return;
            bool act = mb.go.activeInHierarchy;
            if (act && !mb.awoken)
            {
                if (deferring) { deferred.Add(mb); return; }
                mb.awoken = true;
                Messages.Call(mb, "Awake");
                if (mb.destroyed) return;
                act = mb.go.activeInHierarchy;
            }
            bool on = act && mb.enabled;
            if (on && !mb.enabledCalled) { mb.enabledCalled = true; Messages.Call(mb, "OnEnable"); }
            else if (!on && mb.enabledCalled) { mb.enabledCalled = false; Messages.Call(mb, "OnDisable"); }
            if (!act) Coroutines.StopAll(mb);
        }

        /// <summary>Runs build with Awake/OnEnable held back until it returns, as when Unity loads a scene.</summary>
        internal static void Deferred(Action build)
        {
            bool was = deferring;
            deferring = true;
            try { build(); }
            finally { deferring = was; }
            if (was) return;
            var list = deferred.ToArray();
            deferred.Clear();
            foreach (var mb in list) Sync(mb);
        }

        static bool ActiveChain(GameObject go) { for (var t = go.transform; t != null; t = t.parent) if (!t.gameObject.activeSelf) return false; return true; }

        // The object it is called on is always searched; below it, inactive objects only with includeInactive.
        internal static IEnumerable<Component> InChildren(Transform t, bool includeInactive, bool self = true)
        {
            if (!self && !includeInactive && !ActiveChain(t.gameObject)) yield break;
            foreach (var c in t.gameObject.components.ToArray()) if (!c.destroyed) yield return c;
            foreach (var child in t.children.ToArray())
                foreach (var c in InChildren(child, includeInactive, false)) yield return c;
        }
        internal static IEnumerable<Component> InParents(Transform t, bool includeInactive)
        {
            for (var self = t; t != null; t = t.parent)
                if (includeInactive || t == self || ActiveChain(t.gameObject))
                    foreach (var c in t.gameObject.components.ToArray()) if (!c.destroyed) yield return c;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive, bool first)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                foreach (var go in Live())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(go)) yield return go;
                    else foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
                }
            }
            else foreach (var o in loose.ToArray()) if (!o.destroyed && type.IsInstanceOfType(o)) yield return o;
        }

        internal static void Destroy(Object o, float t)
        {
            if ((object)o == null || o.destroyed) return;
            pending.Add((Time.time + t, o));
        }

        internal static void EndOfFrame()
        {
            foreach (var p in pending.ToArray())
                if (p.due <= Time.time) { pending.Remove(p); DestroyNow(p.obj); }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            loose.RemoveAll(o => o.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    var all = go.GetComponentsInChildren<Component>(true);
                    foreach (var c in all) if (c is MonoBehaviour mb && mb.enabledCalled) { mb.enabledCalled = false; Messages.Call(mb, "OnDisable"); }
                    foreach (var c in all) if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); if (mb.awoken) Messages.Call(mb, "OnDestroy"); }
                    go.transform.parent?.children.Remove(go.transform);
                    foreach (var c in all) { c.destroyed = true; c.go.destroyed = true; }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        if (m.enabledCalled) { m.enabledCalled = false; Messages.Call(m, "OnDisable"); }
                        Coroutines.StopAll(m);
                        if (m.awoken) Messages.Call(m, "OnDestroy");
                    }
                    comp.destroyed = true;
                    comp.go.components.Remove(comp);
                    break;
                default:
                    Messages.Call(o, "OnDisable");
                    Messages.Call(o, "OnDestroy");
                    o.destroyed = true;
                    break;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal object wait;
        internal int frame;
        internal float until;
    }

    static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine sub && (sub.done)) continue;
                c.wait = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds ws) c.until = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) c.until = Time.realtimeSinceStartup + wr.waitTime;
                else if (y is WaitForEndOfFrame && (!Host.inFrame || Host.inEndOfFrame)) c.frame++;
                else if (y is Coroutine s) s.waiters.Add(c);
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return Host.inEndOfFrame && Time.frameCount >= c.frame;
                case Coroutine s: return s.done && !Host.inEndOfFrame;
                case AsyncOperation op: return op.isDone && !Host.inEndOfFrame && Time.frameCount > c.frame;
                case WaitForSeconds _: return !Host.inEndOfFrame && Time.frameCount > c.frame && Time.time >= c.until;
                case WaitForSecondsRealtime _: return !Host.inEndOfFrame && Time.frameCount > c.frame && Time.realtimeSinceStartup >= c.until;
                default: return !Host.inEndOfFrame && Time.frameCount > c.frame;
            }
        }

        internal static void Run()
        {
            foreach (var c in running.ToArray()) if (!c.done && Ready(c)) Step(c);
            running.RemoveAll(c => c.done);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            foreach (var w in c.waiters.ToArray()) if (!w.done && w.wait == c) Step(w);
        }

        internal static void Stop(Coroutine c) { if (c != null) c.done = true; }
        internal static void StopAll(MonoBehaviour owner) { foreach (var c in running) if (c.owner == (object)owner) c.done = true; }
    }

    public static class Time
    {
        static float dt, scaled, unscaled;
        internal static bool inFixedStep;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : dt;
        public static float unscaledDeltaTime { get; private set; }
        public static float time => inFixedStep ? fixedTime : scaled;
        public static float unscaledTime => unscaled;
        /// <summary>
        /// This is the sum of the delta times passed to Host.Frame, not wall-clock time as in
        /// Unity. As a result, WaitForSecondsRealtime also waits on host frame deltas in this stub.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float d)
        {
            frameCount++;
            unscaledDeltaTime = d;
            unscaled += d;
            dt = Math.Min(d, maximumDeltaTime) * timeScale;
            scaled += dt;
            timeSinceLevelLoad += dt;
        }

        internal static void ResetState()
        {
            dt = scaled = unscaled = 0f;
            unscaledDeltaTime = timeSinceLevelLoad = fixedTime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; timeScale = 1f;
            inFixedStep = false;
        }
    }
}

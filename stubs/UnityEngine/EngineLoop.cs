// Stand-in for the Unity player loop: object registry, lifecycle calls in Unity's order, coroutines, Invoke,
// fixed-step time, end-of-frame destruction, scene loads and a SynchronizationContext pumped every frame.
// The host (and tests) drive it with Step/Run; nothing in the game's code calls it directly.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int suspended;
        static float fixedClock;
        static int pendingOutside;

        /// <summary>Length of one frame of game time.</summary>
        public static float FixedStep = 1f / 60f;
        /// <summary>Real seconds per game second while running (0 = as fast as possible).</summary>
        public static float RealTimeFactor = 0f;
        /// <summary>Runs once a frame after Update (DOTween and other plug-ins hook in here).</summary>
        public static event Action OnFrame;
        /// <summary>Runs at the start of each frame before scripts (input devices hook in here).</summary>
        public static event Action OnBeginFrame;
        /// <summary>Runs at the very end of each frame (input devices clear their per-frame state here).</summary>
        public static event Action OnEndFrame;
        /// <summary>Every exception a script threw during the loop, as Unity would log it.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static MainThreadContext Context { get; private set; }
        public static Thread MainThread { get; private set; }

        /// <summary>Makes the calling thread the main thread and installs the SynchronizationContext.</summary>
        public static void Init()
        {
            MainThread = Thread.CurrentThread;
            Context ??= new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        // ----- outside work (web requests, sockets) that game time waits for -----
        public static void BeginOutside() => Interlocked.Increment(ref pendingOutside);
        public static void EndOutside() => Interlocked.Decrement(ref pendingOutside);
        public static int PendingOutside => Volatile.Read(ref pendingOutside);
        /// <summary>How long (real seconds) a frame waits for outside work before time moves on.</summary>
        public static float OutsideWaitLimit = 15f;

        // ----- registry -----
        internal static void RegisterRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) => roots.Remove(go);
        internal static int RootIndex(GameObject go) => roots.IndexOf(go);
        public static IEnumerable<GameObject> Roots() => roots.Where(r => !r.destroyed).ToList();
        public static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (var r in Roots()) Walk(r, includeInactive, list);
            return list;
        }
        static void Walk(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            list.Add(go);
            foreach (Transform c in go.transform) Walk(c.gameObject, includeInactive, list);
        }
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in AllObjects(includeInactive))
            {
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed && (includeInactive || c is not Behaviour b || b.enabledFlag)) result.Add(c);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                result.AddRange(ScriptableObject.Live.Where(type.IsInstanceOfType));
            return result;
        }

        // ----- lifecycle -----
        public static IDisposable SuspendActivation() { suspended++; return new Resume(); }
        sealed class Resume : IDisposable { public void Dispose() => suspended--; }

        internal static void RefreshTree(GameObject go)
        {
            if (suspended > 0) return;
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform) RefreshTree(child.gameObject);
            if (!go.activeInHierarchy)
                foreach (var mb in go.components.OfType<MonoBehaviour>()) mb.StopAllCoroutines();
        }
        public static void ActivateTree(GameObject go) => RefreshTree(go);

        internal static void Refresh(Component c)
        {
            if (suspended > 0 || c is not Behaviour b || b.destroyed) return;
            var go = b.gameObject;
            if (go == null || go.destroyed) return;
            bool active = go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb) { behaviours.Add(mb); Call(mb, "Awake"); }
                if (b.destroyed) return;
            }
            bool shouldLive = active && b.enabledFlag && b.awoken && !b.destroyed;
            if (shouldLive && !b.live) { b.live = true; if (b is MonoBehaviour mb) Call(mb, "OnEnable"); else (b as AudioSource)?.OnEnable(); }
            else if (!shouldLive && b.live) { b.live = false; if (b is MonoBehaviour mb) Call(mb, "OnDisable"); else (b as AudioSource)?.OnDisable(); }
        }

        static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var cur = t; cur != null && cur != typeof(MonoBehaviour); cur = cur.BaseType)
            {
                m = cur.GetMethod(name, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methods[(t, name)] = m;
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                // Start, Awake and OnEnable are all run as coroutines here when they return
                // IEnumerator; in Unity only Start can be a coroutine, and Awake or OnEnable are
                // not run as coroutines.
                if (r is IEnumerator e && (name == "Start" || name == "Awake" || name == "OnEnable")) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Log(ex.InnerException ?? ex); }
            catch (Exception ex) { Log(ex); }
        }

        static void Log(Exception ex)
        {
            Exceptions.Add(ex);
            Debug.LogException(ex);
        }

        // ----- destruction -----
        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: DestroyGameObject(t.gameObject); break;
                case Component c: DestroyComponent(c); c.gameObjectRef?.components.Remove(c); break;
                default: o.destroyed = true; break;
            }
        }
        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform) DestroyGameObject(child.gameObject);
            foreach (var c in go.components.ToArray()) if (c is not Transform) DestroyComponent(c);
            go.destroyed = true;
            go.transform.destroyed = true;
            if (go.transform.parentRef != null) go.transform.parentRef.children.Remove(go.transform);
            roots.Remove(go);
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.live && b is MonoBehaviour mb0) { b.live = false; Call(mb0, "OnDisable"); }
                b.live = false;
                if (b is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    CancelInvokes(mb, null);
                    if (b.awoken) Call(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
            }
            c.destroyed = true;
        }

        // ----- coroutines -----
        internal static void StartCoroutine(Coroutine co) { running.Add(co); Advance(co); }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.Stop(); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Log(ex); co.Stop(); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                var y = top.Current;
                co.endOfFrame = false;
                int frame = Time.frameCount;
                switch (y)
                {
                    case null: co.ready = () => Time.frameCount > frame; return;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; co.ready = () => Time.time >= until; return; }
                    case WaitForEndOfFrame: co.ready = () => true; co.endOfFrame = true; return;
                    case Coroutine other: co.ready = () => other.done; return;
                    case AsyncOperation op: co.ready = () => op.isDone; return;
                    case CustomYieldInstruction cy: co.ready = () => !cy.keepWaiting; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.ready = () => Time.frameCount > frame; return;
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame) continue;
                bool ok;
                try { ok = co.ready == null || co.ready(); }
                catch (Exception ex) { Log(ex); co.Stop(); continue; }
                if (ok) Advance(co);
            }
            running.RemoveAll(c => c.done);
        }

        // ----- timers (Invoke, delayed Destroy, next-frame work) -----
        sealed class Timer { public float due; public float repeat = -1; public Action action; public MonoBehaviour owner; public string method; public bool realtime; }

        internal static void Schedule(float delay, Action action) => timers.Add(new Timer { due = Time.time + delay, action = action });
        /// <summary>Runs an action at the next frame (after Update).</summary>
        public static void NextFrame(Action action) => timers.Add(new Timer { due = -1, action = action });
        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            var m = mb.GetType().GetMethod(method, Any);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{method} couldn't be called."); return; }
            timers.Add(new Timer { due = Time.time + delay, repeat = repeat, owner = mb, method = method, action = () => m.Invoke(mb, null) });
        }
        internal static void CancelInvokes(MonoBehaviour mb, string method) => timers.RemoveAll(t => t.owner == (object)mb && (method == null || t.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => timers.Any(t => t.owner == (object)mb && (method == null || t.method == method));

        static void RunTimers()
        {
            foreach (var t in timers.ToArray())
            {
                if (t.due >= 0 && Time.time < t.due) continue;
                if (t.owner != null && (t.owner.destroyed)) { timers.Remove(t); continue; }
                if (t.due < 0 && t.repeat == -2) continue;
                if (t.repeat > 0) t.due += Math.Max(t.repeat, FixedStep); else timers.Remove(t);
                if (t.owner != null && !t.owner.gameObject.activeInHierarchy && t.repeat > 0) continue;
                try { t.action(); }
                catch (TargetInvocationException ex) { Log(ex.InnerException ?? ex); }
                catch (Exception ex) { Log(ex); }
            }
        }

        // ----- the frame -----
        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            if (MainThread == null) Init();
            // Before each frame the loop blocks while outside work is pending, for up to
            // OutsideWaitLimit real seconds, so game time stands still meanwhile; in Unity frames
            // and time keep going while a web request or socket is busy.
            WaitForOutside();
            // Each frame moves game time by exactly FixedStep, whatever real time passed, whereas
            // in Unity a frame's deltaTime follows the real frame time. With the default FixedStep
            // of 1/60, Run(1f) steps 60 frames and one second of game time.
            Time.Advance(FixedStep);
            OnBeginFrame?.Invoke();
            Context.Pump();
            foreach (var mb in behaviours.ToArray())
                if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
            // FixedUpdate as often as fixed steps fit in the game time that passed.
            for (; fixedClock + Time.fixedDeltaTime <= Time.time; fixedClock += Time.fixedDeltaTime)
                foreach (var mb in behaviours.ToArray())
                    if (mb.live && mb.started && !mb.destroyed) Call(mb, "FixedUpdate");
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Call(mb, "Update");
            RunTimers();
            RunCoroutines(false);
            try { OnFrame?.Invoke(); } catch (Exception ex) { Log(ex); }
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Call(mb, "LateUpdate");
            RunCoroutines(true);
            foreach (var o in destroyQueue.ToArray()) { destroyQueue.Remove(o); if (!o.destroyed) DestroyNow(o); }
            SceneManagement.SceneManager.ProcessLoads();
            OnEndFrame?.Invoke();
        }

        /// <summary>Runs frames for that much game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FixedStep));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < frames; i++)
            {
                Step();
                if (RealTimeFactor > 0)
                {
                    double target = (i + 1) * FixedStep * RealTimeFactor * 1000;
                    double ahead = target - clock.Elapsed.TotalMilliseconds;
                    if (ahead > 1) Thread.Sleep((int)ahead);
                }
            }
        }

        /// <summary>Runs frames until the condition holds or the game time limit passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step();
            }
            return true;
        }

        static void WaitForOutside()
        {
            if (PendingOutside == 0) { Context.WaitBriefly(); return; }
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (PendingOutside > 0 && clock.Elapsed.TotalSeconds < OutsideWaitLimit) Thread.Sleep(1);
            Context.WaitBriefly();
        }

        /// <summary>Calls the game's [RuntimeInitializeOnLoadMethod] methods as Unity does around the first scene load:
        /// before it the subsystem, assembly, splash-screen and BeforeSceneLoad ones, in that order; after it the AfterSceneLoad ones.</summary>
        internal static void RunInitializeOnLoadMethods(bool afterSceneLoad)
        {
            var types = afterSceneLoad ? new[] { RuntimeInitializeLoadType.AfterSceneLoad }
                : new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad };
            var methods = Assembly.Load("Assembly-CSharp").GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(m => m.attribute != null).ToList();
            foreach (var type in types)
                foreach (var m in methods.Where(m => m.attribute.loadType == type))
                {
                    try { m.method.Invoke(null, null); }
                    catch (TargetInvocationException ex) { Log(ex.InnerException ?? ex); }
                }
        }

        /// <summary>Repaints the immediate-mode GUI: calls OnGUI on every live script and returns the texts its labels and buttons drew.</summary>
        public static List<string> DrawGUI()
        {
            GUI.drawn.Clear();
            // OnGUI runs only when the host calls DrawGUI, once per call, and never inside Step;
            // Unity calls OnGUI every frame, at least once for each GUI event such as layout and
            // repaint.
            foreach (var mb in behaviours.ToArray())
                if (mb.live && !mb.destroyed) Call(mb, "OnGUI");
            return GUI.drawn.ToList();
        }

        /// <summary>Calls OnApplicationQuit on every live script, as Unity does when the player quits.</summary>
        public static void Quit()
        {
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && mb.awoken) Call(mb, "OnApplicationQuit");
        }

        /// <summary>Destroys every object and forgets all scheduled work (tests start from a clean engine).</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToList()) DestroyGameObject(r);
            roots.Clear(); behaviours.Clear(); running.Clear(); timers.Clear(); destroyQueue.Clear(); Exceptions.Clear();
            Context?.Clear();
            SceneManagement.SceneManager.ResetState();
            foreach (var asset in ScriptableObject.Live) asset.destroyed = true;
            ScriptableObject.Live.Clear();
            Time.ResetTime();
            Application.ResetQuit();
            fixedClock = 0;
        }
    }

    /// <summary>The main-thread SynchronizationContext: continuations of async methods run on the loop, as in Unity.</summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        public override void Post(SendOrPostCallback d, object state) { queue.Enqueue((d, state)); signal.Release(); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == EngineLoop.MainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
        internal void Pump()
        {
            int n = queue.Count;
            for (int i = 0; i < n && queue.TryDequeue(out var item); i++)
            {
                try { item.Item1(item.Item2); }
                catch (Exception ex) { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); }
            }
        }
        /// <summary>Gives work that just finished on other threads a moment to post back before the frame runs.</summary>
        internal void WaitBriefly() { while (signal.CurrentCount > 0) signal.Wait(0); if (queue.IsEmpty) signal.Wait(0); }
        internal void Clear() { while (queue.TryDequeue(out _)) { } }
    }
}

// Stand-in for the engine's player loop (not an engine API: the host and the tests drive it).
// Calls the scripts' messages by name as the engine does: Awake / OnEnable on activation, Start before
// the first Update, then each frame FixedUpdate, Update, Invoke, coroutines, LateUpdate, end-of-frame
// coroutines and queued destroys; time is simulated, a fixed step a frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static partial class Engine {
        /// <summary>Simulated seconds a frame lasts (unscaled).</summary>
        public static float frameStep = 0.02f;

        /// <summary>Puts a scene's objects in place when the code loads it by name (the host's part).</summary>
        public static Action<Scene> sceneBuilder;

        /// <summary>Hooks for the libraries the loop drives (tweens, netcode, physics triggers).</summary>
        public static event Action onFixedUpdate, onUpdate, onLateUpdate;

        public static bool quitRequested { get; internal set; }
        public static bool hasQuit { get; private set; }

        internal static bool deferAwake;
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static long _order;
        static readonly Dictionary<Behaviour, long> creation = new Dictionary<Behaviour, long>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly LoopContext context = new LoopContext();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<Component> pendingAwake = new List<Component>();

        class Invocation {
            public MonoBehaviour target; public string method; public float due, repeat;
        }

        // ---- the frame ----

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame() {
            if (hasQuit) return;
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance(frameStep);
            context.Drain();
            RunStarts();
            Time.inFixedTimeStep = true;
            Each("FixedUpdate");
            onFixedUpdate?.Invoke();
            StepCoroutines(Coroutine.Wait.FixedUpdate);
            Time.inFixedTimeStep = false;
            RunStarts();
            Each("Update");
            onUpdate?.Invoke();
            RunInvokes();
            StepCoroutines(Coroutine.Wait.Frame);
            context.Drain();
            Each("LateUpdate");
            onLateUpdate?.Invoke();
            StepCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
            SceneManager.ProcessPending();
            if (quitRequested) Quit();
        }

        public static void RunFrames(int frames) {
            for (int i = 0; i < frames && !hasQuit; i++) Frame();
        }

        /// <summary>Runs frames until this much unscaled simulated time has passed.</summary>
        public static void RunSeconds(float seconds) => RunFrames(Mathf.CeilToInt(seconds / frameStep - 1E-4f));

        /// <summary>Runs frames until Application.Quit or the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000) {
            for (int i = 0; i < maxFrames; i++) {
                if (hasQuit || condition()) return true;
                Frame();
            }
            return hasQuit || condition();
        }

        /// <summary>Creates objects with their Awake / OnEnable held back until all are in place, as a scene load does.</summary>
        public static void Build(Action build) {
            bool outer = !deferAwake;
            deferAwake = true;
            int from = pendingAwake.Count;
            try { build(); }
            finally {
                if (outer) {
                    deferAwake = false;
                    var list = pendingAwake.ToList();
                    pendingAwake.Clear();
                    foreach (var c in list.OrderBy(ExecutionOrder))
                        if (!c.destroyed && c.go.activeInHierarchy) Awaken(c);
                }
            }
        }

        /// <summary>A prefab: an object outside every scene, which gets no messages until it is cloned.</summary>
        public static GameObject NewPrefab(string name, params Type[] components) {
            var go = new GameObject(name, default(Scene));
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>Destroys every object and clears the loop's state (for tests).</summary>
        public static void Reset() {
            foreach (var go in GameObject.all.ToList()) if (go._transform.parent == null) go.DestroyNow();
            GameObject.all.Clear();
            behaviours.Clear(); creation.Clear(); sorted = null; destroyQueue.Clear(); invokes.Clear(); coroutines.Clear();
            pendingAwake.Clear(); ScriptableObject.loaded.Clear();
            onFixedUpdate = onUpdate = onLateUpdate = null;
            quitRequested = hasQuit = false;
            deferAwake = false;
            Time.Reset();
            SceneManager.Reset();
            context.Clear();
        }

        static void Quit() {
            foreach (var b in Alive().ToList())
                if (b.go.activeInHierarchy) Send(b, "OnApplicationQuit");
            foreach (var go in GameObject.all.ToList())
                if (!go.destroyed && go._transform.parent == null) go.DestroyNow();
            hasQuit = true;
        }

        // ---- components and messages ----

        internal static void Register(Component c) {
            if (c is Behaviour b) { behaviours.Add(b); creation[b] = _order++; sorted = null; }
            if (deferAwake) pendingAwake.Add(c);
        }

        internal static void Unregister(Component c) {
            if (c is Behaviour b) { behaviours.Remove(b); creation.Remove(b); sorted = null; }
            invokes.RemoveAll(i => i.target == c);
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        static int ExecutionOrder(Component c) {
            var t = c.GetType();
            if (!orders.TryGetValue(t, out int o))
                orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        /// <summary>Awake, then OnEnable when enabled: what the engine does when a component becomes active.</summary>
        internal static void Awaken(Component c) {
            if (!c.awoken) {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.m_Enabled && !c.destroyed && c.go.activeInHierarchy) Enable(b);
        }

        // As in the engine, a behaviour joins the end of the update order when it is enabled (again).
        internal static void Enable(Behaviour b) {
            if (b.enabledState) return;
            b.enabledState = true;
            if (creation.ContainsKey(b)) { creation[b] = _order++; sorted = null; }
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b) {
            if (!b.enabledState) return;
            b.enabledState = false;
            Send(b, "OnDisable");
        }

        /// <summary>The behaviours in update order, sorted anew after one is added, removed or enabled.</summary>
        static List<Behaviour> sorted;

        static IEnumerable<Behaviour> Alive() {
            sorted ??= behaviours.OrderBy(ExecutionOrder).ThenBy(b => creation.TryGetValue(b, out var o) ? o : 0).ToList();
            return sorted.Where(b => !b.destroyed);
        }

        static void RunStarts() {
            for (int guard = 0; guard < 100; guard++) {
                var pending = Alive().OfType<MonoBehaviour>().Where(m => !m.started && m.awoken && m.enabledState).ToList();
                if (pending.Count == 0) return;
                foreach (var m in pending) {
                    if (m.destroyed || m.started || !m.enabledState) continue;
                    m.started = true;
                    var mi = FindMethod(m.GetType(), "Start", 0);
                    if (mi == null) continue;
                    var result = Call(m, mi, null);
                    if (result is IEnumerator e && m.go.activeInHierarchy) m.StartCoroutine(e);
                }
            }
        }

        // Those enabled during the pass get the message from the next frame on, as in the engine.
        static void Each(string message) {
            foreach (var b in Alive().Where(b => b.enabledState).ToList()) {
                if (b.destroyed || !b.enabledState || !(b is MonoBehaviour m) || !m.started) continue;
                var mi = FindMethod(b.GetType(), message, 0);
                if (mi != null) Call(b, mi, null);
            }
        }

        /// <summary>Calls a message by name on a component, if its type (or a base) declares it; exceptions are logged.</summary>
        public static object Send(Component c, string message, params object[] args) {
            if (!(c is MonoBehaviour)) return null;
            var mi = FindMethod(c.GetType(), message, args.Length);
            return mi == null ? null : Call(c, mi, args.Length == 0 ? null : args);
        }

        /// <summary>Calls a message on every active, enabled script of a GameObject (trigger and collision messages).</summary>
        public static void SendToObject(GameObject go, string message, params object[] args) {
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour m && m.isActiveAndEnabled) Send(m, message, args);
        }

        static object Call(Component c, MethodInfo mi, object[] args) {
            try {
                return mi.Invoke(c, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e, c);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount) {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out var mi)) return mi;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract);
                if (mi != null) break;
            }
            methods[key] = mi;
            return mi;
        }

        // ---- coroutines ----

        static void StepCoroutines(Coroutine.Wait kind) {
            foreach (var co in coroutines.ToList()) {
                if (co.done || co.owner.destroyed) { coroutines.Remove(co); continue; }
                if (co.Ready(kind)) co.Step();
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new Invocation { target = target, method = method, due = Time.time + Mathf.Max(0f, time), repeat = repeat });

        static void RunInvokes() {
            foreach (var inv in invokes.Where(i => i.due <= Time.time).ToList()) {
                if (!invokes.Contains(inv)) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat; else invokes.Remove(inv);
                if (inv.target.destroyed) continue;
                var mi = FindMethod(inv.target.GetType(), inv.method, 0);
                if (mi == null) Debug.LogError($"Trying to Invoke method: {inv.target.GetType().Name}.{inv.method} couldn't be called.");
                else Call(inv.target, mi, null);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay) {
            if (destroyQueue.Any(d => ReferenceEquals(d.obj, obj))) return;
            destroyQueue.Add((obj, Time.time + delay));
        }

        static void RunDestroys() {
            foreach (var d in destroyQueue.Where(d => d.due <= Time.time).ToList()) {
                destroyQueue.Remove(d);
                if (!d.obj.destroyed) d.obj.DestroyNow();
            }
        }

        /// <summary>Await continuations of the scripts' async methods come back to the loop's thread.</summary>
        class LoopContext : SynchronizationContext {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Clear() { while (queue.TryDequeue(out _)) { } }
            public void Drain() {
                int n = queue.Count;
                for (int i = 0; i < n && queue.TryDequeue(out var item); i++) {
                    try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}

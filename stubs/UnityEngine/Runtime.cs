// Stand-in for Unity's player loop: life-cycle messages (Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy),
// Invoke, coroutines and delayed Destroy on the stand-in clock. A host drives it by calling EngineLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        // Kept as a double, as Unity keeps its clocks: a float summed frame by frame drifts once a long run's clock is large
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static double unscaledTimeAsDouble { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Equal to deltaTime with no smoothing, unlike Unity's.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Follows the stepped unscaled clock, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeAsDouble;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        // Messages are found by name, private ones included, most-derived first.
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            if (s_methods.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            return s_methods[(type, name, argCount)] = found;
        }

        internal static bool Send(object target, string name, object arg = null)
        {
            MethodInfo m = arg != null ? Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0) : Find(target.GetType(), name, 0);
            if (m == null) return false;
            Call(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            return true;
        }

        internal static void Call(object target, MethodInfo m, object[] args = null)
        {
            try
            {
                object result = m.Invoke(target, args);
                // Any message or Invoke target that returns IEnumerator starts as a coroutine
                // here, Update included; Unity does this only for Start and certain event
                // callbacks, and reports an error for an Update coroutine.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
        }

        internal static void Sync(Component c)
        {
            if (c is ParticleSystem ps && !ps._destroyed) ps.SyncActive();
            if (!(c is MonoBehaviour mb) || mb._destroyed) return;
            if (!mb.gameObject.activeInHierarchy)
            {
                EngineLoop.StopCoroutines(mb, null);
                if (mb._live) { mb._live = false; Send(mb, "OnDisable"); }
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
                if (!mb || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb._live)
            {
                mb._live = true;
                EngineLoop.Enable(mb);
                Send(mb, "OnEnable");
            }
            else if (!mb.enabled && mb._live)
            {
                mb._live = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (GameObject g in go.Descendants(true).ToArray())
                foreach (Component c in g._components.ToArray()) Sync(c);
        }

        internal static void DisableTree(GameObject go)
        {
            foreach (GameObject g in go.Descendants(true).ToArray())
                foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToArray())
                    if (mb._live) { mb._live = false; Send(mb, "OnDisable"); }
        }

        internal static void Remove(MonoBehaviour mb)
        {
            if (mb._live) { mb._live = false; Send(mb, "OnDisable"); }
            if (mb._awoken) { mb._awoken = false; Send(mb, "OnDestroy"); }
            EngineLoop.Forget(mb);
        }
    }

    public static class EngineLoop
    {
        private sealed class Invocation { public MonoBehaviour Target; public string Method; public float Due; public float Repeat; }

        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<Coroutine> s_routines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> s_destroys = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        private static float s_fixedAccumulator;

        // One frame: the clock advances, then Start, FixedUpdate, Update, coroutines, invokes, LateUpdate,
        // end-of-frame coroutines and delayed destroys run, as in Unity's player loop.
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTimeAsDouble += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.timeAsDouble += Time.deltaTime;

            foreach (AsyncOperation op in s_operations.ToArray())
            {
                try { op.Tick(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            RunStarts();
            s_fixedAccumulator += Time.deltaTime;
            // At most ten FixedUpdate steps run per frame, and any time beyond that stays in the
            // accumulator for later frames; Unity instead limits catch-up by clamping the frame
            // time to Time.maximumDeltaTime.
            for (int i = 0; i < 10 && s_fixedAccumulator >= Time.fixedDeltaTime; i++)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Broadcast("Update");
            foreach (Coroutine c in s_routines.ToArray())
                if (!c._done && c.Ready()) c.Advance();
            Animator.TickAll(Time.deltaTime);
            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(inv) || inv.Due > Time.time) continue;
                if (!inv.Target) { s_invokes.Remove(inv); continue; }
                if (inv.Repeat > 0) inv.Due += inv.Repeat; else s_invokes.Remove(inv);
                MethodInfo m = Lifecycle.Find(inv.Target.GetType(), inv.Method, 0);
                if (m != null) Lifecycle.Call(inv.Target, m);
                else Debug.LogError($"Trying to Invoke method: {inv.Target.GetType().Name}.{inv.Method} couldn't be called.");
            }
            Broadcast("LateUpdate");
            foreach (Coroutine c in s_routines.ToArray())
                if (!c._done && c._wait is WaitForEndOfFrame) c.Advance();
            s_routines.RemoveAll(c => c._done);
            foreach (var d in s_destroys.ToArray())
                if (d.time <= Time.time) { s_destroys.Remove(d); Object.DestroyImmediate(d.obj); }
            Input.EndFrame();
        }

        // The player quitting: OnApplicationQuit to every live script, then every object is destroyed.
        public static void Shutdown()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb._live) Lifecycle.Send(mb, "OnApplicationQuit");
            foreach (GameObject go in GameObject.s_all.Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(go);
            // The run is over: a program started again in this process has not been asked to quit
            Application.QuitRequested = false;
        }

        private static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                MonoBehaviour[] due = s_toStart.Where(mb => mb._live).ToArray();
                if (due.Length == 0) break;
                foreach (MonoBehaviour mb in due)
                {
                    s_toStart.RemoveAll(x => ReferenceEquals(x, mb));
                    if (!mb._live || mb._started) continue;
                    mb._started = true;
                    Lifecycle.Send(mb, "Start");
                }
            }
            s_toStart.RemoveAll(mb => mb._destroyed);
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb._live || !mb._started) continue;
                MethodInfo m = Lifecycle.Find(mb.GetType(), message, 0);
                if (m != null) Lifecycle.Call(mb, m);
            }
        }

        internal static void Enable(MonoBehaviour mb)
        {
            // The engine keeps its objects by identity: a script may override Equals
            if (!s_behaviours.Any(x => ReferenceEquals(x, mb))) s_behaviours.Add(mb);
            if (!mb._started && !s_toStart.Any(x => ReferenceEquals(x, mb))) s_toStart.Add(mb);
        }

        internal static void Forget(MonoBehaviour mb)
        {
            s_behaviours.RemoveAll(x => ReferenceEquals(x, mb));
            s_toStart.RemoveAll(x => ReferenceEquals(x, mb));
            s_invokes.RemoveAll(i => i.Target == (object)mb);
            StopCoroutines(mb, null);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            s_invokes.Add(new Invocation { Target = mb, Method = method, Due = Time.time + time, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            s_invokes.RemoveAll(i => i.Target == (object)mb && (method == null || i.Method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            s_invokes.Any(i => i.Target == (object)mb && (method == null || i.Method == method));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_routines.Add(c);
            c.Advance();
            return c;
        }

        // A routine waiting on a finished coroutine goes on at once, as in Unity.
        internal static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine c in s_routines.ToArray())
                if (!c._done && c._wait == (object)finished) c.Advance();
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_routines)
                if (c._owner == (object)owner && (routine == null || c._root == routine)) c._done = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!s_destroys.Any(d => d.obj == (object)obj)) s_destroys.Add((obj, Time.time + delay));
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _wait;
        private int _waitFrame;
        private float _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }

        internal void Stop() => _done = true;

        internal bool Ready()
        {
            if (Time.frameCount <= _waitFrame) return false;
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _resumeAt;
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other._done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the routine until its next yield; a yielded enumerator (CustomYieldInstruction included) runs nested.
        internal void Advance()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); _done = true; return; }
                if (_done) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { _done = true; EngineLoop.ResumeWaiters(this); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                _waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w._seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private readonly Action _activate;
        private int _ticks;
        public float progress { get; private set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal AsyncOperation(Action activate)
        {
            _activate = activate;
            EngineLoop.s_operations.Add(this);
        }

        // Loads over one frame to 0.9, then activates (when allowed) on a following frame.
        internal void Tick()
        {
            if (isDone) return;
            // Progress jumps to 0.9 on the first frame whatever is being loaded, and activation
            // comes on the next frame at the earliest; in Unity the loading time depends on the
            // scene.
            if (++_ticks == 1) { progress = 0.9f; return; }
            if (!allowSceneActivation) return;
            EngineLoop.s_operations.Remove(this);
            try { _activate?.Invoke(); }
            finally { progress = 1f; isDone = true; }
            completed?.Invoke(this);
        }
    }
}

// Stand-in for the engine's player loop: lifecycle messages by reflection, the frame step, Invoke, deferred Destroy and Time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public double Time;
            public float Repeat;
        }

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> __behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> __pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Invocation> __invokes = new List<Invocation>();
        private static readonly List<(Object obj, double time)> __destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> __methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Length of one frame in seconds (1/60).</summary>
        public static float FrameTime => 1f / 60f;

        /// <summary>When true, exceptions thrown by game code rethrow instead of being logged.</summary>
        public static bool RethrowExceptions { get; set; }

        /// <summary>Exceptions from game code logged so far.</summary>
        public static int ExceptionCount { get; private set; }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time._unscaledDeltaTime = FrameTime;
            Time._time += FrameTime;
            Time._frameCount++;

            RunStarts();
            while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixedStep = true;
                Broadcast("FixedUpdate");
                Time._inFixedStep = false;
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");
            RunDestroys();
            Input.EndFrame();
            Application.EndFrame();
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            double end = Time._time + seconds - FrameTime * 0.5;
            while (Time._time < end) Step();
        }

        /// <summary>Destroys every object and clears the engine's static state for a fresh scene.</summary>
        public static void Reset()
        {
            bool rethrow = RethrowExceptions;
            RethrowExceptions = false;
            try
            {
                foreach (GameObject go in GameObjects.ToArray())
                    if (go._transform._parent == null) DestroyNow(go);
            }
            finally
            {
                RethrowExceptions = rethrow;
            }
            GameObjects.Clear();
            Coroutines.Clear();
            __behaviours.Clear();
            __pendingStarts.Clear();
            __invokes.Clear();
            __destroys.Clear();
            Time.ResetClock();
            Input.EndFrame();
            Resources.ClearCache();
            PlayerPrefs.ClearCache();
            Application.ResetState();
            ExceptionCount = 0;
        }

        internal static void Register(GameObject go) => GameObjects.Add(go);

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            ExceptionCount++;
            if (RethrowExceptions) throw new InvalidOperationException("Game code threw: " + e.Message, e);
            Console.WriteLine("Exception: " + e);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (__methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            __methods[(type, name)] = found;
            return found;
        }

        internal static void Send(Object target, string message)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null) return;
            try
            {
                // The return value is dropped. A Start or other message declared as an
                // IEnumerator, which Unity would run as a coroutine, only has its enumerator
                // created here, so its body never runs.
                method.Invoke(target, null);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in __behaviours.ToArray())
                if (mb._started && mb.isActiveAndEnabled) Send(mb, message);
        }

        private static void RunStarts()
        {
            while (__pendingStarts.Count > 0)
            {
                MonoBehaviour[] batch = __pendingStarts.ToArray();
                __pendingStarts.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb._started || mb._destroyed || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in __invokes.OrderBy(i => i.Time).ToArray())
            {
                if (inv.Time > Time._time + 1e-6 || !__invokes.Contains(inv)) continue;
                if (inv.Target._destroyed)
                {
                    __invokes.Remove(inv);
                    continue;
                }
                if (inv.Repeat > 0f) inv.Time += inv.Repeat;
                else __invokes.Remove(inv);
                Send(inv.Target, inv.Method);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
                if (c.IsReady()) c.Advance();
            Coroutines.RemoveAll(c => c._done);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            if (FindMethod(target.GetType(), method) == null)
            {
                Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{method} couldn't be called.");
                return;
            }
            __invokes.Add(new Invocation { Target = target, Method = method, Time = Time._time + delay, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method) =>
            __invokes.RemoveAll(i => i.Target == target && (method == null || i.Method == method));

        internal static void ComponentAdded(Component c, bool activate = true)
        {
            if (c is MonoBehaviour mb)
            {
                __behaviours.Add(mb);
                if (activate && c._gameObject.activeInHierarchy) Activate(mb);
            }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb._enabled && !mb._destroyed && mb._gameObject.activeInHierarchy) EnabledChanged(mb, true);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            Send(mb, enabled ? "OnEnable" : "OnDisable");
            if (enabled && !mb._started && !__pendingStarts.Contains(mb)) __pendingStarts.Add(mb);
        }

        // Called after go's activeInHierarchy changed to 'active'; walks the part of its subtree that followed.
        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb._destroyed || go._destroyed) continue;
                if (active)
                {
                    if (go.activeInHierarchy) Activate(mb);
                }
                else
                {
                    if (mb._enabled && mb._awoken) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
                if (child._gameObject._activeSelf) HierarchyActivationChanged(child._gameObject, active);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => __destroys.Add((obj, Time._time + Math.Max(0f, delay)));

        private static void RunDestroys()
        {
            foreach (var d in __destroys.ToArray())
            {
                if (d.time > Time._time + 1e-6) continue;
                __destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) HierarchyActivationChanged(go, false);
                    DestroyTree(go);
                    go._transform._parent?._children.Remove(go._transform);
                    go._transform._parent = null;
                    break;
                case Transform _:
                    Debug.LogError("Destroying a Transform is not permitted; destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb._enabled && mb._awoken && c._gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    RemoveComponent(c);
                    c._gameObject._components.Remove(c);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go._transform._children.ToArray()) DestroyTree(child._gameObject);
            foreach (Component c in go._components.ToArray()) RemoveComponent(c);
            go._destroyed = true;
            GameObjects.Remove(go);
        }

        private static void RemoveComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb._awoken) Send(mb, "OnDestroy");
                __behaviours.Remove(mb);
                __pendingStarts.Remove(mb);
                __invokes.RemoveAll(i => i.Target == mb);
                mb.StopAllCoroutines();
            }
            c._destroyed = true;
        }
    }

    public static class Time
    {
        internal static double _time, _fixedTime;
        internal static float _unscaledDeltaTime;
        internal static int _frameCount;
        internal static bool _inFixedStep;

        /// <summary>
        /// Unity's Time.time returns Time.fixedTime when it is read inside FixedUpdate. This stub
        /// always returns the frame clock, so FixedUpdate code sees the time of the frame being run
        /// rather than the time of the fixed step.
        /// </summary>
        public static float time => (float)_time;

        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _unscaledDeltaTime;

        /// <summary>
        /// This is fixed at 0.02 and has no setter, while Unity's fixedDeltaTime can be assigned.
        /// There is also no timeScale here, so game time never slows or pauses.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        /// <summary>
        /// Unity's realtimeSinceStartup counts wall-clock time, but this returns the simulated game
        /// time, so it only moves when frames are stepped.
        /// </summary>
        public static float realtimeSinceStartup => (float)_time;

        internal static void ResetClock()
        {
            _time = _fixedTime = 0;
            _unscaledDeltaTime = 0f;
            _frameCount = 0;
            _inFixedStep = false;
        }
    }
}

// Stand-in for the Unity engine's player loop (UnityEngine): the world of objects, messages,
// coroutines, scene loading, Time, Input and Camera. Host is the entry for the example host and
// the tests: it registers scene builders, loads scenes, runs frames and sets the pointer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static List<GameObject> _objects = new List<GameObject>();
        private static List<Coroutine> _coroutines = new List<Coroutine>();
        private static List<(Object obj, float time)> _destroys = new List<(Object, float)>();
        private static List<(float realtime, Action action)> _scheduled = new List<(float, Action)>();
        private static List<(string scene, AsyncOperation op)> _loads = new List<(string, AsyncOperation)>();
        private static List<GameObject> _building;
        private static int _frame;

        internal static bool MakingAssets;
        internal static Vector2 Pointer;
        internal static bool PointerHeld, PointerDown, _heldLastFrame;
        internal static int ScreenWidth = 1080, ScreenHeight = 1920;

        public static void RegisterScene(string name, Action builder) => _scenes[name] = builder;
        public static void LoadScene(string name) => SceneManager.LoadScene(name);
        public static void SetScreenSize(int width, int height) { ScreenWidth = width; ScreenHeight = height; }

        /// <summary>The pointer in screen pixels; held is Fire1.</summary>
        public static void SetPointer(Vector2 screenPosition, bool held) { Pointer = screenPosition; PointerHeld = held; }

        /// <summary>Objects made inside are assets (prefabs): outside every scene, no messages.</summary>
        public static T Assets<T>(Func<T> make)
        {
            MakingAssets = true;
            try { return make(); }
            finally { MakingAssets = false; }
        }

        /// <summary>Active objects of the world, for a host that shows what is on screen.</summary>
        public static IEnumerable<GameObject> ActiveObjects => _objects.Where(o => o.Runs).ToList();

        /// <summary>Destroys every object and resets time, input and the services.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToList()) DestroyNow(go, false);
            _objects = new List<GameObject>();
            _coroutines = new List<Coroutine>();
            _destroys = new List<(Object, float)>();
            _scheduled = new List<(float, Action)>();
            _loads = new List<(string, AsyncOperation)>();
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            PointerHeld = _heldLastFrame = false;
            GoogleMobileAds.Api.RewardBasedVideoAd.ResetInstance();
            Firebase.Analytics.FirebaseAnalytics.Reset();
            Firebase.RemoteConfig.FirebaseRemoteConfig.Reset();
        }

        public static void Frame(float realSeconds)
        {
            _frame++;
            Time.unscaledDeltaTime = realSeconds;
            Time.deltaTime = realSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += realSeconds;
            PointerDown = PointerHeld && !_heldLastFrame;
            _heldLastFrame = PointerHeld;

            foreach (var load in _loads.ToList())
            {
                if (--load.op._framesLeft > 0)
                {
                    load.op.progress = 0.9f * (1f - load.op._framesLeft / 10f);
                    continue;
                }
                _loads.Remove(load);
                Load(load.scene);
                load.op.progress = 1f;
                load.op.isDone = true;
            }
            foreach (var s in _scheduled.Where(s => s.realtime <= Time.realtimeSinceStartup).ToList())
            {
                _scheduled.Remove(s);
                s.action();
            }
            foreach (var b in Running<MonoBehaviour>())
            {
                if (b._started || !RunsNow(b)) continue;
                b._started = true;
                Call(b, "Start");
            }
            // Physics steps once per frame by the frame's scaled time instead of at fixedDeltaTime
            // intervals, and FixedUpdate is never sent, unlike Unity's loop.
            if (Time.deltaTime > 0) Physics2D.Step(Time.deltaTime);
            CallAll("Update");
            ResumeCoroutines(false);
            foreach (var a in Running<Animator>()) a.Advance();
            CallAll("LateUpdate");
            ResumeCoroutines(true);
            foreach (var d in _destroys.Where(d => d.time <= Time.time).ToList())
            {
                _destroys.Remove(d);
                if (d.obj is GameObject go) DestroyNow(go, true);
                else if (d.obj is Component c && !c._destroyed) DestroyComponent(c);
                else d.obj._destroyed = true;
            }
        }

        // ------------------------------------------------------------------ objects and messages

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
            _building?.Add(go);
        }

        internal static IEnumerable<T> Running<T>() where T : Component =>
            _objects.Where(o => o.Runs).SelectMany(o => o.Components.OfType<T>()).ToList();

        private static bool RunsNow(Behaviour b) => !b._destroyed && b._enabled && b._awoken && b._gameObject.Runs;

        private static void CallAll(string message)
        {
            foreach (var b in Running<MonoBehaviour>())
                if (b._started && RunsNow(b)) Call(b, message);
        }

        /// <summary>Calls a message found by name on the class or a base class, whatever its access.</summary>
        internal static void Call(Component c, string name, params object[] args)
        {
            var key = (c.GetType(), name, args.Length);
            if (!_methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = c.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                _methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Added(Component c)
        {
            if (_building == null && c._gameObject.Runs) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (c._awoken || c._destroyed || !c._gameObject.Runs) return;
            c._awoken = true;
            if (c is MonoBehaviour) Call(c, "Awake");
            if (c is Behaviour b && RunsNow(b)) Enabled(b);
        }

        private static void WakeAll(IEnumerable<GameObject> objects)
        {
            foreach (var go in objects.ToList())
                foreach (var c in go.Components)
                    Wake(c);
        }

        /// <summary>The object and the children that are active themselves.</summary>
        private static IEnumerable<GameObject> Hierarchy(GameObject go) =>
            new[] { go }.Concat(go.transform._children.Where(t => t.gameObject._activeSelf).ToList().SelectMany(t => Hierarchy(t.gameObject)));

        internal static void Activate(GameObject go)
        {
            foreach (var o in Hierarchy(go).Where(o => o.Runs))
                foreach (var c in o.Components)
                {
                    if (!c._awoken) Wake(c);
                    else if (c is Behaviour b && b._enabled) Enabled(b);
                }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var o in Hierarchy(go))
                foreach (var b in o.Components.OfType<Behaviour>())
                    if (b._awoken && b._enabled) Disabled(b);
        }

        internal static void Enabled(Behaviour b)
        {
            if (b is Animator a) a.Restart();
            if (b is MonoBehaviour) Call(b, "OnEnable");
        }

        internal static void Disabled(Behaviour b)
        {
            if (b is MonoBehaviour m)
            {
                StopCoroutines(c => c._owner == m);
                Call(b, "OnDisable");
            }
        }

        // ------------------------------------------------------------------ instantiate and destroy

        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            List<GameObject> building = _building;
            _building = new List<GameObject>();
            GameObject copy = CloneTree(original, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            List<GameObject> made = _building;
            _building = building;
            _building?.AddRange(made);
            if (_building == null) WakeAll(made);
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name + (source.transform.parent == null ? "(Clone)" : ""),
                source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy._activeSelf = source._activeSelf;
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform fr && to is RectTransform tr)
            {
                tr.offsetMin = fr.offsetMin; tr.offsetMax = fr.offsetMax; tr.sizeDelta = fr.sizeDelta;
            }
            map[source] = copy;
            map[from] = to;
            foreach (var c in source.Components.Where(c => !(c is Transform)))
                map[c] = copy.AddComponent(c.GetType());
            foreach (var child in from._children)
                CloneTree(child.gameObject, map).transform.SetParent(to, false);
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: public and [SerializeField] fields of the game's classes,
        /// and the stand-in's own state but for [NonSerialized] fields. References into the
        /// original point at the copy; others (prefabs, assets) stay.
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool stub = from.GetType().Assembly == typeof(Host).Assembly;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                    bool stubField = t.Assembly == typeof(Host).Assembly;
                    if (!stubField && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!stub && stubField && t != typeof(Behaviour)) continue;
                    // Arrays are copied element by element and remapped, but a List or a nested
                    // serializable class is assigned as the same reference, whereas Unity
                    // serializes and remaps those too.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj._destroyed) return;
            _destroys.Add((obj, Time.time + delay));
        }

        /// <summary>
        /// Destroying sends OnDisable to enabled behaviours but never OnDestroy, which Unity sends
        /// to each destroyed MonoBehaviour that had woken.
        /// </summary>
        private static void DestroyNow(GameObject go, bool messages)
        {
            if (go._destroyed) return;
            foreach (var child in go.transform._children.ToList()) DestroyNow(child.gameObject, messages);
            if (messages && go.Runs)
                foreach (var b in go.Components.OfType<Behaviour>())
                    if (b._awoken && b._enabled) Disabled(b);
            foreach (var c in go._components) c._destroyed = true;
            go._destroyed = true;
            go.transform._parent?._children.Remove(go.transform);
            _objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b._awoken && b._enabled && c._gameObject.Runs) Disabled(b);
            c._destroyed = true;
            c._gameObject._components.Remove(c);
        }

        // ------------------------------------------------------------------ scenes

        internal static void AskLoad(string scene, AsyncOperation op)
        {
            // A scene that was never registered throws here; Unity logs an error and carries on
            // instead.
            if (!_scenes.ContainsKey(scene)) throw new ArgumentException("Scene '" + scene + "' is not registered");
            _loads.Add((scene, op));
        }

        /// <summary>Single mode: all that DontDestroyOnLoad does not keep goes, then the scene is built and woken.</summary>
        private static void Load(string scene)
        {
            foreach (var go in _objects.Where(o => o.transform.parent == null && !o._dontDestroyOnLoad && !o._asset).ToList())
                DestroyNow(go, true);
            _building = new List<GameObject>();
            try { _scenes[scene](); }
            finally
            {
                List<GameObject> built = _building;
                _building = null;
                WakeAll(built);
            }
        }

        // ------------------------------------------------------------------ timing

        /// <summary>Runs an action on a later frame, after the given real time (the services' answers).</summary>
        internal static void Schedule(float realSeconds, Action action) => _scheduled.Add((Time.realtimeSinceStartup + realSeconds, action));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { _routine = routine, _owner = owner };
            if (owner._destroyed || !owner._gameObject.Runs)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return c;
            }
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in _coroutines.Where(which).ToList())
            {
                c._done = true;
                _coroutines.Remove(c);
            }
        }

        private static void Step(Coroutine c)
        {
            bool more;
            try { more = c._routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c._done)
            {
                c._done = true;
                _coroutines.Remove(c);
                return;
            }
            // Only WaitForEndOfFrame, WaitForSeconds and WaitForSecondsRealtime are honoured; a
            // yielded coroutine, AsyncOperation or anything else resumes on the next frame, where
            // Unity waits for a coroutine or operation to finish.
            object current = c._routine.Current;
            c._frame = _frame;
            c._endOfFrame = current is WaitForEndOfFrame;
            c._untilTime = current is WaitForSeconds w ? Time.time + w._seconds : -1;
            c._untilRealtime = current is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r._seconds : -1;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToList())
            {
                if (c._done) continue;
                if (c._owner._destroyed || !c._owner._gameObject.Runs) { StopCoroutines(x => x == c); continue; }
                if (c._endOfFrame != endOfFrame || (!endOfFrame && c._frame >= _frame)) continue;
                if (c._untilTime > Time.time || c._untilRealtime > Time.realtimeSinceStartup) continue;
                Step(c);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Host.Pointer;
        /// <summary>
        /// Only Fire1 is known, and any other name gives false; Unity throws an ArgumentException
        /// for a button that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) => buttonName == "Fire1" && Host.PointerHeld;
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && Host.PointerDown;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main => Host.Running<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// Treats the camera as orthographic, unrotated and facing along z, and adds the input z to
        /// the camera's z; Unity also accounts for rotation and perspective. Example: on 1080 by
        /// 1920 with size 5, the screen centre (540, 960) maps to the camera's x and y.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float aspect = (float)Host.ScreenWidth / Host.ScreenHeight;
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x / Host.ScreenWidth - 0.5f) * 2f * orthographicSize * aspect,
                               p.y + (position.y / Host.ScreenHeight - 0.5f) * 2f * orthographicSize,
                               p.z + position.z);
        }
    }

    public class AsyncOperation
    {
        internal int _framesLeft = 1;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    namespace SceneManagement
    {
        public enum LoadSceneMode { Single }

        public static class SceneManager
        {
            /// <summary>Completes at the start of the next frame; an asynchronous load takes ten frames.</summary>
            public static void LoadScene(string sceneName) => Host.AskLoad(sceneName, new AsyncOperation());

            public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
            {
                var op = new AsyncOperation { _framesLeft = 10 };
                Host.AskLoad(sceneName, op);
                return op;
            }
        }
    }
}

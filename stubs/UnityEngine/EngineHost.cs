// Part of the stand-in for the Unity engine: the host part (frames, scene, lifecycle, Instantiate, Destroy), Time, Input, Screen, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.U2D;

namespace UnityEngine
{
    public static class EngineHost
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const double TimeEpsilon = 1e-6;

        private sealed class MethodEntry
        {
            public MethodInfo Method;
            public int Parameters;
        }

        private sealed class Timer
        {
            public Object Target;
            public string Method;
            public double Due;
        }

        private static readonly object _skip = new object();
        private static readonly HashSet<Object> _all = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Timer> _invokes = new List<Timer>();
        private static readonly List<Timer> _destroys = new List<Timer>();
        private static readonly Dictionary<(Type, string), MethodEntry> _methods = new Dictionary<(Type, string), MethodEntry>();
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static int _suspend;

        // Raised on every change that can move or switch a collider, so physics can keep its boxes.
        internal static int Version { get; private set; }

        public static IReadOnlyList<GameObject> SceneRoots => _roots.ToArray();

        public static void Step(float deltaTime)
        {
            Time._frameCount++;
            Time._deltaTime = deltaTime;
            Time._time += deltaTime;
            RunStarts();
            // FixedUpdate runs once per step with the frame's own deltaTime. Unity runs it zero or
            // more times per frame on its fixed timestep, and inside FixedUpdate its
            // Time.deltaTime gives the fixed step.
            CallAll("FixedUpdate");
            Physics.Simulate();
            RunStarts();
            CallAll("Update");
            RunCoroutines();
            RunInvokes();
            CallAll("LateUpdate");
            RunDestroys();
        }

        public static void Run(float seconds, float deltaTime)
        {
            var frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (var i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            Input._axes[axisName] = value;
        }

        public static void MakePrefab(GameObject root)
        {
            root.transform.SetParent(null, true);
            RemoveRoot(root);
            root._isPrefabRoot = true;
            Changed();
            Refresh(root);
        }

        public static void RegisterAsset(string path, Object asset)
        {
            Resources._assets.Add((path, asset));
        }

        public static void PackAtlas(SpriteAtlas atlas, params Sprite[] sprites)
        {
            atlas._sprites.AddRange(sprites);
        }

        public static void Reset()
        {
            foreach (var o in _all)
            {
                o._destroyed = true;
            }

            _all.Clear();
            _roots.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _suspend = 0;
            Resources._assets.Clear();
            Physics.ResetState();
            Input._axes.Clear();
            Time._time = 0;
            Time._deltaTime = 0;
            Time._frameCount = 0;
            RenderSettings.fog = false;
            RenderSettings.fogColor = Color.gray;
            PlayerPrefs._values = null;
            Random.InitState(0);
            Changed();
        }

        internal static void Track(Object o) => _all.Add(o);

        internal static void Changed() => Version++;

        internal static void AddRoot(GameObject go)
        {
            if (!go._isPrefabRoot && !go._destroyed && !_roots.Contains(go))
            {
                _roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go) => _roots.Remove(go);

        private static List<GameObject> Hierarchy(GameObject root, bool activeOnly)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (activeOnly && !t._gameObject._activeSelf)
                {
                    continue;
                }

                list.Add(t._gameObject);
                for (var i = t._children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t._children[i]);
                }
            }

            return list;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var root in _roots.ToArray())
            {
                if (!root.IsLive)
                {
                    continue;
                }

                foreach (var go in Hierarchy(root, true))
                {
                    if (type.IsInstanceOfType(go))
                    {
                        yield return go;
                    }

                    foreach (var c in go._components.ToArray())
                    {
                        if (type.IsInstanceOfType(c) && !c._destroyed && !(c is Behaviour b && !b.enabled))
                        {
                            yield return c;
                        }
                    }
                }
            }
        }

        internal static Component CreateComponent(GameObject go, Type type, bool runLifecycle)
        {
            if (go._destroyed)
            {
                return null;
            }

            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go._components.Add(c);
            Changed();
            if (c is Collider collider)
            {
                Physics._colliders.Add(collider);
            }

            if (c is MonoBehaviour b)
            {
                _behaviours.Add(b);
                if (runLifecycle)
                {
                    UpdateState(b);
                }
            }

            return c;
        }

        private static MethodEntry FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var entry))
            {
                return entry;
            }

            for (var t = type; t != null && t != typeof(MonoBehaviour) && entry == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(InstanceMembers))
                {
                    var count = m.GetParameters().Length;
                    if (m.Name == name && !m.IsGenericMethodDefinition && count <= 1 && (entry == null || count < entry.Parameters))
                    {
                        entry = new MethodEntry { Method = m, Parameters = count };
                    }
                }
            }

            _methods[(type, name)] = entry;
            return entry;
        }

        private static object Call(MonoBehaviour b, MethodEntry entry, object argument)
        {
            try
            {
                return entry.Method.Invoke(b, entry.Parameters == 1 ? new[] { argument } : null);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
        }

        internal static object Call(MonoBehaviour b, string name, object argument = null)
        {
            var entry = FindMethod(b.GetType(), name);
            return entry == null ? null : Call(b, entry, argument);
        }

        internal static bool Send(MonoBehaviour b, string name, object argument)
        {
            var entry = FindMethod(b.GetType(), name);
            if (entry == null)
            {
                return false;
            }

            Call(b, entry, argument);
            return true;
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void UpdateState(MonoBehaviour b)
        {
            if (_suspend > 0 || b._destroyed)
            {
                return;
            }

            var live = !b._dying && b._gameObject.IsLive;
            if (live && !b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
                live = !b._dying && !b._destroyed && b._gameObject.IsLive;
            }

            var shouldEnable = live && b.enabled;
            if (shouldEnable && !b._onEnabled)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
            else if (!shouldEnable && b._onEnabled)
            {
                b._onEnabled = false;
                Call(b, "OnDisable");
            }

            if (!live)
            {
                StopCoroutines(b, null);
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (_suspend > 0)
            {
                return;
            }

            foreach (var g in Hierarchy(go, false))
            {
                foreach (var c in g._components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        UpdateState(b);
                    }
                }
            }
        }

        private static bool CanRun(MonoBehaviour b) => !b._destroyed && b._awoken && b.enabled && b._gameObject.IsLive;

        private static void RunStarts()
        {
            bool any;
            do
            {
                any = false;
                foreach (var b in _behaviours.ToArray())
                {
                    if (!b._started && CanRun(b))
                    {
                        b._started = true;
                        any = true;
                        if (Call(b, "Start") is IEnumerator routine)
                        {
                            StartCoroutine(b, routine);
                        }
                    }
                }
            }
            while (any);
        }

        private static void CallAll(string name)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (b._started && CanRun(b))
                {
                    var entry = FindMethod(b.GetType(), name);
                    if (entry != null)
                    {
                        Call(b, entry, null);
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }

            if (b._destroyed || !b._gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }

            var c = new Coroutine(b, routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            while (!c._done)
            {
                var top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }

                if (c._done)
                {
                    return;
                }

                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0)
                    {
                        Finish(c);
                        foreach (var waiting in _coroutines.FindAll(w => w._waitFor == c))
                        {
                            waiting._waitFor = null;
                            Advance(waiting);
                        }

                        return;
                    }

                    continue;
                }

                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c._stack.Push(nested);
                    continue;
                }

                // Any other yielded value, null and WaitForSeconds alike, resumes only in the
                // coroutine pass after Update on a later frame. The step has no end-of-frame or
                // after-physics resume point, where Unity resumes WaitForEndOfFrame after
                // rendering the same frame and WaitForFixedUpdate after physics.
                c._resumeFrame = Time._frameCount + 1;
                c._resumeTime = yielded is WaitForSeconds wait ? Time._time + wait._seconds : 0;
                c._waitFor = yielded as Coroutine;
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c._done = true;
            _coroutines.Remove(c);
        }

        private static void RunCoroutines()
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (c._done)
                {
                    continue;
                }

                if (c._owner._destroyed || !c._owner._gameObject.IsLive)
                {
                    Finish(c);
                }
                else if (c._waitFor != null ? c._waitFor._done : Time._frameCount >= c._resumeFrame && Time._time + TimeEpsilon >= c._resumeTime)
                {
                    Advance(c);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour b, Coroutine only)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (c._owner == b && (only == null || c == only))
                {
                    Finish(c);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float time)
        {
            _invokes.Add(new Timer { Target = b, Method = method, Due = Time._time + time });
        }

        private static void RunInvokes()
        {
            foreach (var invoke in _invokes.ToArray())
            {
                if (Time._time + TimeEpsilon >= invoke.Due && _invokes.Remove(invoke) && !invoke.Target._destroyed)
                {
                    var b = (MonoBehaviour)invoke.Target;
                    if (!Send(b, invoke.Method, null))
                    {
                        Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + invoke.Method + " couldn't be called.");
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if ((object)obj != null && !obj._destroyed)
            {
                _destroys.Add(new Timer { Target = obj, Due = Time._time + t });
            }
        }

        private static void RunDestroys()
        {
            foreach (var pending in _destroys.ToArray())
            {
                if (Time._time + TimeEpsilon >= pending.Due && _destroys.Remove(pending))
                {
                    DestroyNow(pending.Target);
                }
            }

            _behaviours.RemoveAll(b => b._destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj._destroyed)
            {
                return;
            }

            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    b._dying = true;
                    UpdateState(b);
                    EndBehaviour(b);
                }

                MarkDestroyed(c);
                c._gameObject._components.Remove(c);
            }
            else
            {
                MarkDestroyed(obj);
            }

            Changed();
        }

        private static void EndBehaviour(MonoBehaviour b)
        {
            StopCoroutines(b, null);
            if (b._awoken && !b._destroyed)
            {
                b._awoken = false;
                Call(b, "OnDestroy");
            }
        }

        private static void MarkDestroyed(Object o)
        {
            o._destroyed = true;
            _all.Remove(o);
        }

        private static void DestroyGameObject(GameObject go)
        {
            var objects = Hierarchy(go, false);
            foreach (var g in objects)
            {
                g._dying = true;
            }

            foreach (var g in objects)
            {
                foreach (var c in g._components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        UpdateState(b);
                    }
                }
            }

            foreach (var g in objects)
            {
                foreach (var c in g._components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        EndBehaviour(b);
                    }
                }
            }

            var t = go.transform;
            if (t._parent != null)
            {
                t._parent._children.Remove(t);
                t._parent = null;
            }

            RemoveRoot(go);
            foreach (var g in objects)
            {
                MarkDestroyed(g);
                foreach (var c in g._components)
                {
                    MarkDestroyed(c);
                }
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var source = original as GameObject ?? (original as Component)?._gameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            _suspend++;
            try
            {
                copy = CopyObjects(source, null, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map);
                    }
                }

                var t = copy.transform;
                var s = source.transform;
                if (parent != null && !worldPositionStays && position == null)
                {
                    t.SetParent(parent, false);
                }
                else
                {
                    t._localPosition = position ?? s.position;
                    t._localRotation = rotation ?? s.rotation;
                    t._localScale = position == null ? s.lossyScale : s._localScale;
                    if (parent != null)
                    {
                        t.SetParent(parent, true);
                    }
                }
            }
            finally
            {
                _suspend--;
            }

            Refresh(copy);
            return map[original];
        }

        private static GameObject CopyObjects(GameObject source, GameObject parent, Dictionary<Object, Object> map)
        {
            // The copy takes the original's name unchanged, where Unity appends (Clone) to the
            // name of the root copy.
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            go.transform.CopyFrom(source.transform);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }

            map[source] = go;
            map[source.transform] = go.transform;
            for (var i = 1; i < source._components.Count; i++)
            {
                map[source._components[i]] = CreateComponent(go, source._components[i].GetType(), false);
            }

            foreach (var child in source.transform._children)
            {
                CopyObjects(child._gameObject, go, map);
            }

            return go;
        }

        // Unity's serialized fields: public or [SerializeField], not [NonSerialized]; on the engine's own
        // types every field that is not [NonSerialized] (their state).
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out var fields))
            {
                return fields;
            }

            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
            {
                var isEngine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(InstanceMembers))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (isEngine || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                    {
                        list.Add(f);
                    }
                }
            }

            return _fields[type] = list.ToArray();
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                var value = CopyValue(f.GetValue(source), map);
                if (value != _skip)
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            // A null field stays null in the copy. Unity's serializer instead gives a field of a
            // serializable class a new instance and an array or list field an empty one.
            if (value == null)
            {
                return null;
            }

            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }

            if (type.IsArray && type.GetArrayRank() == 1)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Element(CopyValue(array.GetValue(i), map), type.GetElementType()), i);
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(Element(CopyValue(item, map), type.GetGenericArguments()[0]));
                }

                return copy;
            }

            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
            {
                return value;
            }

            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(object).Assembly ||
                typeof(Delegate).IsAssignableFrom(type))
            {
                return _skip;
            }

            var result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, result, map);
            return result;
        }

        private static object Element(object value, Type type) =>
            value != _skip ? value : type.IsValueType ? Activator.CreateInstance(type) : null;

    }

    public static class Time
    {
        internal static double _time;
        internal static float _deltaTime;
        internal static int _frameCount;

        public static float deltaTime => _deltaTime;
        public static float time => (float)_time;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        /// <summary>
        /// The value set through SetAxis comes back unchanged and an unknown name gives 0. Unity
        /// smooths keyboard axes by sensitivity and gravity and reports an error for an axis that
        /// is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out var value) ? value : 0;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size, where Unity reports the real screen or window size in pixels.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);

        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);

        /// <summary>
        /// Draws nothing. In Unity these lines show only in the Scene view, or in the Game view
        /// with gizmos on, so gameplay sees no difference.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0)
        {
        }
    }
}

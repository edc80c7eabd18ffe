// Part of the stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;

        [NonSerialized] internal int _instanceId;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] private string _name = "";

        public Object()
        {
            _instanceId = ++_nextId;
            EngineHost.Track(this);
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value)
        {
            _name = value;
        }

        public int GetInstanceID() => _instanceId;

        // A copy of an asset made by Instantiate.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++_nextId;
            EngineHost.Track(copy);
            return copy;
        }

        private static bool IsAlive(Object o) => (object)o != null && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null || (object)b == null)
            {
                return !IsAlive(a) && !IsAlive(b);
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => IsAlive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => _instanceId;

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        public static Object Instantiate(Object original) => EngineHost.Instantiate(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => EngineHost.Instantiate(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            EngineHost.Instantiate(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            EngineHost.Instantiate(original, null, false, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0);

        public static void Destroy(Object obj, float t) => EngineHost.ScheduleDestroy(obj, t);

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        public static Object FindObjectOfType(Type type)
        {
            foreach (var found in EngineHost.FindAll(type))
            {
                return found;
            }

            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _isPrefabRoot;
        [NonSerialized] internal bool _dying;
        private int _layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var isRect = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
            var transform = isRect ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            EngineHost.AddRoot(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => (Transform)_components[0];

        public int layer
        {
            get => _layer;
            // Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
            // for other values; Physics uses this value as a shift count for its layer masks.
            set
            {
                _layer = value;
                EngineHost.Changed();
            }
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf || t._gameObject._destroyed)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        // Whether its behaviours take part in the lifecycle, physics and Find.
        internal bool IsLive
        {
            get
            {
                var t = transform;
                for (; t._parent != null; t = t._parent)
                {
                    var go = t._gameObject;
                    if (!go._activeSelf || go._destroyed || go._dying)
                    {
                        return false;
                    }
                }

                var root = t._gameObject;
                return root._activeSelf && !root._destroyed && !root._dying && !root._isPrefabRoot;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }

            _activeSelf = value;
            EngineHost.Changed();
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(transform) ? transform : null;
            }

            return EngineHost.CreateComponent(this, componentType, true);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }

            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(transform, includeInactive, result);
            }

            return result.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            foreach (var c in t._gameObject._components)
            {
                if (c is T found)
                {
                    result.Add(found);
                }
            }

            foreach (var child in t._children)
            {
                if (includeInactive || child._gameObject._activeSelf)
                {
                    Collect(child, includeInactive, result);
                }
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        public void SendMessage(string methodName, object value)
        {
            var received = false;
            foreach (var c in _components.ToArray())
            {
                if (c is MonoBehaviour b && !b._destroyed)
                {
                    received |= EngineHost.Send(b, methodName, value);
                }
            }

            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        internal override string GetName() => _gameObject.name;

        internal override void SetName(string value)
        {
            _gameObject.name = value;
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        /// <summary>
        /// Component here forwards only the one-argument SendMessage, while Unity's Component also
        /// has overloads that take a value and SendMessageOptions.
        /// </summary>
        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                if (this is MonoBehaviour b)
                {
                    EngineHost.UpdateState(b);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _onEnabled;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal bool _dying;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal int _resumeFrame;
        internal double _resumeTime;
        internal Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }
    }
}

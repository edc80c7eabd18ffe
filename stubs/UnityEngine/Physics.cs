// Part of the stand-in for the Unity engine: colliders as oriented boxes, overlap messages and raycasts (no solver, no gravity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private bool _enabled = true;
        private bool _isTrigger;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                EngineHost.Changed();
            }
        }

        public bool isTrigger
        {
            get => _isTrigger;
            set
            {
                _isTrigger = value;
                EngineHost.Changed();
            }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t._parent)
                {
                    var body = t._gameObject.GetComponent<Rigidbody>();
                    if (body)
                    {
                        return body;
                    }
                }

                return null;
            }
        }

        // The box in the collider's transform space.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 _center;
        private Vector3 _size = Vector3.one;

        public Vector3 center { get => _center; set { _center = value; EngineHost.Changed(); } }
        public Vector3 size { get => _size; set { _size = value; EngineHost.Changed(); } }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = _center;
            size = _size;
        }
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 _center;
        private float _radius = 0.5f;
        private float _height = 2;

        public Vector3 center { get => _center; set { _center = value; EngineHost.Changed(); } }
        public float radius { get => _radius; set { _radius = value; EngineHost.Changed(); } }
        public float height { get => _height; set { _height = value; EngineHost.Changed(); } }

        /// <summary>
        /// The capsule always lies along the local Y axis and is treated as its bounding box, while
        /// Unity's CapsuleCollider has a direction setting and rounded ends. So a radius of 0.5 and
        /// a height of 1 give a 1 by 1 by 1 box, and its corners can report overlaps that Unity
        /// would not.
        /// </summary>
        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = _center;
            size = new Vector3(2 * _radius, Math.Max(_height, 2 * _radius), 2 * _radius);
        }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public bool freezeRotation { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }

        /// <summary>
        /// The transform moves at once here, while in Unity MovePosition takes effect during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public class HingeJoint : Component
    {
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reports the joint's current angle in degrees.
        /// </summary>
        public float angle => 0;
    }

    /// <summary>
    /// Only the other collider is carried here, while Unity's Collision also gives contacts,
    /// relative velocity and the other rigidbody.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        private struct Box
        {
            public Collider Collider;
            public Rigidbody Body;
            public int Layer;
            public Vector3 Center;
            public Vector3 AxisX;
            public Vector3 AxisY;
            public Vector3 AxisZ;
            public Vector3 Half;
            public Vector3 Min;
            public Vector3 Max;
        }

        internal static readonly List<Collider> _colliders = new List<Collider>();
        private static readonly int[] _ignored = new int[32];
        private static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();
        private static Box[] _boxes = new Box[64];
        private static int _boxCount;
        private static int _boxVersion = -1;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignored[layer1] |= 1 << layer2;
                _ignored[layer2] |= 1 << layer1;
            }
            else
            {
                _ignored[layer1] &= ~(1 << layer2);
                _ignored[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignored[layer1] & (1 << layer2)) != 0;

        internal static void ResetState()
        {
            Array.Clear(_ignored, 0, _ignored.Length);
            _contacts.Clear();
            _colliders.Clear();
            _boxCount = 0;
            _boxVersion = -1;
        }

        // The world boxes of the enabled colliders on live objects, rebuilt only after a change.
        private static void BuildBoxes()
        {
            if (_boxVersion == EngineHost.Version)
            {
                return;
            }

            _colliders.RemoveAll(c => c._destroyed);
            _boxCount = 0;
            foreach (var c in _colliders)
            {
                if (!c.enabled || !c._gameObject.IsLive)
                {
                    continue;
                }

                if (_boxCount == _boxes.Length)
                {
                    Array.Resize(ref _boxes, _boxCount * 2);
                }

                var t = c.transform;
                c.LocalBox(out var center, out var size);
                var rotation = t.rotation;
                var scale = t.lossyScale;
                var half = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)) * 0.5f;
                ref var box = ref _boxes[_boxCount++];
                box.Collider = c;
                box.Body = c.attachedRigidbody;
                box.Layer = c._gameObject.layer;
                box.Center = t.TransformPoint(center);
                box.AxisX = rotation * Vector3.right;
                box.AxisY = rotation * Vector3.up;
                box.AxisZ = rotation * Vector3.forward;
                box.Half = half;
                var extent = new Vector3(
                    Math.Abs(box.AxisX.x) * half.x + Math.Abs(box.AxisY.x) * half.y + Math.Abs(box.AxisZ.x) * half.z,
                    Math.Abs(box.AxisX.y) * half.x + Math.Abs(box.AxisY.y) * half.y + Math.Abs(box.AxisZ.y) * half.z,
                    Math.Abs(box.AxisX.z) * half.x + Math.Abs(box.AxisY.z) * half.y + Math.Abs(box.AxisZ.z) * half.z);
                box.Min = box.Center - extent;
                box.Max = box.Center + extent;
            }

            _boxVersion = EngineHost.Version;
        }

        /// <summary>
        /// Only Enter and Exit messages come from this pass, while Unity also sends OnTriggerStay
        /// and OnCollisionStay on every physics step while a contact lasts.
        /// </summary>
        internal static void Simulate()
        {
            BuildBoxes();
            var current = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < _boxCount; i++)
            {
                for (var j = i + 1; j < _boxCount; j++)
                {
                    ref var a = ref _boxes[i];
                    ref var b = ref _boxes[j];
                    if ((a.Body != null || b.Body != null) && a.Body != b.Body && (_ignored[a.Layer] & (1 << b.Layer)) == 0 && Overlap(ref a, ref b))
                    {
                        current.Add(a.Collider._instanceId < b.Collider._instanceId ? (a.Collider, b.Collider) : (b.Collider, a.Collider));
                    }
                }
            }

            var previous = _contacts;
            _contacts = current;
            foreach (var pair in current)
            {
                if (!previous.Contains(pair))
                {
                    Notify(pair.Item1, pair.Item2, "Enter");
                }
            }

            foreach (var pair in previous)
            {
                if (!current.Contains(pair) && Present(pair.Item1) && Present(pair.Item2))
                {
                    Notify(pair.Item1, pair.Item2, "Exit");
                }
            }
        }

        private static bool Present(Collider c) => !c._destroyed && c.enabled && c._gameObject.IsLive;

        private static void Notify(Collider a, Collider b, string phase)
        {
            var trigger = a.isTrigger || b.isTrigger;
            Send(a, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? b : new Collision(b));
            Send(b, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? a : new Collision(a));
        }

        private static void Send(Collider target, string message, object argument)
        {
            if (target._destroyed)
            {
                return;
            }

            foreach (var c in target._gameObject._components.ToArray())
            {
                if (c is MonoBehaviour b && !b._destroyed)
                {
                    EngineHost.Send(b, message, argument);
                }
            }
        }

        // Separating-axis test of two oriented boxes; touching faces do not overlap.
        private static bool Overlap(ref Box a, ref Box b)
        {
            if (a.Max.x <= b.Min.x || b.Max.x <= a.Min.x || a.Max.y <= b.Min.y || b.Max.y <= a.Min.y || a.Max.z <= b.Min.z || b.Max.z <= a.Min.z)
            {
                return false;
            }

            var d = b.Center - a.Center;
            Span<Vector3> axes = stackalloc Vector3[15];
            axes[0] = a.AxisX;
            axes[1] = a.AxisY;
            axes[2] = a.AxisZ;
            axes[3] = b.AxisX;
            axes[4] = b.AxisY;
            axes[5] = b.AxisZ;
            var n = 6;
            for (var i = 0; i < 3; i++)
            {
                for (var j = 3; j < 6; j++)
                {
                    var cross = Vector3.Cross(axes[i], axes[j]);
                    if (cross.sqrMagnitude > 1e-6f)
                    {
                        axes[n++] = cross.normalized;
                    }
                }
            }

            for (var i = 0; i < n; i++)
            {
                var axis = axes[i];
                var distance = Math.Abs(Vector3.Dot(d, axis));
                if (distance >= Radius(ref a, axis) + Radius(ref b, axis) - 1e-5f)
                {
                    return false;
                }
            }

            return true;
        }

        private static float Radius(ref Box box, Vector3 axis) =>
            Math.Abs(Vector3.Dot(box.AxisX, axis)) * box.Half.x + Math.Abs(Vector3.Dot(box.AxisY, axis)) * box.Half.y +
            Math.Abs(Vector3.Dot(box.AxisZ, axis)) * box.Half.z;

        // Entry distance of the ray into the box, or -1 (a miss, or the origin is inside).
        private static float Enter(ref Box box, Vector3 origin, Vector3 direction)
        {
            var p = origin - box.Center;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var inside = true;
            for (var i = 0; i < 3; i++)
            {
                var axis = i == 0 ? box.AxisX : i == 1 ? box.AxisY : box.AxisZ;
                var half = box.Half[i];
                var e = Vector3.Dot(axis, p);
                var f = Vector3.Dot(axis, direction);
                inside &= Math.Abs(e) < half;
                if (Math.Abs(f) < 1e-9f)
                {
                    if (Math.Abs(e) > half)
                    {
                        return -1;
                    }

                    continue;
                }

                var t1 = (-half - e) / f;
                var t2 = (half - e) / f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }

                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far)
                {
                    return -1;
                }
            }

            return inside || near < 0 ? -1 : near;
        }

        private static int CastAll(Ray ray, float maxDistance, int layerMask, List<RaycastHit> hits, out RaycastHit nearest)
        {
            BuildBoxes();
            nearest = default;
            var count = 0;
            var direction = ray.direction;
            if (direction.sqrMagnitude < 1e-12f)
            {
                return 0;
            }

            for (var i = 0; i < _boxCount; i++)
            {
                ref var box = ref _boxes[i];
                if ((layerMask & (1 << box.Layer)) == 0)
                {
                    continue;
                }

                var p = box.Center - ray.origin;
                var reach = maxDistance + box.Half.x + box.Half.y + box.Half.z;
                if (p.sqrMagnitude > reach * reach)
                {
                    continue;
                }

                var distance = Enter(ref box, ray.origin, direction);
                if (distance < 0 || distance > maxDistance)
                {
                    continue;
                }

                var hit = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = box.Collider };
                if (count == 0 || distance < nearest.distance)
                {
                    nearest = hit;
                }

                count++;
                hits?.Add(hit);
            }

            return count;
        }

        /// <summary>
        /// A default layerMask of -1 includes every layer, while Unity's default,
        /// Physics.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1) =>
            CastAll(ray, maxDistance, layerMask, null, out hitInfo) > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1) =>
            CastAll(new Ray(origin, direction), maxDistance, layerMask, null, out hitInfo) > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1) =>
            CastAll(new Ray(origin, direction), maxDistance, layerMask, null, out _) > 0;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var hits = new List<RaycastHit>();
            CastAll(ray, maxDistance, layerMask, hits, out _);
            // Hits come back sorted by distance here, while Unity's RaycastAll gives no particular
            // order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }
}

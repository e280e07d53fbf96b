// Stand-in for the Unity engine (UnityEngine.dll): colliders, rigidbodies, ray casts against the colliders' bounds and the triggers' contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds
        {
            // A zero-size box at the object's position, unlike Unity's bounds of the collider's
            // real shape; a MeshCollider keeps this, so rays can hit it only through that point.
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            // Tests the axis-aligned bounds, not the collider's shape, and a ray that starts
            // inside them hits at distance 0, where Unity reports no hit.
            Bounds b = bounds;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z };
            float[] hi = { b.max.x, b.max.y, b.max.z };
            float tmin = 0f, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                {
                    return false;
                }
            }
            hitInfo.collider = this;
            hitInfo.distance = tmin;
            hitInfo.point = ray.origin + ray.direction * tmin;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 h = size * 0.5f;
                float[] lo = { float.MaxValue, float.MaxValue, float.MaxValue };
                float[] hi = { float.MinValue, float.MinValue, float.MinValue };
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                    Vector3 p = t.TransformPoint(center + c);
                    float[] q = { p.x, p.y, p.z };
                    for (int k = 0; k < 3; k++)
                    {
                        lo[k] = Math.Min(lo[k], q[k]);
                        hi[k] = Math.Max(hi[k], q[k]);
                    }
                }
                Vector3 min = new Vector3(lo[0], lo[1], lo[2]), max = new Vector3(hi[0], hi[1], hi[2]);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;

        public void AddForce(Vector3 force)
        {
            if (!isKinematic)
            {
                velocity += force * (Time.fixedDeltaTime / mass);
            }
        }

        /// <summary>
        /// Empty here; Unity would turn the body.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque)
        {
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                RaycastHit h;
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.Raycast(ray, out h, maxDistance))
                {
                    hits.Add(h);
                }
            }
            // Hits come nearest first, an order that Unity's RaycastAll does not promise.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray, maxDistance, layerMask).Length > 0;
        }

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // The physics step after FixedUpdate: two triggers (one of them on a rigidbody, not the same) that come to overlap each tell their own
        // object and their rigidbody's OnTriggerEnter with the other.
        internal static void Step()
        {
            // Unity also counts a trigger against a collider that is not a trigger and sends
            // OnTriggerStay and OnTriggerExit; none of that happens here.
            Collider[] triggers = Array.FindAll(Object.FindObjectsOfType<Collider>(), c => c.enabled && c.isTrigger);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < triggers.Length; i++)
            {
                for (int j = i + 1; j < triggers.Length; j++)
                {
                    Collider a = triggers[i], b = triggers[j];
                    Rigidbody ra = a.GetComponentInParent<Rigidbody>(), rb = b.GetComponentInParent<Rigidbody>();
                    if (ra == rb || !a.bounds.Intersects(b.bounds)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    Enter(a, ra, b);
                    Enter(b, rb, a);
                }
            }
            touching = now;
        }

        static void Enter(Collider _collider, Rigidbody _body, Collider _other)
        {
            _collider.gameObject.SendMessage("OnTriggerEnter", _other, SendMessageOptions.DontRequireReceiver);
            if (_body != null && _body.gameObject != _collider.gameObject) _body.gameObject.SendMessage("OnTriggerEnter", _other, SendMessageOptions.DontRequireReceiver);
        }
    }
}

// Stand-in for Unity's physics and navigation (Physics, colliders, Rigidbody, NavMeshAgent): plain sphere/box colliders, straight-line agents.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : collider != null ? collider.transform : null;
            }
        }
    }

    /// <summary>
    /// A Collision here carries only the other collider; Unity's Collision also gives contact
    /// points, relative velocity, impulse and the other rigidbody.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; private set; }
    }

    public abstract class Collider : Component
    {
        bool enabledValue = true;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        internal override bool IsEnabled { get { return enabledValue; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal bool Queryable { get { return enabledValue && !destroyed && gameObject.activeInHierarchy; } }
        internal abstract void WorldBox(out Vector3 min, out Vector3 max);
        // A ray that starts inside the collider does not hit it, as in Unity.
        internal abstract bool RayTest(Vector3 origin, Vector3 dir, out float t, out Vector3 normal);
        internal virtual bool Overlaps(Vector3 centre, float radius)
        {
            Vector3 min, max;
            WorldBox(out min, out max);
            return (ClosestInBox(centre, min, max) - centre).sqrMagnitude <= radius * radius;
        }

        internal static Vector3 ClosestInBox(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }
        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        // World bounds of a local box (centre, size) carried through the transform.
        internal void BoxBounds(Vector3 centre, Vector3 size, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                corner = transform.TransformPoint(centre + Vector3.Scale(corner, size));
                min = Vector3.Min(min, corner);
                max = Vector3.Max(max, corner);
            }
        }

        // Slab test in the box's local space, so rotation and scale are exact; t stays the world distance.
        internal bool BoxRay(Vector3 centre, Vector3 size, Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformPoint(origin + dir) - o;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            t = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float lo = Axis(centre, i) - Mathf.Abs(Axis(size, i)) * 0.5f, hi = Axis(centre, i) + Mathf.Abs(Axis(size, i)) * 0.5f;
                float oi = Axis(o, i), di = Axis(d, i);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > enter) { enter = t1; axis = i; sign = di > 0 ? -1f : 1f; }
                if (t2 < exit) exit = t2;
            }
            if (axis < 0 || enter < 0f || enter > exit) return false;
            t = enter;
            Vector3 local = Vector3.zero;
            if (axis == 0) local.x = sign; else if (axis == 1) local.y = sign; else local.z = sign;
            normal = transform.TransformDirection(local).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCentre { get { return transform.TransformPoint(center); } }
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
        internal override void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = WorldCentre, r = Vector3.one * WorldRadius;
            min = c - r;
            max = c + r;
        }
        internal override bool Overlaps(Vector3 centre, float r)
        {
            float sum = WorldRadius + r;
            return (WorldCentre - centre).sqrMagnitude <= sum * sum;
        }
        internal override bool RayTest(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
        {
            Vector3 c = WorldCentre, oc = origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            t = 0f;
            normal = Vector3.zero;
            if (q < 0f || disc < 0f || b > 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            normal = (origin + dir * t - c).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void WorldBox(out Vector3 min, out Vector3 max) { BoxBounds(center, size, out min, out max); }
        internal override bool RayTest(Vector3 origin, Vector3 dir, out float t, out Vector3 normal) { return BoxRay(center, size, origin, dir, out t, out normal); }
    }

    // Without mesh data, a mesh collider is the unit box of its transform (a unit mesh scaled by the object).
    public class MeshCollider : Collider
    {
        internal override void WorldBox(out Vector3 min, out Vector3 max) { BoxBounds(Vector3.zero, Vector3.one, out min, out max); }
        internal override bool RayTest(Vector3 origin, Vector3 dir, out float t, out Vector3 normal) { return BoxRay(Vector3.zero, Vector3.one, origin, dir, out t, out normal); }
    }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f, SleepEnergy = 0.005f, SleepAfter = 0.4f;
        Vector3 velocityValue, pendingAcceleration, pendingAngular;
        bool sleeping;
        float calmTime;

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; sleeping = false; } }
        public Vector3 angularVelocity { get; set; }

        public void Sleep() { sleeping = true; velocityValue = Vector3.zero; angularVelocity = Vector3.zero; }
        public bool IsSleeping() { return sleeping; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: velocityValue += force / mass; break;
                default: velocityValue += force; break;
            }
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            switch (mode)
            {
                // Torque in Force mode is divided by mass alone here; Unity divides torque by the
                // body's inertia tensor.
                case ForceMode.Force: pendingAngular += torque / mass; break;
                case ForceMode.Acceleration: pendingAngular += torque; break;
                case ForceMode.Impulse: angularVelocity += torque / mass; break;
                default: angularVelocity += torque; break;
            }
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }
        // The force falls off linearly to zero at the radius; upwardsModifier lowers the explosion point.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 offset = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce((distance > 0f ? offset / distance : Vector3.up) * explosionForce * scale, mode);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || sleeping) { pendingAcceleration = pendingAngular = Vector3.zero; return; }
            Vector3 v = velocityValue + (pendingAcceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            velocityValue = v * Mathf.Clamp01(1f - drag * dt);
            Vector3 w = (angularVelocity + pendingAngular * dt) * Mathf.Clamp01(1f - angularDrag * dt);
            angularVelocity = w.magnitude > MaxAngularVelocity ? w.normalized * MaxAngularVelocity : w;
            pendingAcceleration = pendingAngular = Vector3.zero;
            transform.position += velocityValue * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
        }

        // Pushes the body out of a static or kinematic collider along the axis of least penetration.
        internal void Resolve(Collider own, Collider other)
        {
            Vector3 aMin, aMax, bMin, bMax;
            own.WorldBox(out aMin, out aMax);
            other.WorldBox(out bMin, out bMax);
            Vector3 push = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float up = i == 0 ? bMax.x - aMin.x : i == 1 ? bMax.y - aMin.y : bMax.z - aMin.z;
                float down = i == 0 ? aMax.x - bMin.x : i == 1 ? aMax.y - bMin.y : aMax.z - bMin.z;
                if (up <= 0f || down <= 0f) return;
                float amount = up < down ? up : -down;
                if (Mathf.Abs(amount) >= best) continue;
                best = Mathf.Abs(amount);
                push = i == 0 ? new Vector3(amount, 0, 0) : i == 1 ? new Vector3(0, amount, 0) : new Vector3(0, 0, amount);
            }
            transform.position += push;
            Vector3 n = push.normalized;
            float into = Vector3.Dot(velocityValue, n);
            if (into < 0f) velocityValue -= n * into;
        }

        // A body that stays below the energy threshold for 0.4 s falls asleep.
        internal void SettleSleep(float dt)
        {
            bool calm = velocityValue.sqrMagnitude * 0.5f < SleepEnergy && angularVelocity.sqrMagnitude * 0.5f < SleepEnergy;
            calmTime = calm ? calmTime + dt : 0f;
            if (calmTime >= SleepAfter) { Sleep(); calmTime = 0f; }
        }
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 1 << 2;
        const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        const int AllLayers = ~0;
        const float ContactOffset = 0.01f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        struct Contact { public Collider a, b; public bool trigger; }
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        static List<T> Live<T>() where T : Component
        {
            var list = new List<T>();
            foreach (Object o in Object.FindObjectsOfType(typeof(T))) list.Add((T)o);
            return list;
        }
        static List<Collider> Colliders(int layerMask)
        {
            return Live<Collider>().FindAll(c => c.Queryable && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in Cast(origin, direction, maxDistance, layerMask))
                if (!found || hit.distance < hitInfo.distance) { hitInfo = hit; found = true; }
            return found;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(start, end - start, out hit, (end - start).magnitude, layerMask);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Colliders(layerMask).FindAll(c => c.Overlaps(position, radius)).ToArray();
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in Colliders(layerMask))
            {
                float t;
                Vector3 normal;
                if (c.RayTest(origin, dir, out t, out normal) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + dir * t, normal = normal, distance = t, collider = c });
            }
            return hits;
        }

        // Called by the host once per frame after FixedUpdate: moves the bodies, then sends trigger and collision messages.
        internal static void EngineStep(float dt)
        {
            if (dt <= 0f) return;
            List<Collider> all = Colliders(AllLayers);
            List<Rigidbody> owners = all.ConvertAll(c => c.attachedRigidbody);
            foreach (Rigidbody body in Live<Rigidbody>())
            {
                bool wasAwake = !body.IsSleeping() && !body.isKinematic;
                body.Integrate(dt);
                if (!wasAwake) continue;
                for (int i = 0; i < all.Count; i++)
                {
                    if (all[i].isTrigger || owners[i] != body) continue;
                    // Bodies are pushed only out of static and kinematic colliders, so two dynamic
                    // bodies pass through each other here, unlike in Unity, where they collide.
                    for (int j = 0; j < all.Count; j++)
                        if (!all[j].isTrigger && owners[j] != body && (owners[j] == null || owners[j].isKinematic)) body.Resolve(all[i], all[j]);
                }
                body.SettleSleep(dt);
            }

            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = owners[i], rb = owners[j];
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // A trigger pair passes this check even when neither collider has a rigidbody,
                    // unlike in Unity, which sends trigger messages only when at least one side
                    // has a Rigidbody.
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (!Touch(a, b, trigger ? 0f : ContactOffset)) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    long key = ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
                    now[key] = new Contact { a = a, b = b, trigger = trigger };
                }

            Dictionary<long, Contact> before = contacts;
            contacts = now;
            foreach (var pair in before)
            {
                Contact c = pair.Value;
                if (!now.ContainsKey(pair.Key) && c.trigger && c.a.Queryable && c.b.Queryable)
                {
                    Send(c.a, "OnTriggerExit", c.b);
                    Send(c.b, "OnTriggerExit", c.a);
                }
            }
            // Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are ever sent; Unity also
            // sends OnTriggerStay, OnCollisionStay and OnCollisionExit.
            foreach (var pair in now)
            {
                if (before.ContainsKey(pair.Key)) continue;
                Contact c = pair.Value;
                if (c.trigger)
                {
                    Send(c.a, "OnTriggerEnter", c.b);
                    Send(c.b, "OnTriggerEnter", c.a);
                }
                else
                {
                    Send(c.a, "OnCollisionEnter", new Collision(c.b));
                    Send(c.b, "OnCollisionEnter", new Collision(c.a));
                }
            }
        }

        // Spheres meet as spheres; a sphere and a box by the box's world bounds; two boxes by their bounds.
        static bool Touch(Collider a, Collider b, float margin)
        {
            SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
            if (sa != null) return b.Overlaps(sa.WorldCentre, sa.WorldRadius + margin);
            if (sb != null) return a.Overlaps(sb.WorldCentre, sb.WorldRadius + margin);
            Vector3 aMin, aMax, bMin, bMax;
            a.WorldBox(out aMin, out aMax);
            b.WorldBox(out bMin, out bMax);
            return aMin.x <= bMax.x + margin && bMin.x <= aMax.x + margin && aMin.y <= bMax.y + margin && bMin.y <= aMax.y + margin
                && aMin.z <= bMax.z + margin && bMin.z <= aMax.z + margin;
        }

        // To the collider's object, and to its rigidbody's object when that is another one, as Unity does.
        static void Send(Collider to, string message, object arg)
        {
            if (!to.Queryable) return;
            to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        internal static void EngineReset()
        {
            contacts.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    // No baked mesh here: every point is on the walkable surface.
    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    /// <summary>
    /// An obstacle has no effect here; in Unity, agents steer around it or it carves the NavMesh.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
    }

    // Walks straight to its destination at its speed and stops within stoppingDistance.
    public class NavMeshAgent : Behaviour
    {
        Vector3 destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// Always false here because SetDestination sets the path at once; in Unity a path can
        /// still be pending for a while after SetDestination.
        /// </summary>
        public bool pathPending { get { return false; } }
        public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, destination) : float.PositiveInfinity; } }

        // Unity drops the path of an agent that is disabled.
        void OnDisable() { hasPath = false; }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destination = target;
            hasPath = true;
            return true;
        }

        public void Move(Vector3 offset)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"Move\" can only be called on an active agent that has been placed on a NavMesh.");
                return;
            }
            transform.position += offset;
        }

        internal override void EngineUpdate(float dt)
        {
            if (!hasPath || remainingDistance <= stoppingDistance) return;
            Vector3 position = transform.position, flat = destination - position;
            transform.position = Vector3.MoveTowards(position, destination, Mathf.Min(speed * dt, remainingDistance - stoppingDistance));
            flat.y = 0f;
            // The agent turns at once to face where it is heading and moves at full speed from the
            // start; a Unity agent turns at angularSpeed and speeds up at its acceleration.
            if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}

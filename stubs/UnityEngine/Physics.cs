// Stand-in for UnityEngine.Physics: queries test rays and boxes against the colliders' bounds; each fixed step sends the
// trigger and collision messages of overlapping bounds. No bodies are moved.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        private static readonly HashSet<int> ignored = new HashSet<int>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = System.Math.Min(layer1, layer2) * 32 + System.Math.Max(layer1, layer2);
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignored.Contains(System.Math.Min(layer1, layer2) * 32 + System.Math.Max(layer1, layer2));
        }

        public static bool autoSimulation { get; set; } = true;
        private static HashSet<(Collider, Collider, bool)> touching = new HashSet<(Collider, Collider, bool)>();

        // Each fixed step: colliders whose bounds overlap get the trigger messages (one is a trigger and one has a
        // rigidbody or character controller) or the collision messages (neither is a trigger and one has a
        // non-kinematic rigidbody): Enter on the first step, Stay while they overlap, Exit when they part.
        internal static void Step() { if (autoSimulation) Simulate(Time.fixedDeltaTime); }
        /// <summary>
        /// The step argument is ignored here, unlike Unity, where Simulate advances the physics by
        /// that much time; this stub only compares overlaps at the moment it is called.
        /// </summary>
        public static void Simulate(float step)
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider, bool)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra != null && ra == rb || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !a.bounds.Intersects(b.bounds)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool moving = trigger ? ra != null || rb != null || a is CharacterController || b is CharacterController
                        : ra != null && !ra.isKinematic || rb != null && !rb.isKinematic;
                    if (moving) now.Add((a, b, trigger));
                }
            foreach (var p in now) Send(p, touching.Contains(p) ? "Stay" : "Enter");
            foreach (var p in touching) if (!now.Contains(p) && p.Item1 != null && p.Item2 != null && p.Item1.enabled && p.Item2.enabled) Send(p, "Exit");
            touching = now;
        }
        private static void Send((Collider a, Collider b, bool trigger) p, string phase)
        {
            Deliver(p.a, p.b, p.trigger, phase);
            Deliver(p.b, p.a, p.trigger, phase);
        }
        private static void Deliver(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null || other == null) return;
            object arg = trigger ? other : new Collision
            {
                collider = other, relativeVelocity = (other.attachedRigidbody?.velocity ?? Vector3.zero) - (self.attachedRigidbody?.velocity ?? Vector3.zero),
                contacts = new[] { new ContactPoint { point = other.ClosestPoint(self.bounds.center), thisCollider = self, otherCollider = other } }
            };
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var g in targets)
                foreach (var m in g.GetComponents<MonoBehaviour>())
                    if (m != null) EngineLoop.Send(m, (trigger ? "OnTrigger" : "OnCollision") + phase, arg);
        }

        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy
                && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
        }

        private static bool Hit(Collider c, Bounds b, Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            float tmin = 0f, tmax = max;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
                if (System.Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d, s = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            // As in Unity, a ray that starts inside a collider does not hit it.
            if (axis < 0) return false;
            Vector3 n = Vector3.zero, pt = ray.GetPoint(tmin);
            if (axis >= 0) n[axis] = sign;
            // UV across the face hit: x/y for a face along z, z/y along x, x/z along y.
            int ua = axis == 0 ? 2 : 0, va = axis == 1 ? 2 : 1;
            Vector3 size = b.size;
            var uv = new Vector2(size[ua] > 0f ? (pt[ua] - b.min[ua]) / size[ua] : 0f, size[va] > 0f ? (pt[va] - b.min[va]) / size[va] : 0f);
            // Unity fills textureCoord only for hits on a MeshCollider and gives zero for other
            // colliders. This stub gives every hit a UV measured across the box face it struck.
            hit = new RaycastHit { collider = c, distance = tmin, point = pt, normal = n, textureCoord = uv };
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q)) if (Hit(c, c.bounds, ray, maxDistance, out RaycastHit h)) list.Add(h);
            return list.ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray, maxDistance, layerMask, q).Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), maxDistance, layerMask, q);
        }
        /// <summary>
        /// Unity sweeps a real sphere. Here, each box grows by the radius on every side, so hits
        /// count near box corners where a sphere would pass by. A cast that starts inside a grown
        /// box returns no hit, whereas Unity reports that collider at distance zero.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var ray = new Ray(origin, direction);
            var list = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q))
            {
                var b = c.bounds;
                b.Expand(radius * 2f);
                if (Hit(c, b, ray, maxDistance, out RaycastHit h)) list.Add(h);
            }
            return list.ToArray();
        }
        /// <summary>
        /// The orientation argument is ignored, unlike Unity, which rotates the box. The query
        /// always uses an axis-aligned box.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Colliders(layerMask, q).Where(c => c.bounds.Intersects(box)).ToArray();
        }
    }
}

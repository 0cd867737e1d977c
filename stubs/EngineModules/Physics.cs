// Stand-in for the engine's physics queries and messages (UnityEngine.Physics, RaycastHit, LayerMask):
// rays and sweeps are tested against the colliders' world boxes, honouring layer masks and triggers;
// each fixed step, non-kinematic bodies move (Rigidbody.Simulate), then overlapping boxes raise OnTrigger* (a trigger is involved) or OnCollision* (a
// non-kinematic body is involved) on both objects' scripts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Answers the engine's physics queries and sends trigger and collision messages, working only
    /// from world-space axis-aligned boxes. In this stub every collider, ray, sphere, capsule and
    /// box is reduced to its box, unlike Unity, which tests each collider's real shape. So a sphere
    /// or capsule can meet something that only its box corner reaches, and a hit reports a box-face
    /// normal.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        /// <summary>The attached body's transform when there is one, else the collider's, as in the engine.</summary>
        public Transform transform => collider == null ? null : rigidbody != null ? rigidbody.transform : collider.transform;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector2 textureCoord => Vector2.zero;
    }

    public static partial class Physics {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        internal const int AllLayers = ~0;
        /// <summary>How near two shapes touch without overlapping.</summary>
        internal const float ContactOffset = 0.01f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        // ---- rays ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sweep(new Bounds(ray.origin, Vector3.zero), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        // ---- sweeps (the swept shape is taken as its axis-aligned box) ----

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sweep(new Bounds(origin, Vector3.one * (radius * 2f)), direction.normalized, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sweep(CapsuleBox(point1, point2, radius), direction.normalized, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        /// <summary>Every collider the box meets along the way; those it overlaps at the start come with distance 0.</summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            // The rotated box is replaced by the axis-aligned box around its eight corners, so a
            // box turned 45 degrees sweeps a wider box than it would in Unity.
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) != 0 ? halfExtents.x : -halfExtents.x,
                    (i & 2) != 0 ? halfExtents.y : -halfExtents.y, (i & 4) != 0 ? halfExtents.z : -halfExtents.z));
            return Sweep(box, direction.normalized, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        // ---- overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Query(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        /// <summary>Colliders the capsule's box overlaps by more than a contact: the floor it stands on is not among them.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            var box = CapsuleBox(point0, point1, radius);
            // Shrinking by ContactOffset drops colliders that only touch, whereas Unity tests the
            // real capsule against each collider's own shape.
            box.extents -= Vector3.one * ContactOffset;
            return Query(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        // ---- the tests ----

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        internal static void Track(Collider c) => colliders.Add(c);
        internal static void Track(Rigidbody b) => bodies.Add(b);

        /// <summary>Every live collider (enabled, on an active object of a scene).</summary>
        internal static List<Collider> Colliders() {
            colliders.RemoveAll(c => c.destroyed);
            return colliders.Where(c => c.live).ToList();
        }

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction qti) {
            bool triggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        static Bounds CapsuleBox(Vector3 p1, Vector3 p2, float radius) {
            var b = new Bounds(p1, Vector3.one * (radius * 2f));
            b.Encapsulate(new Bounds(p2, Vector3.one * (radius * 2f)));
            return b;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit) {
            hit = default;
            if (hits.Count == 0) return false;
            hit = hits.OrderBy(h => h.distance).First();
            return true;
        }

        /// <summary>Moves a box from its center along a direction, against every collider's box. Colliders it
        /// already overlaps are skipped, or reported at distance 0 when includeStart (the *All queries).</summary>
        internal static List<RaycastHit> Sweep(Bounds box, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction qti, bool includeStart, Func<Collider, bool> skip = null) {
            var hits = new List<RaycastHit>();
            foreach (var c in Query(layerMask, qti)) {
                if (skip != null && skip(c)) continue;
                if (SweepOne(box, direction, maxDistance, c, includeStart, out var hit)) hits.Add(hit);
            }
            return hits;
        }

        internal static bool SweepOne(Bounds box, Vector3 direction, float maxDistance, Collider c, bool includeStart, out RaycastHit hit) {
            hit = default;
            var target = c.bounds;
            var grown = new Bounds(target.center, target.size + box.size);
            var inner = grown;
            inner.extents -= Vector3.one * 1E-4f;
            if (inner.extents.x > 0f && inner.extents.y > 0f && inner.extents.z > 0f && inner.Contains(box.center)) {
                if (!includeStart) return false;
                hit = new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -direction };
                return true;
            }
            // A box touching a face is outside the inner box: moving along or away from the face meets nothing.
            var test = inner.extents.x > 0f && inner.extents.y > 0f && inner.extents.z > 0f ? inner : grown;
            if (!test.IntersectRay(new Ray(box.center, direction), out float d) || d > maxDistance || direction == Vector3.zero) return false;
            var p = box.center + direction * d;
            hit = new RaycastHit { collider = c, distance = d, point = target.ClosestPoint(p), normal = FaceNormal(grown, p) };
            return true;
        }

        /// <summary>
        /// The normal is the axis of the grown box's face nearest the hit point, never a slanted
        /// surface normal as Unity gives for a sphere or a mesh.
        /// </summary>
        static Vector3 FaceNormal(Bounds b, Vector3 p) {
            Vector3 mn = b.min, mx = b.max, n = Vector3.up;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++) {
                float dl = Mathf.Abs(p[i] - mn[i]), dh = Mathf.Abs(p[i] - mx[i]);
                if (dl < best) { best = dl; n = Vector3.zero; n[i] = -1f; }
                if (dh < best) { best = dh; n = Vector3.zero; n[i] = 1f; }
            }
            return n;
        }

        // ---- trigger and collision messages ----

        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        /// <summary>Hooks the message step on the loop (again after Engine.Reset), once.</summary>
        internal static void Hook() {
            Engine.onFixedUpdate -= Step;
            Engine.onFixedUpdate += Step;
        }

        static void Step() {
            bodies.RemoveAll(b => b.destroyed);
            foreach (var body in bodies.ToList()) body.Simulate(Time.deltaTime);
            var cols = Colliders().Select(c => (c, b: c.bounds)).OrderBy(x => x.b.min.x).ToList();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < cols.Count; i++) {
                var (a, ab) = cols[i];
                for (int j = i + 1; j < cols.Count && cols[j].b.min.x <= ab.max.x; j++) {
                    var (b, bb) = cols[j];
                    if (a.gameObject == b.gameObject || !ab.Intersects(bb)) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra != null && ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    now[a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)] = trigger;
                }
            }
            var before = touching;
            touching = now;
            foreach (var pair in now) Send(pair.Key, pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
            foreach (var pair in before) if (!now.ContainsKey(pair.Key)) Send(pair.Key, pair.Value, "Exit");
        }

        static void Send((Collider a, Collider b) pair, bool trigger, string phase) {
            if (trigger) {
                Engine.SendToObject(pair.a.gameObject, "OnTrigger" + phase, pair.b);
                Engine.SendToObject(pair.b.gameObject, "OnTrigger" + phase, pair.a);
            } else {
                // Only collider is set on the Collision passed here, while Unity's also carries
                // contact points and relative velocity.
                Engine.SendToObject(pair.a.gameObject, "OnCollision" + phase, new Collision { collider = pair.b });
                Engine.SendToObject(pair.b.gameObject, "OnCollision" + phase, new Collision { collider = pair.a });
            }
        }
    }

    /// <summary>A set of layers as bits; the layer names are a fixed table: the engine's built-in ones and the game's.</summary>
    [Serializable]
    public partial struct LayerMask {
        [SerializeField] int m_Mask;

        /// <summary>
        /// The layer names come from this fixed table, unlike Unity, which reads them from the
        /// project's layer settings.
        /// </summary>
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "Interactive", "NonCollidingInteractive", "FurniturePlace", "Player",
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

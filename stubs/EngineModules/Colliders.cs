// Stand-in for the engine's physics components (UnityEngine.Collider and its kinds, CharacterController,
// Rigidbody, Collision): colliders have world bounds from their transform, center and size; a controller's
// Move stops at solid colliders and slides along them; a body falls and flies by its velocity until it meets a collider.
using System;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public partial class PhysicMaterial : Object { }

    public partial class Collider : Component {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public PhysicMaterial sharedMaterial;

        public Collider() {
            Physics.Hook();
            Physics.Track(this);
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => go.GetComponentInParent<Rigidbody>(true);

        /// <summary>The world axis-aligned box around the collider.</summary>
        public Bounds bounds => WorldBox(LocalBox());

        /// <summary>The collider's box in its transform's local space.</summary>
        internal virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.one);

        internal Bounds WorldBox(Bounds local) {
            var t = transform;
            Vector3 mn = local.min, mx = local.max;
            var b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }

        /// <summary>Takes part in queries and messages: enabled, on an active object of a scene.</summary>
        internal bool live => !destroyed && m_Enabled && go != null && go.activeInHierarchy;

        internal static Bounds Capsule(Vector3 center, float radius, float height, int direction) {
            var size = Vector3.one * (radius * 2f);
            size[direction] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public partial class BoxCollider : Collider {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Bounds LocalBox() => new Bounds(m_Center, m_Size);
    }

    public partial class SphereCollider : Collider {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        /// <summary>
        /// With a non-uniform scale this box is stretched along each axis, while Unity scales the
        /// radius by the largest axis so the collider stays a sphere.
        /// </summary>
        internal override Bounds LocalBox() => new Bounds(m_Center, Vector3.one * (m_Radius * 2f));
    }

    public partial class CapsuleCollider : Collider {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override Bounds LocalBox() => Capsule(m_Center, m_Radius, m_Height, m_Direction);
    }

    /// <summary>The collider a CharacterController's Move ran into, sent as OnControllerColliderHit.</summary>
    public partial class ControllerColliderHit {
        public Collider collider { get; internal set; }
        public Vector3 normal { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    /// <summary>An upright capsule that Move displaces.</summary>
    public partial class CharacterController : Collider {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_SkinWidth = 0.08f;
        [SerializeField] float m_SlopeLimit = 45f;
        [SerializeField] float m_StepOffset = 0.3f;
        bool _grounded;

        public bool enableOverlapRecovery = true;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public float skinWidth { get => m_SkinWidth; set => m_SkinWidth = value; }
        public float slopeLimit { get => m_SlopeLimit; set => m_SlopeLimit = value; }
        public float stepOffset { get => m_StepOffset; set => m_StepOffset = value; }
        public bool isGrounded => _grounded;

        internal override Bounds LocalBox() => Capsule(m_Center, m_Radius, m_Height, 1);

        /// <summary>Moves the transform by motion, stopping at solid colliders (other than its own object's and
        /// children's) and sliding along them; grounded when it stood on one.</summary>
        public CollisionFlags Move(Vector3 motion) {
            if (!live) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            var remaining = motion;
            // Unlike Unity, which sweeps the capsule itself and climbs by stepOffset and
            // slopeLimit, this sweeps the capsule's world box and slides along at most three hits
            // per call; skinWidth, slopeLimit and stepOffset are never read.
            for (int i = 0; i < 3 && remaining.sqrMagnitude > 1E-12f; i++) {
                float len = remaining.magnitude;
                var dir = remaining / len;
                var hits = Physics.Sweep(bounds, dir, len, Physics.AllLayers, QueryTriggerInteraction.Ignore, false,
                    c => c.transform.IsChildOf(transform));
                if (hits.Count == 0) { transform.position += remaining; break; }
                var hit = hits.OrderBy(h => h.distance).First();
                transform.position += dir * Mathf.Max(0f, hit.distance - 1E-3f);
                flags |= hit.normal.y > 0.5f ? CollisionFlags.Below : hit.normal.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                Engine.SendToObject(go, "OnControllerColliderHit", new ControllerColliderHit { collider = hit.collider, normal = hit.normal });
                remaining = Vector3.ProjectOnPlane(dir * (len - hit.distance), hit.normal);
            }
            _grounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    /// <summary>Holds the body's state; position and rotation are the transform's. Each fixed step a
    /// non-kinematic body falls under gravity and moves by its velocity until its colliders' box meets a
    /// solid collider: on a floor it comes to rest, against a wall it slides.</summary>
    public partial class Rigidbody : Component {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity, angularVelocity;

        public Rigidbody() {
            Physics.Hook();
            Physics.Track(this);
        }

        /// <summary>
        /// Unlike Unity, the body never turns here: angularVelocity is stored but never applied to
        /// the rotation.
        /// </summary>
        internal void Simulate(float dt) {
            if (isKinematic || destroyed || !go.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * dt;
            var motion = velocity * dt;
            if (motion.sqrMagnitude < 1E-12f) return;
            var own = go.GetComponentsInChildren<Collider>().Where(c => c.live && !c.isTrigger && c.attachedRigidbody == this).ToList();
            if (own.Count == 0) { transform.position += motion; return; }
            var box = own[0].bounds;
            foreach (var c in own) box.Encapsulate(c.bounds);
            float len = motion.magnitude;
            var dir = motion / len;
            var hits = Physics.Sweep(box, dir, len, Physics.AllLayers, QueryTriggerInteraction.Ignore, false,
                c => c.attachedRigidbody == this || c.transform.IsChildOf(transform));
            if (hits.Count == 0) { transform.position += motion; return; }
            var hit = hits.OrderBy(h => h.distance).First();
            transform.position += dir * Mathf.Max(0f, hit.distance - 1E-3f);
            velocity = hit.normal.y > 0.5f ? Vector3.zero : Vector3.ProjectOnPlane(velocity, hit.normal);
        }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode) {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode) {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / m); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
    }

    /// <summary>What OnCollisionEnter / Stay / Exit receive: the other collider.</summary>
    public partial class Collision {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }
}

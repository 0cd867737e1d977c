// Stand-in for the engine's navigation (UnityEngine.AI: NavMesh, NavMeshAgent, NavMeshPath, NavMeshHit):
// the mesh lies on the ground (the colliders that no body moves: floors, terrains' boxes...); an agent walks a straight line to
// its destination at its speed, each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI {
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public partial struct NavMeshHit {
        public Vector3 position;
        public bool hit;
    }

    /// <summary>A straight path: its start and its end.</summary>
    public partial class NavMeshPath {
        internal Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static partial class NavMesh {
        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        /// <summary>The ground's point below the point (a collider that no body moves), within maxDistance; none beyond it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            var ground = Physics.Sweep(new Bounds(sourcePosition, Vector3.zero), Vector3.down, maxDistance, Physics.AllLayers,
                QueryTriggerInteraction.Ignore, false, c => c.attachedRigidbody != null).OrderBy(h => h.distance).FirstOrDefault();
            hit = new NavMeshHit { position = ground.collider != null ? ground.point : sourcePosition, hit = ground.collider != null };
            return hit.hit;
        }

    }

    public partial class NavMeshAgent : Behaviour {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float stoppingDistance;
        public bool updateRotation = true;

        Vector3 _destination;
        bool _hasPath, _isStopped;
        Vector3 _velocity;

        static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        public NavMeshAgent() {
            agents.Add(this);
            Engine.onUpdate -= Walk;
            Engine.onUpdate += Walk;
        }

        public Vector3 destination => _hasPath ? _destination : transform.position;
        public bool hasPath => _hasPath;
        public bool pathPending => false;
        /// <summary>A straight path always reaches its end.</summary>
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool isStopped { get => _isStopped; set => _isStopped = value; }
        /// <summary>Within this much of its stopping distance an agent has arrived (a float's error is no step).</summary>
        const float Tolerance = 1E-4f;

        public float remainingDistance => _hasPath ? Mathf.Max(0f, Vector3.Distance(transform.position, _destination) - Tolerance) : 0f;
        public Vector3 velocity { get => _velocity; set => _velocity = value; }

        public bool SetDestination(Vector3 target) {
            if (!isActiveAndEnabled) {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            _hasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) {
            path.corners = new[] { transform.position, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public bool SetPath(NavMeshPath path) =>
            path.corners.Length > 0 && SetDestination(path.corners[path.corners.Length - 1]);

        public void ResetPath() {
            _hasPath = false;
            _velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition) {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        /// <summary>Each frame: every agent on its way takes a straight step toward its destination, stopping within stoppingDistance.</summary>
        static void Walk() {
            agents.RemoveAll(a => a.destroyed);
            foreach (var a in agents.ToList()) {
                if (!a.isActiveAndEnabled) { a._velocity = Vector3.zero; a._hasPath = false; continue; }
                if (!a._hasPath || a._isStopped) { a._velocity = Vector3.zero; continue; }
                var t = a.transform;
                var to = a._destination - t.position;
                float dist = to.magnitude, step = a.speed * Time.deltaTime;
                if (dist <= a.stoppingDistance + Tolerance || dist < Tolerance) { a._velocity = Vector3.zero; continue; }
                var dir = to / dist;
                float move = Mathf.Min(step, dist - a.stoppingDistance);
                a._velocity = Time.deltaTime > 0f ? dir * a.speed : Vector3.zero;
                t.position += dir * move;
                var flat = new Vector3(dir.x, 0f, dir.z);
                if (a.updateRotation && flat.sqrMagnitude > 1E-6f) t.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}

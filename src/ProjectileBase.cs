/*
 * Shared projectile behaviour. Each physics step it integrates velocity with optional gravity,
 * moves and faces along the step, passes the segment to HandleCollision for subclasses, and
 * removes itself after 3 seconds. Destroy detaches any trail so it outlives the projectile.
 */
using Unity.Netcode;
using UnityEngine;

public class ProjectileBase : NetworkBehaviour
{
    public enum Type
    {
        None,
        CrossbowBolt,
        HornetStinger,
        WebSpit,
        BossCultistProjectile
    }
    public Type type;

    public float speed = 100;
    public ushort damage = 10;
    public bool useGravity = true;
    public bool destroyOnHit = true;

    [HideInInspector]
    public ulong clientOwnerId;

    protected bool _active = true;

    /// <summary>
    /// In the subclasses shown, only the copy with master set applies damage.
    /// </summary>
    [HideInInspector]
    public bool master;

    [SerializeField]
    protected LayerMask interactiveLM;
    [SerializeField]
    private TrailRenderer trailRenderer;

    protected float _flyTime;
    protected Vector3 _velocity;

    [HideInInspector]
    public Transform target;
    [HideInInspector]
    public Vector3 offset;

    public System.Action<EffectsController> OnHit;

    [SerializeField]
    protected SoundEvent _impactSoundEvent;

    protected virtual void Start()
    {
        _velocity = transform.forward * speed;
    }

    protected virtual void Destroy()
    {
        if (trailRenderer != null)
        {
            trailRenderer.emitting = false;
            // Unparented so Destroy(gameObject) below does not remove the trail with the
            // projectile.
            trailRenderer.transform.SetParent(null);
        }

        _active = false;
        Destroy(gameObject);
    }

    protected virtual void FixedUpdate()
    {
        if (!_active) return;

        _flyTime += Time.deltaTime;
        var p1 = transform.position;
        // Gravity is added every step when the useGravity field is set.
        if (useGravity) _velocity += Physics.gravity * Time.deltaTime;
        // With speed 100 and a 0.02 s step, the segment p1 to p2 is 2 units long, and gravity adds
        // about -0.2 to vertical velocity per step.
        var p2 = p1 + _velocity * Time.deltaTime;

        transform.Translate(_velocity * Time.deltaTime, Space.World);
        transform.rotation = Quaternion.LookRotation(p2 - p1);

        HandleCollision(p1, p2);

        if (_flyTime > 3) Destroy();
    }

    protected virtual void HandleCollision(Vector3 p1, Vector3 p2)
    {
    }
}

/*
 * Runs a melee weapon on the local player. Update starts an attack whenever the animator's base
 * layer is in Idle and fire is held, so holding fire repeats attacks; release returns State to 0,
 * and both are also sent to the server. Animation events from the child AnimListener then drive
 * the hit. "HitBegin" and "SwingBegin" probe for something solid in reach, switch State between 1
 * and 2 and record the surface type. "Hit" picks a Vulnerable target, damages it, wears the weapon
 * and plays the slice sound for that surface.
 */
using FMOD.Studio;
using UnityEngine;

public class WeaponTool : MonoBehaviour
{
    public ItemData toolData;

    private uint _itemId;
    private Item _item;

    public float hitDist = 2f;
    public LayerMask solidLM;

    private int _vulnerableId;
    private Vulnerable _vulnerable;

    private Animator _animator;
    private AnimListener _animListener;

    /// <summary>
    /// Precomputed hashes for comparing with the animator's shortNameHash without hashing every
    /// frame.
    /// </summary>
    private int _idleAnimNameHash = Animator.StringToHash("Idle");
    private int _hitAnimNameHash = Animator.StringToHash("Hit");
    private int _swingAnimNameHash = Animator.StringToHash("Swing");

    public ushort damage;

    PlayerNet localPlayerNet;

    private string _surfaceParamName = "surface";
    /// <summary>
    /// Surface type from the last begin event, passed as the "surface" parameter of the slice
    /// sound.
    /// </summary>
    private byte _surfaceParamValue;

    [SerializeField]
    private bool _isSphereCast;
    [SerializeField]
    private float _sphereCastRadius = 0.1f;

    void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        localPlayerNet = PlayerInventory.Instance.GetComponent<PlayerNet>();
        _animListener = GetComponentInChildren<AnimListener>();
        _animListener.onAnim += OnAnim;
    }

    void OnEnable()
    {
        // The selected id is cached on enable and used for wear requests until the next enable.
        _itemId = PlayerInventory.Instance.selectedItemId;
        _item = PlayerInventory.Instance.selectedItem;
    }

    void OnDisable()
    {
        // Resets State and sends a release, so an attack does not keep running locally or on the
        // server while this component is disabled.
        _animator.SetInteger("State", 0);
        localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClickRelease);
    }

    void OnDestroy()
    {
        _animListener.onAnim -= OnAnim;
    }

    void Update()
    {
        if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _idleAnimNameHash && PlayerInput.Instance.GetFireInputHeld())
        {
            _animator.SetInteger("State", 1);
            localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClick);
        }
        else if (PlayerInput.Instance.GetFireInputReleased())
        {
            _animator.SetInteger("State", 0);
            localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClickRelease);
        }
    }

    void OnAnim(string s)
    {
        Ray ray = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f);
        if (s == "Hit")
        {
            _vulnerableId = 0;
            Vector3 hitDir = PlayerMovement.Instance.mainCamera.transform.forward;
            Vector3 hitPoint = Vector3.zero;
            Vector3 hitNormal = Vector3.zero;
            // The interactive in sight is preferred; its layer must contain every bit of the
            // Vulnerable flag.
            if (PlayerInventory.Instance.interactiveInSight &&
                (PlayerInventory.Instance.interactive.layer & Interactive.Layer.Vulnerable) == Interactive.Layer.Vulnerable)
            {
                int id = PlayerInventory.Instance.interactive.transform.GetInstanceID();
                if (id != _vulnerableId && PlayerInventory.Instance.interactive.TryGetComponent<Vulnerable>(out Vulnerable vulnerable))
                {
                    _vulnerableId = id;
                    _vulnerable = vulnerable;
                    hitPoint = PlayerInventory.Instance.interactiveHit.point;
                    hitNormal = PlayerInventory.Instance.interactiveHit.normal;
                }
            }
            else if (_isSphereCast && Physics.SphereCast(ray, _sphereCastRadius, out RaycastHit hit, hitDist, solidLM, QueryTriggerInteraction.Ignore))
            {
                int id = hit.transform.GetInstanceID();
                if (id != _vulnerableId && hit.transform.TryGetComponent<Interactive>(out Interactive interactive) &&
                    (interactive.layer & Interactive.Layer.Vulnerable) == Interactive.Layer.Vulnerable &&
                    hit.rigidbody.TryGetComponent<Vulnerable>(out Vulnerable vulnerable))
                {
                    _vulnerableId = id;
                    _vulnerable = vulnerable;
                    hitPoint = hit.point;
                    hitNormal = hit.normal;
                }
            }
            // A target is struck only if one was found and it is not invincible; the hit direction
            // is the camera's forward.
            if (_vulnerableId != 0 && !_vulnerable.invinsible.Value)
            {
                _vulnerable.Hit(damage, toolData.id, hitDir, hitPoint, hitNormal);
                if (toolData.durability > 0)
                {
                    // The break sound plays when the remaining durability is no more than one
                    // hit's worth, for example 3 left with 5 per hit; wear is sent on every hit of
                    // a tool with durability.
                    if (PlayerInventory.Instance.inventory.GetItemById(_itemId, out Item item, true) && item.durability <= toolData.durabilityPerHit)
                    {
                        SoundManager.Instance.Play(SoundEvent.Break, transform.position);
                        SoundManager.Instance.PlayServerRpc(SoundEvent.Break, transform.position);
                    }
                    ItemManager.Instance.DamageToolServerRpc(_itemId);
                }
            }
            // The slice sound plays on every hit event, with or without a target, using the
            // surface value from the latest begin event.
            SoundManager.Instance.Play(SoundEvent.MeleeSlice, transform.position, out EventInstance eventInstance, _surfaceParamName, _surfaceParamValue);
            SoundManager.Instance.PlayServerRpc(SoundEvent.MeleeSlice, transform.position, _surfaceParamName, _surfaceParamValue);
        }
        else if (s == "HitBegin" || s == "SwingBegin")
        {
            int state = _animator.GetInteger("State");
            // A ray is tried first; the sphere cast runs only when the ray misses and sphere
            // casting is enabled, and it fills the same hit.
            if (Physics.Raycast(ray, out RaycastHit hit, hitDist, solidLM, QueryTriggerInteraction.Ignore) ||
                (_isSphereCast && Physics.SphereCast(ray, _sphereCastRadius, out hit, hitDist, solidLM, QueryTriggerInteraction.Ignore)))
            {
                // State 2 is set only from 1, and only 2 goes back to 1 on a miss, so a State 0
                // set by a release is left alone here.
                if (state == 1)
                {
                    _animator.SetInteger("State", 2);
                }
                // The collider's surface type, with Grass passed as the default, is stored as a
                // byte for the next slice sound.
                _surfaceParamValue = (byte)SoundManager.Instance.GetColliderSurfaceType(hit.collider, SoundManager.SurfaceType.Grass);
            }
            else
            {
                if (state == 2)
                {
                    _animator.SetInteger("State", 1);
                }
                // A miss plays the whoosh only locally; no server RPC is sent here.
                SoundManager.Instance.Play(SoundEvent.Whoosh, transform.position);
            }
        }
    }
}

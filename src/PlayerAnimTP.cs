/*
 * Drives a networked player's third-person body from the values its PlayerNet synchronizes. Turn
 * and pitch angles are smoothed each physics step, and the animation state sets the animator's
 * move state. The selected item id spawns the held prefab and picks a torso pose, and animation
 * events fire animator triggers. Start subscribes these handlers and replays the current values,
 * and OnDestroy unsubscribes them. On female avatars a left-hand IK constraint is blended in or
 * out through one shared DOTween handle. Death and Reset switch between a root-motion death pose
 * and the normal rig, and toggle the hold-to-revive interaction on other players' bodies.
 */
using DG.Tweening;
using System.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using static Item;
using TMPro;

// execute as last to be sure that nickname "isLocal" initialized
[DefaultExecutionOrder(100000)]
public class PlayerAnimTP : MonoBehaviour
{
    public static PlayerAnimTP Instance;

    /// <summary>
    /// Scales the smoothed pitch before it rotates aimTransform, so the torso follows only part of
    /// the look angle.
    /// </summary>
    [SerializeField] private float vAngleMul = 0.2f;
    [SerializeField] private float handTweenDuration = 0.2f;
    /// <summary>
    /// Wait before the left-hand IK blends back in after a tool is equipped, used by EnableHandRig.
    /// </summary>
    [SerializeField] private float handTweenDelay = 0.2f;

    private bool _debugLog;

    private PlayerNet _playerNet;
    public PlayerAvatar playerAvatar;
    [SerializeField] private Animator animator;
    public NetworkAnimator networkAnimator;
    
    public Transform aimTransform;
    public float aimTransformXOffset;
    public bool isLocal;
    public bool isFemale;
    Interactive _interactive;

    public float hAngle;
    public float vAngle;
    private float hAngleV;
    private float vAngleV;

    public Transform handRoot;
    public GameObject handItem;

    private TextMeshPro _nameText;
    private Collider _collider;
    [SerializeField] private Collider[] _deadColliders;

    public Transform deadLookAt;

    [Header("Female Avatar Hand Fix")]
    [SerializeField] private TwoBoneIKConstraint leftHandRig;
    [SerializeField] private Transform handIKTarget;
    [SerializeField] private Transform axeIKPosition;
    [SerializeField] private Transform hoeIKPosition;

    /// <summary>
    /// Held item id remembered so the Use event can decide, one second later, whether the left hand
    /// grips again.
    /// </summary>
    private uint lastItemId;

    /// <summary>
    /// The single running hand-weight tween; each new blend completes it first so two tweens never
    /// write leftHandRig.weight at once.
    /// </summary>
    private Tween handTween;

    /// <summary>
    /// Only gathers components from the parent and children; handlers are wired in Start, once
    /// every component has run its own Awake.
    /// </summary>
    void Awake()
    {
        _debugLog = DebugLog.Instance.playerAnimTP;

        _playerNet = GetComponentInParent<PlayerNet>();
        _interactive = GetComponentInParent<Interactive>();

        playerAvatar = GetComponentInChildren<PlayerAvatar>();

        _nameText = GetComponentInChildren<TextMeshPro>();
        _collider = GetComponent<Collider>();

        animator = GetComponentInChildren<Animator>();
        networkAnimator = GetComponentInChildren<NetworkAnimator>();
    }

    void Start()
    {
        _interactive.onInteract += OnInteract;

        _playerNet.animStateNet.OnValueChanged += OnAnimStateChanged;
        _playerNet.selectedHandItemDataId.OnValueChanged += OnSelectedHandItemDataId;
        _playerNet.onAnimEvent += OnAnimEvent;

        // Replays the values already synchronized, since OnValueChanged fires only on later
        // changes; the old id 0 means no held item is destroyed on this first call.
        OnAnimStateChanged(PlayerNet.AnimState.StandIdle, _playerNet.animStateNet.Value);
        OnSelectedHandItemDataId(0, _playerNet.selectedHandItemDataId.Value);

        if (_debugLog) Debug.Log("PlayerAnimTP.Start");
        _nameText.text = _playerNet.nickname.Value.ToString();

        // Revive interaction starts enabled only if the player is already dead (hp 0) when this
        // body appears.
        _interactive.SetInteractParams(Interactive.Event.UseHold, _playerNet.hp.Value == 0, string.Empty);
    }

    void OnDestroy()
    {
        _playerNet.animStateNet.OnValueChanged -= OnAnimStateChanged;
        _playerNet.selectedHandItemDataId.OnValueChanged -= OnSelectedHandItemDataId;
        _playerNet.onAnimEvent -= OnAnimEvent;

        _interactive.onInteract -= OnInteract;
    }

    void FixedUpdate()
    {
        // Hidden avatars keep their last angles, and the smoothing resumes from them once the
        // avatar is shown again.
        if (!playerAvatar.isVisible) return;

        // Smooth angles
        float newAngle = _playerNet.hAngleNet.Value;
        // Folds yaw beyond ±92.5 degrees back by 180, so 120 becomes -60 and -100 becomes 80,
        // keeping the body turn inside roughly a half circle.
        if (newAngle < -92.5f)
            newAngle += 180;
        else if (newAngle > 92.5f)
            newAngle -= 180;
        // SmoothDamp eases toward the target over about 0.25 s, and hAngleV carries its velocity
        // from call to call, so it must persist between steps.
        hAngle = Mathf.SmoothDamp(hAngle, newAngle, ref hAngleV, 0.25f);
        transform.localRotation = Quaternion.Euler(0, hAngle, 0);

        vAngle = Mathf.SmoothDamp(vAngle, _playerNet.vAngleNet.Value, ref vAngleV, 0.25f);
        // For example vAngle 50 with vAngleMul 0.2 tilts aimTransform by 10 degrees plus
        // aimTransformXOffset around X.
        aimTransform.localRotation = Quaternion.Euler((vAngle * vAngleMul) + aimTransformXOffset, 0f, 0f);
    }

    void OnAnimStateChanged(PlayerNet.AnimState animStatePrv, PlayerNet.AnimState animState)
    {
        if (_debugLog) Debug.Log($"PlayerAnimTP.OnAnimStateChanged {animState}");

        // A dead player keeps its death pose, because move-state changes are ignored while hp is
        // 0.
        if (_playerNet.hp.Value > 0)
            animator.SetInteger("MoveState", (byte)animState);
    }

    void OnSelectedHandItemDataId(uint oldId, uint itemDataId)
    {
        if (!playerAvatar.isVisible) return;

        if (_debugLog) Debug.Log($"PlayerAnimTP.OnSelectedHandItemDataId {itemDataId}");

        lastItemId = itemDataId;

        // The previous prefab is destroyed only when an item was actually held; an old id of 0
        // leaves handItem alone.
        if (oldId > 0 && handItem != null)
            Destroy(handItem);

        if (itemDataId > 0)
        {
            if (ItemManager.Instance.GetItemData(itemDataId, out ItemData id))
            {
                if (id.type == ItemData.Type.Tool)
                {
                    handItem = Instantiate(id.tpPrefab, handRoot.position, handRoot.rotation, handRoot);
                    // The female override values replace the spawn transform relative to handRoot,
                    // and male avatars keep the handRoot pose.
                    if (id.tpPrefab.TryGetComponent<TPItemOverrides>(out TPItemOverrides overrides) && isFemale)
                    {
                        handItem.transform.localPosition = overrides.postionOverrideF;
                        handItem.transform.localEulerAngles = overrides.rotationOverrideF;
                        handItem.transform.localScale = overrides.scaleOverrideF;
                    }

                    // Tool ids 301 and 302 select the Hoe pose, and 305, 350, 351 and 390 select
                    // the Axe pose; both move the IK target and grip again after handTweenDelay.
                    // Any other tool id changes neither the torso state nor the hand rig.
                    switch (id.id)
                    {
                        case 302:
                        case 301:
                            animator.SetInteger("TorsoState", (int)AnimState.Hoe);
                            EnableHandRig(hoeIKPosition, handTweenDelay);
                            break;
                        case 350:
                        case 351:
                        case 305:
                        case 390:
                            animator.SetInteger("TorsoState", (int)AnimState.Axe);
                            EnableHandRig(axeIKPosition, handTweenDelay);
                            break;
                        case 355:
                        case 360:
                            DisableHandRig();
                            animator.SetInteger("TorsoState", (int)AnimState.Torch);
                            break;
                        case 310:
                        case 304:
                            DisableHandRig();
                            animator.SetInteger("TorsoState", (int)AnimState.Idle);
                            break;
                        case 303:
                            DisableHandRig();
                            animator.SetInteger("TorsoState", (int)AnimState.FishingRod);
                            break;
                    }
                }
                else
                {
                    DisableHandRig();
                    animator.SetInteger("TorsoState", (int)AnimState.Idle);

                }
            }
        }
        else
        {
            animator.SetInteger("TorsoState", (int)AnimState.Idle);
            DisableHandRig();
        }
    }

    private void DisableHandRig()
    {
        if (isFemale)
        {
            // Complete jumps the previous tween to its end value before the new blend toward
            // weight 0 starts.
            handTween.Complete();
            handTween = DOTween.To(() => leftHandRig.weight, v => leftHandRig.weight = v, 0, handTweenDuration);
        }
    }

    private void EnableHandRig(Transform newIKTargetPos, float delay)
    {
        if (isFemale)
        {
            // The IK target is placed before the weight rises, so the hand blends toward the new
            // tool's grip point.
            handIKTarget.position = newIKTargetPos.position;
            handTween.Complete();
            handTween = DOTween.To(() => leftHandRig.weight, v => leftHandRig.weight = v, 1, handTweenDuration).SetDelay(delay);
        }
    }

    void OnAnimEvent(PlayerNet.AnimEvent ae)
    {
        // Reset is handled at once, and the coroutine started afterwards has no case for it, so it
        // does nothing further for Reset.
        if (ae == PlayerNet.AnimEvent.Reset)
            Reset();

        StartCoroutine(IEOnAnimEvent(ae));
    }

    IEnumerator IEOnAnimEvent(PlayerNet.AnimEvent ae)
    {
        if (_debugLog) Debug.Log($"PlayerAnimTP.IEOnAnimEvent {ae}");

        switch (ae)
        {
            case PlayerNet.AnimEvent.Use:
                animator.SetTrigger("Use");
                if (handItem != null && isFemale)
                {
                    handTween.Complete();
                    handTween = DOTween.To(() => leftHandRig.weight, v => leftHandRig.weight = v, 0, handTweenDuration);
                    // Releases the left hand for the use animation, waits one second, then reads
                    // lastItemId, so a selection change during the wait decides the final weight.
                    yield return new WaitForSeconds(1);
                    if (_debugLog) Debug.Log("- 1 sec later");
                    // Chest, rod and torch ids keep the hand free, and every other held item grips
                    // again. Male avatars skip this, as only the female avatar uses the left-hand IK.
                    switch (lastItemId)
                    {
                        case 310:// Chest
                        case 304:// Chest
                        case 303:// Fishing Rod
                        case 355:// Torch
                        case 360:// Torch
                            handTween = DOTween.To(() => leftHandRig.weight, v => leftHandRig.weight = v, 0, handTweenDuration);
                            break;
                        default:
                            handTween = DOTween.To(() => leftHandRig.weight, v => leftHandRig.weight = v, 1, handTweenDuration);
                            break;
                    }
                }
                break;
            // TorsoActionState stays 1 while the button is held and returns to 0 on release.
            case PlayerNet.AnimEvent.LeftClick:
                animator.SetInteger("TorsoActionState", 1);
                break;
            case PlayerNet.AnimEvent.LeftClickRelease:
                animator.SetInteger("TorsoActionState", 0);
                break;
            case PlayerNet.AnimEvent.FishingRodThrow:
                animator.SetTrigger("Throw Rod");
                break;
            case PlayerNet.AnimEvent.FishingRodPullOut:
                animator.SetTrigger("Pull Out Rod");
                break;
        }
    }

    public void SetName(string name)
    {
        if (_nameText != null)
            _nameText.text = name;
    }

    public void SetFP()
    {
        // Marks this body as the local player's own, so Death and Reset take the local branches
        // from here on.
        isLocal = true;
        _nameText.gameObject.SetActive(false);
        // The own body's collider and dead colliders are turned off, so the local player cannot
        // collide with or interact with their own body.
        _collider.enabled = false;
        foreach (var col in _deadColliders)
            col.enabled = false;
        // The local body stays hidden unless PlayerNet.forceTP asks for a third-person view.
        playerAvatar.SetVisible(_playerNet.forceTP);
    }

    public void Death()
    {
        if (_debugLog) Debug.Log("PlayerAnimTP.Death");

        // Root motion lets the death animation move the body; Reset turns it off and zeroes the
        // animator transform again.
        animator.applyRootMotion = true;
        animator.SetTrigger("Death");

        // The local player sees their own body while dead; other players' bodies lose their
        // collider and become revive targets.
        if (isLocal)
        {
            playerAvatar.SetVisible(true);
        }
        else
        {
            _collider.enabled = false;
            // Reviving another player is offered only when the local inventory holds at least one
            // of the item ItemManager names as the revive item.
            var hasRevive = PlayerInventory.Instance.inventory.GetItemAmount(ItemManager.Instance.reviveItemData.id) != 0;
            _interactive.SetInteractParams(Interactive.Event.UseHold, hasRevive, string.Empty);
        }
    }

    public void PlayHitAnimation()
    {
        if (_debugLog) Debug.Log("PlayerAnimTP.PlayHitAnimation");

        animator.SetTrigger("Hit");
    }

    public void Reset()
    {
        if (_debugLog) Debug.Log($"PlayerAnimTP.Reset me={NetworkManager.Singleton.LocalClientId}, this={_playerNet.OwnerClientId}, isLocal={isLocal}");

        if (isLocal)
        {
            playerAvatar.SetVisible(false);
        }
        else
        {
            _collider.enabled = true;
            _interactive.SetInteractParams(Interactive.Event.UseHold, false, string.Empty);
        }

        animator.SetTrigger("Reset");
        // Update(0) evaluates the animator at once so the Reset trigger takes effect before root
        // motion is switched off and the offset left by the death pose is cleared.
        animator.Update(0);
        animator.applyRootMotion = false;
        animator.transform.localPosition = Vector3.zero;
        animator.transform.localRotation = Quaternion.identity;
    }

    void OnInteract(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseHold)
        {
            // Holding use on a dead player's body only asks the server to revive; any checks and
            // the result come back through the synchronized values.
            _playerNet.TryReviveServerRpc();
        }
    }
}

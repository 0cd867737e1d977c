/*
 * Drives a held tool on the local player. Fire input sets the animator State and tells the server
 * of press and release. The "Hit" animation event from the child AnimListener spends charge,
 * applies the tool to the interactive in sight, and plays hit or whoosh sounds both locally and
 * through server RPCs. OnEnable caches the selected item and keeps it current through inventory
 * change events. Tool wear is applied either once per hit or about once per second in FixedUpdate,
 * chosen by the serialized per-time flag.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class InteractiveTool : MonoBehaviour
{
    private bool _debugLog;
    private Animator _animator;
    private AnimListener _animListener;

    private PlayerNet _localPlayerNet;
    public ItemData toolData;
    private Item _toolItem;
    private uint _toolItemId;

    [SerializeField]
    private bool _isDmgToolPerTime;
    private float _dmgToolTimer;

    public float hitDist = 2f;
    public Interactive.Layer interactiveLayer;
    public LayerMask solidLM;
    public QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Ignore;

    [SerializeField]
    private SoundEvent _whooshSoundEvent;
    [SerializeField]
    private SoundEvent _hitSoundEvent;
    [SerializeField]
    private SoundEvent _breakSoundEvent;
    void Awake()
    {
        // Logging is on only when the global switch is not set to log nothing and either
        // everything or this tool's category is requested.
        _debugLog = (!DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.interactiveTool));

        _animator = GetComponentInChildren<Animator>();
        _localPlayerNet = PlayerInventory.Instance.GetComponent<PlayerNet>();
        _animListener = GetComponentInChildren<AnimListener>();
        _animListener.onAnim += OnAnim;
    }

    void OnEnable()
    {
        // An id of 0 means no item is selected; then no change handler is added and the cached
        // item is not refreshed.
        _toolItemId = PlayerInventory.Instance.selectedItemId;
        if (_toolItemId > 0)
        {
            PlayerInventory.Instance.inventory.onItemChange += OnItemChange;
            PlayerInventory.Instance.inventory.GetItemById(_toolItemId, out _toolItem, true);
        }
    }

    void OnDisable()
    {
        // Removing a handler that was never added does nothing for a C# event, which covers the
        // case where OnEnable saw id 0.
        PlayerInventory.Instance.inventory.onItemChange -= OnItemChange;
    }

    void OnItemChange(uint itemId)
    {
        if (_toolItemId == itemId)
        {
            PlayerInventory.Instance.inventory.GetItemById(itemId, out _toolItem, true);
            // A charged tool whose charge reaches zero drops back to State 0, ending the use
            // animation even while fire is held.
            if (toolData.maxCharge > 0 && _toolItem.charge == 0)
            {
                _animator.SetInteger("State", 0);
            }
        }
    }

    void OnDestroy()
    {
        _animListener.onAnim -= OnAnim;
    }

    void Update()
    {
        // Empty charged tools ignore fire input; a maxCharge of 0 means the tool has no charge
        // limit.
        if (toolData.maxCharge > 0 && _toolItem.charge == 0)
        {
            return;
        }
        if (PlayerInput.Instance.GetFireInputDown())
        {
            _animator.SetInteger("State", 1);
            _localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClick);
        }
        else if (PlayerInput.Instance.GetFireInputReleased())
        {
            _animator.SetInteger("State", 0);
            _localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClickRelease);
        }
    }

    void FixedUpdate()
    {
        if (_isDmgToolPerTime)
        {
            // Inside FixedUpdate Time.deltaTime reads as the fixed step, so with a 0.02 s step
            // wear is sent roughly every 50 steps; resetting to 0 drops any overshoot.
            _dmgToolTimer += Time.deltaTime;
            if (_dmgToolTimer >= 1f)
            {
                _dmgToolTimer = 0;
                ItemManager.Instance.DamageToolServerRpc(_toolItemId);
            }
        }
    }

    void OnAnim(string s)
    {
        Ray ray = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f);
        if (_debugLog)
        {
            Debug.Log("InteractiveTool.OnAnim " + s);
        }
        if (s == "Hit")
        {
            if (toolData.maxCharge > 0)
            {
                // One charge is spent on every hit event, even when nothing is struck.
                PlayerInventory.Instance.inventory.RemoveItemChargeServerRpc(_toolItemId, 1);
            }
            // The interactive counts only if its layer flags share at least one bit with this
            // tool's interactiveLayer.
            if (PlayerInventory.Instance.interactiveInSight && (PlayerInventory.Instance.interactive.layer & interactiveLayer) != 0)
            {
                PlayerInventory.Instance.interactive.InteractTool(toolData.id);
                if (toolData.durability > 0)
                {
                    // The break sound plays when the remaining durability is no more than one
                    // hit's worth, for example 3 left with 5 per hit; the wear request follows.
                    if (PlayerInventory.Instance.inventory.GetItemById(_toolItemId, out Item item, true) && item.durability <= toolData.durabilityPerHit)
                    {
                        SoundManager.Instance.Play(_breakSoundEvent, transform.position);
                        SoundManager.Instance.PlayServerRpc(_breakSoundEvent, transform.position);
                    }
                    // Time-based tools are worn in FixedUpdate instead, so they are not worn again
                    // per hit.
                    if (!_isDmgToolPerTime)
                    {
                        ItemManager.Instance.DamageToolServerRpc(_toolItemId);
                    }
                }
                SoundManager.Instance.Play(_hitSoundEvent, transform.position);
                SoundManager.Instance.PlayServerRpc(_hitSoundEvent, transform.position);
            }
            else
            {
                SoundManager.Instance.Play(_whooshSoundEvent, transform.position);
                SoundManager.Instance.PlayServerRpc(_whooshSoundEvent, transform.position);
            }
        }
    }
}

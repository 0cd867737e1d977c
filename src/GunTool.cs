/*
 * Drives a held gun for the local player. Each frame it reads fire and reload input, compares the
 * animator's current state with the one from the previous frame to finish firing and reloading,
 * and fires when the trigger rules allow. Ammo and clip charge live in the networked player
 * inventory. The gun keeps a local clipContent that it lowers on each shot and reads back from the
 * item's charge when a reload animation ends. Shots are either raycasts from the camera centre
 * that hit Vulnerable objects, or projectiles launched through CDEManager. Sounds play locally and
 * are also sent to the server. Selected loads the item id, clip size and contents, so it must run
 * before firing or reloading.
 */
using Unity.Netcode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GunTool : MonoBehaviour
{
    //Bool
    private bool _debugLog;
    private Vector3 _convertedMuzzlePos;

    [SerializeField] ItemData gunData;
    [SerializeField] ItemData ammoData;
    [SerializeField] LayerMask layerMask;
    [SerializeField] Interactive.Layer interactiveLayer;

    public enum State
    {
        Idle,
        Fire,
        Reload
    }
    /// <summary>
    /// Gates Fire and Reload: both act only while this is Idle. SetState invokes onState on each
    /// change.
    /// </summary>
    State _state;
    public Action<State> onState;

    public ProjectileBase.Type projectileType;

    /// <summary>
    /// Releasing the trigger clears _shotDone, so a Manual gun can fire again on the next press.
    /// </summary>
    public bool triggerDown
    {
        get { return _triggerDown; }
        set
        {
            _triggerDown = value;
            if(_triggerDown == false)
            {
                _shotDone = false;
            }
        }
    }

    public enum TriggerType
    {
        Auto,
        Manual
    }
    /// <summary>
    /// Manual fires once per press. Auto fires on every frame the gun is Idle and _shotTimer has
    /// run out.
    /// </summary>
    public TriggerType triggerType = TriggerType.Manual;

    public float fireRate = 0.5f;
    public float reloadTime = 2; 
    public int clipSize = 4;
    /// <summary>
    /// Local copy of the gun item's charge. Fire lowers it at once. Selected and OnReloadEnd set it
    /// again from the item.
    /// </summary>
    public int clipContent;
    public ushort damage = 10;
    public float spreadAngle = 0f;
    public bool screenShake;
    public Transform endPoint;

    /// <summary>
    /// When set, the gun object deactivates itself if neither the clip nor the inventory holds
    /// ammo.
    /// </summary>
    public bool disabledOnEmpty;
    bool _isReloading;
    /// <summary>
    /// The animator state seen in the previous frame. A change from Fire or Reload back to Idle
    /// ends that action.
    /// </summary>
    State _prvAnimState;
    /// <summary>
    /// Counts down in Update, and Fire refuses while it is above zero. Starting at -1 lets the
    /// first shot go at once.
    /// </summary>
    float _shotTimer = -1;
    bool _triggerDown;
    bool _shotDone;

    Animator _animator;

    Queue<ProjectileBase> _projectilePool = new Queue<ProjectileBase>();

    public int projectilePerShot = 1;
    
    /// <summary>
    /// These are compared with shortNameHash on layer 0, so the animator states must be named
    /// exactly Fire and Reload.
    /// </summary>
    int _fireNameHash = Animator.StringToHash("Fire");
    int _reloadNameHash = Animator.StringToHash("Reload");

    [SerializeField] private GameObject shotParticle;
    
    private uint _gunItemId;

    [SerializeField] private SoundEvent _fireSoundEvent;
    [SerializeField] private SoundEvent _reloadSoundEvent;
    [SerializeField] private SoundEvent _emptySoundEvent;
    [SerializeField] private SoundEvent _breakSoundEvent;
    
    public float screenShakeStrength = 0.05f;
    
    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.gunTool);
        _animator = GetComponentInChildren<Animator>();
    }

    void OnEnable()
    {
        // Selected runs first so the item id and clip are set before CheckReload may start a
        // reload.
        Selected();
        PlayerInventory.Instance.inventory.items.OnListChanged += OnItemsChanged;
        PlayerInventory.Instance.onState += OnPlayerState;
        CheckReload();
    }

    void OnDisable()
    {
        // Update no longer runs while the object is disabled, so OnReloadEnd can't clear this
        // flag. Left set, it would make Reload return early after the gun is enabled again.
        _isReloading = false;
        PlayerInventory.Instance.inventory.items.OnListChanged -= OnItemsChanged;
        PlayerInventory.Instance.onState -= OnPlayerState;
    }

    void Update()
    {
        triggerDown = PlayerInput.Instance.GetFireInputDown() || PlayerInput.Instance.GetFireInputHeld();

        if(PlayerInput.Instance.GetReloadButtonDown())
        {
            Reload();
        }


        // This runs before the timer decrement, so a shot fired this frame loses this frame's
        // deltaTime from fireRate at once.
        UpdateControllerState();
        
        if(_shotTimer > 0)
            _shotTimer -= Time.deltaTime;
    }

    void SetState(State s)
    {
        // Repeated states return early, so onState only fires on a real change.
        if(_state == s)
            return;

        if(_debugLog)
            Debug.Log($"GunTool.SetState {s}");

        _state = s;
        onState?.Invoke(s);
    }

    void OnItemsChanged(Unity.Netcode.NetworkListEvent<Item> changeEvent)
    {
        // Inventory changes only trigger a reload check while the player is in the Play state.
        if(PlayerInventory.Instance.state == PlayerInventory.State.Play)
        {
            CheckReload();
        }
    }

    void OnPlayerState(PlayerInventory.State s)
    {
        if(s == PlayerInventory.State.Play)
        {
            CheckReload();
        }
    }

    void CheckReload()
    {
        // Reload itself still refuses when the gun is full, busy, not Idle or has no item id.
        if(gameObject.activeInHierarchy && PlayerInventory.Instance.inventory.GetItemAmount(ammoData.id) > 0)
        {
            Reload();
        }
    }

    public void PutAway()
    {
        _animator.SetTrigger("Hide");
        _animator.WriteDefaultValues();
    }

    public void Selected()
    {
        // An id of 0 means no gun item. clipSize and clipContent then keep their earlier or
        // inspector values.
        _gunItemId = PlayerInventory.Instance.selectedItemId;

        //Update gun data
        Item item;
        if(_gunItemId > 0 && PlayerInventory.Instance.inventory.GetItemById(_gunItemId,out item))
        {
            if(ItemManager.Instance.GetItemData(item.dataId, out var data))
            {
                gunData = data;
                clipSize = gunData.maxCharge;
                clipContent = item.charge;
            }
            else
            {
                Debug.Log($"GunTool.Selected no itemData with id={item.dataId}");
            }
        }

        uint ammoRemaining = PlayerInventory.Instance.GetInvItemAmount(ammoData.id);

        if(_debugLog)
            Debug.Log($"GunTool.Selected gunItemId={_gunItemId}, ammoRemaining={ammoRemaining}");

        if(disabledOnEmpty)
        {
            // For example, with no ammo in the inventory and an empty clip, the object is
            // deactivated, which runs OnDisable.
            gameObject.SetActive(ammoRemaining != 0 || clipContent != 0);
        }

        // Clears trigger tracking and forces Idle, so a gun selected in the middle of a shot or
        // reload can act again.
        _triggerDown = false;
        _shotDone = false;
        SetState(State.Idle);

        if(clipContent == 0 && ammoRemaining != 0)
        {
            Reload();
        }
    }

    public void Fire()
    {
        if(_state != State.Idle || _shotTimer > 0)
            return;

        // An empty clip plays the empty sound and returns without changing state or setting the
        // shot timer.
        if(clipContent == 0)
        {
            SoundManager.Instance.Play(_emptySoundEvent,transform.position);
            SoundManager.Instance.PlayServerRpc(_emptySoundEvent, transform.position);
            return;
        }

        if(_debugLog)
            Debug.Log($"GunTool.Fire state={_state}");

        SetState(State.Fire);
        
        //Decrement on Server
        PlayerInventory.Instance.inventory.RemoveItemChargeServerRpc(_gunItemId, 1);
        // Lowered at once so the next Fire sees the new count without waiting for the server.
        clipContent -= 1;//Correct state preditctively

        _shotTimer = fireRate;

        // trigger fire anim
        _animator.SetTrigger("Fire");

        // A durability above 0 means the gun wears. The break sound plays when this shot's wear
        // uses up what remains, for example durability 5 with durabilityPerHit 5.
        if (gunData.durability > 0)
        {
            // damage gun on server
            Item item;
            if (PlayerInventory.Instance.inventory.GetItemById(_gunItemId, out item))
            {
                if (item.durability <= gunData.durabilityPerHit)
                {
                    Debug.Log("Gun._breakSoundEvent");
                    SoundManager.Instance.Play(_breakSoundEvent, transform.position);
                    SoundManager.Instance.PlayServerRpc(_breakSoundEvent, transform.position);
                }
            }
            ItemManager.Instance.DamageToolServerRpc(_gunItemId);
        }

        // spawn bullets/projectiles
            if (projectileType == ProjectileBase.Type.None)
            {
                // Each raycast picks its own random spread.
                for (int i = 0; i < projectilePerShot; i++)
                {
                    RaycastShot();
                }
            }
            else
            {
                ProjectileShot();
            }

            PlayShotEffect();

        if (screenShake)
        {
            PlayerCamera.Instance.DoShake(0.3f, screenShakeStrength);
        }

        SoundManager.Instance.Play(_fireSoundEvent,transform.position);
        SoundManager.Instance.PlayServerRpc(_fireSoundEvent, transform.position);
    }

    void RaycastShot()
    {
        // Spread becomes a viewport offset. With spreadAngle 6 and fieldOfView 60, the ray lands
        // up to 0.1 viewport units from the centre point (0.5, 0.5).
        var spreadVector = (spreadAngle / PlayerMovement.Instance.mainCamera.fieldOfView) * UnityEngine.Random.insideUnitCircle;

        var ray = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f + (Vector3)spreadVector);
        RaycastHit hit;
        // Casts up to 1000 units and ignores trigger colliders.
        if(Physics.Raycast(ray,out hit,1000.0f,layerMask,QueryTriggerInteraction.Ignore))
        {
            if(hit.transform.TryGetComponent<Interactive>(out var interactive))
            {
                // The hit counts only when the Interactive's layer flags contain every flag in
                // interactiveLayer.
                if((interactive.layer & interactiveLayer) == interactiveLayer)
                {
                    var vulnerable = hit.collider.gameObject.GetComponentInParent<Vulnerable>();
                    Vector3 hitDir = PlayerMovement.Instance.mainCamera.transform.forward;
                    Vector3 hitPoint = hit.point;
                    Vector3 hitNormal = hit.normal;
                    vulnerable.Hit(damage, gunData.id, hitDir, hitPoint, hitNormal);
                }
            }
        }

    }

    void ProjectileShot()
    {
        for (int i = 0; i < projectilePerShot; i++)
        {
            // Picks an angle up to half of spreadAngle. Its tangent is the largest sideways offset
            // for a unit forward vector. For example, spreadAngle 20 gives at most 10 degrees, an
            // offset of about 0.176.
            float angle = UnityEngine.Random.Range(0, spreadAngle * 0.5f);
            Vector2 v = UnityEngine.Random.insideUnitCircle * Mathf.Tan(angle * Mathf.Deg2Rad);
            Vector3 dir = endPoint.transform.forward;
            dir += (Vector3)v;
            dir.Normalize();

            // The direction comes from endPoint, but the spawn point is one unit in front of the
            // first-person view.
            CDEManager.Instance.LaunchProjectile(projectileType, PlayerMovement.Instance.fpView.transform.position + PlayerMovement.Instance.fpView.transform.forward, Quaternion.LookRotation(dir));
        }

    }
    
    public void Reload()
    {
        // A model made for a slot out of hand has no gun item of its own to load.
        if(_isReloading || _state != State.Idle || clipContent == clipSize || _gunItemId == 0)
            return;

        if(_debugLog)
            Debug.Log($"GunTool.Reload state={_state}, {clipContent}=={clipSize}");

        //find and consume ammo
        uint ammoRemaining = PlayerInventory.Instance.inventory.GetItemAmount(ammoData.id);
        // Without ammo the reload ends here. A gun with disabledOnEmpty also hides itself.
        if(ammoRemaining == 0)
        {
            if(disabledOnEmpty)
            {
                gameObject.SetActive(false);
            }
            return;
        }

        //calculate ammo to take and store remainder.
        var ammoToTake = (ushort)Mathf.Min(ammoRemaining, clipSize - clipContent);

        // For example, with clipSize 4 and clipContent 1, 10 rounds of ammo gives 3 to take, and 2
        // rounds gives 2.
        SetState(State.Reload);
        _animator.SetTrigger("Reload");
        _isReloading = true;

        // The ammo and the gun's charge change only through server RPCs. clipContent is read back
        // from the item's charge in OnReloadEnd.
        PlayerInventory.Instance.inventory.RemoveAmountServerRpc(ammoData.id, ammoToTake);
        //Update Item charge on server
        PlayerInventory.Instance.inventory.AddItemChargeServerRpc(_gunItemId, ammoToTake);
        
        
        SoundManager.Instance.Play(_reloadSoundEvent,transform.position);
        SoundManager.Instance.PlayServerRpc(_reloadSoundEvent, transform.position);
        
    }

    /// <summary>
    /// UpdateControllerState calls this when the animator goes from Reload back to Idle.
    /// </summary>
    public void OnReloadEnd()
    {
        Item item;
        if(_gunItemId > 0 && PlayerInventory.Instance.inventory.GetItemById(_gunItemId,out item))
        {
            clipContent = item.charge;
        }
        _isReloading = false;
        SetState(State.Idle);

        if(_debugLog)
            Debug.Log($"GunTool.OnReloadEnd state={_state}, {clipContent}=={clipSize}");
    }


    void UpdateControllerState()
    {
        var info = _animator.GetCurrentAnimatorStateInfo(0);

        State newAnimState;

        if(info.shortNameHash == _fireNameHash)
            newAnimState = State.Fire;
        else if(info.shortNameHash == _reloadNameHash)
            newAnimState = State.Reload;
        else
            newAnimState =  State.Idle;

        // Transitions are handled only on the frame the animator state changes.
        if(newAnimState != _prvAnimState)
        {
            if(_prvAnimState == State.Fire && newAnimState == State.Idle)
                SetState(State.Idle);
            else if(_prvAnimState == State.Reload && newAnimState == State.Idle)
                OnReloadEnd();

            // An empty clip starts an automatic reload as soon as the animator returns to Idle.
            if(newAnimState == State.Idle && clipContent == 0)
                Reload();
        }

        // _state only returns from Fire to Idle when the animator leaves its Fire state, so the
        // length of that animation also limits the rate of fire.
        if(triggerDown && _state == State.Idle)
        {
            if(triggerType == TriggerType.Manual)
            {
                if(_shotDone == false)
                {
                    _shotDone = true;
                    Fire();
                }
            }
            else
            {
                Fire();
            }
        }

        // Stored after the checks above so the next frame can detect a change.
        _prvAnimState = newAnimState;

    }

    public Vector3 GetCorrectedMuzzlePlace()
    {
        // Returns the muzzle position as is, with no correction.
        return endPoint.position;
    }

    private void PlayShotEffect()
    {
        // The muzzle flash is placed at endPoint and faces the way the camera does.
        if (shotParticle != null)
            Instantiate(shotParticle, endPoint.position, PlayerMovement.Instance.mainCamera.transform.rotation);
    }
}

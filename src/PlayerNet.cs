/*
 * Networked player component that splits its work by role under Unity Netcode. On the local player
 * it enables input, movement, inventory and the first-person view, and each physics step it
 * derives look angles and an animation state and writes them to owner-writable variables only when
 * they change. The server owns health and the effect modifiers, and the hp change callback on
 * every peer plays the hit animation or runs death handling. A hit goes from the attacker to
 * HitClientRpc on the owner, which checks range, then to HitServerRpc, which applies damage
 * reduced by resist; the new hp then reaches every peer. Subscriptions made in OnNetworkSpawn are
 * removed in OnNetworkDespawn.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using DG.Tweening;

public partial class PlayerNet : NetworkBehaviour
{
    /// <summary>
    /// Assigned in OnNetworkSpawn only on the owning instance, so it points at the local player;
    /// other players' instances never set it.
    /// </summary>
    public static PlayerNet Instance;

    /// <summary>
    /// Computed in Awake: logNothing turns logging off, otherwise logAll or the playerNet flag
    /// turns it on.
    /// </summary>
    private bool _debugLog = false;

    public byte bodyType;

    public GameObject fpView;
    public PlayerAnimTP playerAnimTP;

    private PlayerInput _playerInput;
    private PlayerMovement _playerMovement;
    private PlayerInventory _playerInventory;
    private ContainerNet _playerContainer;
    public EffectsController effectsController;
    public PlayerSound playerSound;
    [NonSerialized] public Vector3 deathPosition;
    private CharacterController _characterController;

    public NetworkObject networkObject;
    public string pname;
    public byte[] skin;

    /// <summary>
    /// Signed yaw in degrees from the flattened camera forward to the flattened velocity, around
    /// world up; the Prv fields hold the last values written to the network.
    /// </summary>
    private float hAngle;
    private float hAnglePrv;
    private float vAngle;
    private float vAnglePrv;
    public NetworkVariable<float> hAngleNet = new(writePerm: NetworkVariableWritePermission.Owner);
    /// <summary>
    /// A new angle is sent only when it differs from the last sent one by more than 5 degrees, e.g.
    /// last sent 10 and now 14 is not sent, while 16 is.
    /// </summary>
    private float hAngleThreshold = 5f;
    public NetworkVariable<float> vAngleNet = new(writePerm: NetworkVariableWritePermission.Owner);
    private float vAngleThreshold = 5f;

    public bool forceTP;
    public NetworkVariable<Vector3> target = new(writePerm: NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> haveTarget = new(writePerm: NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Declared without a write permission, so under the library default only the server writes
    /// these three.
    /// </summary>
    public NetworkVariable<byte> playerIndex;
    public NetworkVariable<FixedString64Bytes> nickname;
    public NetworkVariable<short> hp;
    public NetworkVariable<PlayerInventory.State> playerState = new(writePerm: NetworkVariableWritePermission.Owner);
    public Action<PlayerNet> onDeath;
    public short initHp = 100;
    public short reviveHp = 100;
    /// <summary>
    /// Receives the number of hostiles currently in the danger list; 0 is passed on death and
    /// teleport.
    /// </summary>
    public Action<int> onDanger;
    public Action<PlayerNet> onTeleport;
    public bool isDespawning;
    /// <summary>
    /// Hostile creatures that registered this player through AddDanger, kept without duplicates and
    /// notified and cleared on Death.
    /// </summary>
    private List<CreatureHostile> _dangerList = new();

    /// <summary>
    /// Server-writable multipliers where 1 is neutral; the server sets them at spawn and in
    /// ResetEffectModifiers, and maxHealth starts at initHp.
    /// </summary>
    [Header("Effect modifiers")] 
    public NetworkVariable<float> modelScale = new (writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> isDrunk = new(writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<short> maxHealth = new(writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<float> speedEffectModifier = new(writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<float> gravityEffectModifier = new(writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<float> jumpForceEffectModifier = new(writePerm: NetworkVariableWritePermission.Server);

    public Transform voiceEmitterTransform;

    public enum AnimState : byte
    {
        StandIdle,
        StandWalkForward,
        StandRunForward,
        StandWalkBackward,
        CrouchIdle,
        CrouchWalkForward,
        CrouchWalkBackward,
        Air
    }
    private AnimState animState;
    private AnimState animStatePrv;
    public NetworkVariable<AnimState> animStateNet = new(writePerm: NetworkVariableWritePermission.Owner);
    public NetworkVariable<uint> selectedHandItemDataId = new(writePerm: NetworkVariableWritePermission.Owner);
    
    /// <summary>
    /// Relayed through the server to every client; Reset sits at byte.MaxValue so it stays apart
    /// from the sequential values above it.
    /// </summary>
    public enum AnimEvent : byte
    {
        Use,
        LeftClick,
        LeftClickRelease,
        FishingRodThrow,
        FishingRodPullOut,
        
        Reset = byte.MaxValue,
    }
    public Action<AnimEvent> onAnimEvent;
    public Action<float> onGetHitFx;
    
    /// <summary>
    /// Runs before spawn, so the cached components are ready when OnNetworkSpawn enables or
    /// disables them by role.
    /// </summary>
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerNet);

        _characterController = GetComponent<CharacterController>();
        _playerInput = GetComponent<PlayerInput>();
        _playerMovement = GetComponent<PlayerMovement>();
        _playerInventory = GetComponent<PlayerInventory>();
        effectsController = GetComponent<EffectsController>();
        playerSound = GetComponentInChildren<PlayerSound>();

        networkObject = GetComponent<NetworkObject>();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsOwner)
        {
            Instance = this;
        }

        if (_debugLog)
            Debug.Log(
                $"PlayerNet.OnNetworkSpawn({NetworkManager.Singleton.LocalClientId}) ClientId={OwnerClientId}, IsServer={IsServer}, IsHost={IsHost}, IsClient={IsClient}, IsOwner={IsOwner}, IsOwnedByServer={IsOwnedByServer}, IsLocalPlayer={IsLocalPlayer}");
        if (_debugLog) Debug.Log($"- playerIndex={playerIndex.Value}, playerIndex.ContainsKey={PlayerManager.Instance.playerIndex.ContainsKey(NetworkManager.Singleton.LocalClientId)}");
        // Non-server peers record this owner's index from the replicated playerIndex if
        // PlayerManager has none yet; the server's map is not written here.
        if (!IsServer && !PlayerManager.Instance.playerIndex.ContainsKey(OwnerClientId))
        {
            PlayerManager.Instance.playerIndex.Add(OwnerClientId, playerIndex.Value);
        }
        if (_debugLog) Debug.Log($"- playerIndex2={PlayerManager.Instance.playerIndex[OwnerClientId]}");

        // Only the local player's copy drives its character controller, input, movement, inventory
        // and first-person view; remote copies are shown through the replicated variables.
        _characterController.enabled = IsLocalPlayer;
        _playerInput.enabled = IsLocalPlayer;
        _playerMovement.enabled = IsLocalPlayer;
        _playerInventory.enabled = IsLocalPlayer;
        fpView.SetActive(IsLocalPlayer);
        
        if (IsLocalPlayer)
        {
            // If the local container is not found, the method returns here, which also skips the
            // hp subscription, the server initialisation and PlayerManager.OnPlayerSpawn below.
            if (!ContainerManager.Instance.GetPlayerContainer(NetworkManager.Singleton.LocalClientId, out var container))
            {
                if (_debugLog) Debug.Log($"PlayerNet.OnNetworkSpawn GetPlayerContainer clientId={OwnerClientId}");
                return;
            }

            _playerContainer = container;
            _playerInventory.SetInventory(_playerContainer);
            _playerInventory.playerNet = this;
            _playerInventory.onSelectedHandItemData += OnSelectedHandItemData;
            _playerInventory.onInteract += OnInvectoryInteract;
            _playerInventory.onState += OnPlayerState;

            // These callbacks push into the local movement, camera and post-processing, so only
            // the local player subscribes.
            isDrunk.OnValueChanged += OnDrunkChanged;
            speedEffectModifier.OnValueChanged += OnSpeedModifierChanged;
            modelScale.OnValueChanged += OnModelScaleChanged;
            gravityEffectModifier.OnValueChanged += OnGravityModifierChanged;
            jumpForceEffectModifier.OnValueChanged += OnJumpForceModifierChanged;
            
            _playerMovement.onLookAt += OnLookAt;

            playerAnimTP.SetFP();
        }

        // Subscribed on every peer so that each one plays the hit animation and runs Death for
        // this player.
        hp.OnValueChanged += OnHpChanged;

        // Server sets starting health and neutral modifiers; hp rises from its default of 0 to
        // initHp, which is neither a drop nor at or below zero, so OnHpChanged does nothing for
        // it.
        if (IsServer)
        {
            hp.Value = initHp;
            maxHealth.Value = initHp;
            modelScale.Value = 1;
            speedEffectModifier.Value = 1;
            gravityEffectModifier.Value = 1;
            jumpForceEffectModifier.Value = 1;
        }
        
        PlayerManager.Instance.OnPlayerSpawn(this);
    }
    
    public override void OnNetworkDespawn()
    {
        // Set before PlayerManager is notified so the flag is already true while the despawn is
        // handled.
        isDespawning = true;
        PlayerManager.Instance.OnPlayerDespawn(this);
        base.OnNetworkDespawn();
        
        if(IsLocalPlayer)
        {
            _playerInventory.onSelectedHandItemData -= OnSelectedHandItemData;
            _playerInventory.onInteract -= OnInvectoryInteract;
            _playerInventory.onState -= OnPlayerState;

            isDrunk.OnValueChanged -= OnDrunkChanged;
            speedEffectModifier.OnValueChanged -= OnSpeedModifierChanged;
            modelScale.OnValueChanged -= OnModelScaleChanged;
            gravityEffectModifier.OnValueChanged -= OnGravityModifierChanged;
            jumpForceEffectModifier.OnValueChanged -= OnJumpForceModifierChanged;
            
            _playerMovement.onLookAt -= OnLookAt;
            
            PlayerManager.Instance.OnLocalPlayerDespawn(this);
        }

        hp.OnValueChanged -= OnHpChanged;
    }

    /// <summary>
    /// Copies the inventory state into the owner-writable playerState so other peers can read it.
    /// </summary>
    private void OnPlayerState(PlayerInventory.State s)
    {
        playerState.Value = s;
    }

    /// <summary>
    /// Replaces the container and rebinds the inventory to it; it does not change any
    /// subscriptions.
    /// </summary>
    public void SetPlayerContainer(ContainerNet c)
    {
        _playerContainer = c;
        _playerInventory.SetInventory(_playerContainer);
    }

    public ContainerNet GetPlayerContainer()
    {
        return _playerContainer;
    }

    private void FixedUpdate()
    {
        // Only the local, living player computes and publishes angles, animation state and look
        // target.
        if (IsLocalPlayer && _playerInventory.state != PlayerInventory.State.Dead)
        {
            // horizontal
            var velocity = PlayerMovement.Instance.characterVelocity;
            // Vertical speed is removed so jumping or falling does not change the heading; below
            // 0.1 speed the angle is forced to 0, since the direction of a near-zero vector is
            // noise.
            velocity.y = 0;
            var camF = PlayerMovement.Instance.mainCamera.transform.forward;
            camF.y = 0;
            if (velocity.magnitude > 0.1f)
            {
                // Example: camera facing +z and moving toward +x gives 90; moving toward -z gives
                // 180.
                hAngle = Vector3.SignedAngle(camF, velocity, Vector3.up);
            }
            else
            {
                hAngle = 0;
            }

            if (Mathf.Abs(hAngle - hAnglePrv) > hAngleThreshold)
            {
                hAngleNet.Value = hAngle;
                hAnglePrv = hAngle;
            }
            
            // vertical
            var f = transform.forward;
            camF = PlayerMovement.Instance.mainCamera.transform.forward;
            // Pitch of the camera relative to the body's forward, signed around the body's right
            // axis.
            vAngle = Vector3.SignedAngle(f, camF, transform.right);
            if (Mathf.Abs(vAngle - vAnglePrv) > vAngleThreshold)
            {
                vAngleNet.Value = vAngle;
                vAnglePrv = vAngle;
            }
            
            // animState
            if (PlayerMovement.Instance.isGrounded)
            {
                if (PlayerMovement.Instance.isCrouching)
                {
                    // The speed test uses the full velocity including y, while hAngle comes from
                    // the flattened one; a purely vertical velocity leaves hAngle at 0 and so
                    // counts as forward.
                    if (PlayerMovement.Instance.characterVelocity.magnitude > .1f)
                    {
                        // Up to 92.5 degrees counts as forward, so a pure sideways strafe at 90
                        // still plays the forward animation.
                        animState = Mathf.Abs(hAngle) <= 92.5f ? AnimState.CrouchWalkForward : AnimState.CrouchWalkBackward;
                    }
                    else
                    {
                        animState = AnimState.CrouchIdle;
                    }
                }
                else
                {
                    if (PlayerMovement.Instance.characterVelocity.magnitude > .1f)
                    {
                        var forward = Mathf.Abs(hAngle) <= 92.5f;
                        if (PlayerMovement.Instance.isSprinting)
                        {
                            animState = forward ? AnimState.StandRunForward : AnimState.StandWalkForward;
                        }
                        else
                        {
                            animState = forward ? AnimState.StandWalkForward : AnimState.StandWalkBackward;
                        }
                    }
                    else
                    {
                        animState = AnimState.StandIdle;
                    }
                }
            }
            else
            {
                animState = AnimState.Air;
            }

            // The enum is written to the network only when it changes, not every step.
            if (animState != animStatePrv)
            {
                animStateNet.Value = animState;
                animStatePrv = animState;
            }

            // While OnLookAt reports a target, its position is streamed to the owner-writable
            // target every step.
            if (haveTarget.Value)
            {
                target.Value = _playerMovement.lookAtTransform.position;
            }
        }
    }
    
    private void OnSelectedHandItemData(uint id)
    {
        selectedHandItemDataId.Value = id;
    }
    
    private void OnInvectoryInteract(Interactive.Event e, uint itemId)
    {
        // Only UseDown produces an animation event here; other interact events are ignored.
        if (e == Interactive.Event.UseDown)
        { 
            OnAnimEventServerRpc(AnimEvent.Use);
        }
    }

    /// <summary>
    /// Any client may call this; the server only relays the event to all clients, the host
    /// included.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void OnAnimEventServerRpc(AnimEvent e)
    {
        OnAnimEventClientRpc(e);
    }

    [ClientRpc]
    private void OnAnimEventClientRpc(AnimEvent e)
    {
        if (_debugLog) Debug.Log($"PlayerNet.OnAnimEventClientRpc {e}");
        onAnimEvent?.Invoke(e);
    }
    
    private void OnGUI()
    {
    }
    
    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Stores the name and shows it on the third-person model; the nickname variable is not
    /// touched.
    /// </summary>
    [ClientRpc]
    public void SetNameClientRpc(string name)
    {
        if (_debugLog) Debug.Log($"PlayerNet.SetNameClientRpc({NetworkManager.Singleton.LocalClientId}) {name}");
        pname = name;
        playerAnimTP.SetName(name);
    }

    [ClientRpc]
    public void SetSkinClientRpc(byte[] skin)
    {
        if (_debugLog) Debug.Log($"PlayerNet.SetSkinClientRpc({NetworkManager.Singleton.LocalClientId})");
        playerAnimTP.playerAvatar.SetSkin(skin);
    }

    private void OnLookAt(bool v)
    {
        haveTarget.Value = v;
    }
   
    /// <summary>
    /// hp is server-writable, so call this on the server. The gain is clamped to the room left
    /// below maxHealth: max 100, hp 80, value 50 gives room 20, so hp becomes 100. A negative value
    /// clamps to 0 and cannot deal damage.
    /// </summary>
    public void AddHealth(int value)
    {
        var mx = Math.Max(0, GetMaxHpValue() - hp.Value);
        var dif = Math.Clamp(value, 0, mx);
        hp.Value += (short)dif;
    }

    private void OnHpChanged(short p, short n)
    {
        // Reaching 0 or below runs Death and skips the hit animation; any other drop plays the hit
        // animation.
        if (n <= 0)
        {
            Death();
            return;
        }
        
        if (n < p)
        {
            playerAnimTP.PlayHitAnimation();
        }
    }

    /// <summary>
    /// Runs on every peer through OnHpChanged. Hostiles in the danger list are told first and the
    /// list is cleared. The owner switches to the Dead state, turns the camera to its own body and
    /// resets its local speed modifier. The server alone raises the PlayerDeath game event with the
    /// owner id.
    /// </summary>
    private void Death()
    {
        if (_debugLog) Debug.Log("PlayerNet.Death");

        deathPosition = transform.position;
        
        foreach (var e in _dangerList)
        {
            e.OnPlayerDeath(this);
        }
        _dangerList.Clear();
        
        if (IsOwner)
        {
            _playerInventory.SetState(PlayerInventory.State.Dead);
            PlayerCamera.Instance.SetLookAt(transform);
            _playerMovement.speedEffectModifier = 1;
            onDanger?.Invoke(0);
        }

        playerAnimTP.Death();
        
        onDeath?.Invoke(this);
        if (IsServer)
        {
            Game.Instance.InvokeGameEvent(GameEvent.PlayerDeath, (ushort)OwnerClientId, 1);
        }
    }
    
    /// <summary>
    /// Every peer resets the model; only the owner moves, and Teleport also restores the Play state
    /// and clears danger.
    /// </summary>
    [ClientRpc]
    public void RespawnClientRpc(Vector3 pos, ClientRpcParams clientRpcParams = default)
    {
        if (_debugLog) Debug.Log("PlayerNet.RespawnClientRpc");
        playerAnimTP.Reset();

        if (IsOwner)
        {
            Teleport(pos);
        }
    }

    /// <summary>
    /// The owner returns to the deathPosition recorded in Death; hp is already set by the server in
    /// TryReviveServerRpc.
    /// </summary>
    [ClientRpc]
    public void ReviveClientRpc(ClientRpcParams clientRpcParams = default)
    {
        if (_debugLog) Debug.Log("PlayerNet.ReviveClientRpc");

        playerAnimTP.Reset();

        if (IsOwner)
        {
            transform.position = deathPosition;
            PlayerCamera.Instance.SetLookAt();
            _playerInventory.SetState(PlayerInventory.State.Play);
        }
    }

    /// <summary>
    /// Any client may call this; god mode discards the hit.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void HitServerRpc(short dmg, EffectsController.EffectType effectType)
    {
        if (_debugLog) Debug.Log($"PlayerNet.HitServerRpc {dmg}, {effectType}");
        if (Game.Instance.god.Value)
            return;

        // The resist is the percentage of the damage that is taken away.
        var d = dmg * (100 - effectsController.GetEffectResist(effectType)) / 100;
        // The upper bound of the current hp means a negative d from a resist above 100 cannot
        // raise health.
        hp.Value = (short)Math.Clamp(hp.Value - d, 0, hp.Value);
    }

    /// <summary>
    /// Sent by the attacker on the server; the owner, whose position is the true one, takes the
    /// hit only if it is still within maxDist of the attacker (0: no limit).
    /// </summary>
    [ClientRpc]
    public void HitClientRpc(short dmg, Vector3 attackerPos, float maxDist = 0, EffectsController.EffectType effectType = EffectsController.EffectType.Physical)
    {
        if (!IsOwner)
            return;
        if (maxDist > 0 && Vector3.Distance(transform.position, attackerPos) > maxDist)
            return;

        if (_debugLog) Debug.Log($"PlayerNet.HitClientRpc {dmg}, {attackerPos}, {maxDist}, {effectType}");
        // The direction effect plays locally at once, and the damage itself is applied by the
        // server.
        HitFx(attackerPos);
        HitServerRpc(dmg, effectType);
    }

    /// <summary>
    /// Shows the hit direction effect on every client without applying damage.
    /// </summary>
    [ClientRpc]
    private void HitFxClientRpc(Vector3 attackerPos)
    {
        HitFx(attackerPos);
    }

    /// <summary>
    /// Both positions and the forward vector are flattened, so the angle is a yaw: facing +z with
    /// the attacker at +x gives 90, and an attacker behind gives about 180.
    /// </summary>
    private void HitFx(Vector3 attackerPos)
    {
        attackerPos.y = 0;
        
        var p = transform.position;
        p.y = 0;
        
        var attackerVec = attackerPos - p;
        
        var f = transform.forward;
        f.y = 0;
        
        var angle = Vector3.SignedAngle(f, attackerVec, Vector3.up);
        onGetHitFx?.Invoke(angle);
    }

    public void SetNoclip(bool v)
    {
        _playerMovement.SetNoclip(v);
    }

    /// <summary>
    /// Sends a ClientRpc, so it must run on the server; a duplicate creature is ignored, and the
    /// owner gets the new count unless the play scene is quitting.
    /// </summary>
    public void AddDanger(CreatureHostile e)
    {
        if (!_dangerList.Contains(e))
        {
            _dangerList.Add(e);
            
            if(!Master.Instance.isPlaySceneQuitting)
                OnDangerClientRpc(_dangerList.Count);
        }
    }
    
    public void RemoveDanger(CreatureHostile e)
    {
        if (_dangerList.Contains(e))
        {
            _dangerList.Remove(e);

            if (!Master.Instance.isPlaySceneQuitting)
                OnDangerClientRpc(_dangerList.Count);
        }
    }

    /// <summary>
    /// Sent to all clients, but only the owner passes the count on.
    /// </summary>
    [ClientRpc]
    private void OnDangerClientRpc(int v)
    {
        if (IsOwner)
            onDanger?.Invoke(v);
    }
    
    public void SetVoiceVolume(float f)
    {
        playerSound.SetVoiceVolume(f);
    }
    
    public float GetVoiceVolume()
    {
        return playerSound.GetVoiceVolume();
    }

    /// <summary>
    /// Writes server-writable variables, so it is server-only; hp and isDrunk are left unchanged.
    /// </summary>
    public void ResetEffectModifiers()
    {
        speedEffectModifier.Value = 1;
        jumpForceEffectModifier.Value = 1;
        gravityEffectModifier.Value = 1;
        maxHealth.Value = initHp;
        modelScale.Value = 1;
    }

    public void IncreaseSpeedPercentage(int speedPercentage)
    {
        // Percentages add rather than multiply: two +20 calls take 1 to 1.2 and then 1.4. An
        // increment too small to change the value, such as 0, writes nothing.
        if(!Mathf.Approximately(speedEffectModifier.Value, (speedEffectModifier.Value + speedPercentage / 100f)))
            speedEffectModifier.Value += speedPercentage / 100f;
    }
    
    /// <summary>
    /// Jump force and gravity are each adjusted on their own with the same approximate-change
    /// check.
    /// </summary>
    public void IncreaseJumpForcePercentage(int jumpForcePercentage, int gravityForcePercentage)
    {
        if (!Mathf.Approximately(jumpForceEffectModifier.Value, (jumpForceEffectModifier.Value + jumpForcePercentage / 100f)))
            jumpForceEffectModifier.Value += jumpForcePercentage / 100f;
        
        if (!Mathf.Approximately(gravityEffectModifier.Value, gravityEffectModifier.Value + gravityForcePercentage / 100f))
            gravityEffectModifier.Value += gravityForcePercentage / 100f;
    }

    public void SetDrunk(bool newValue)
    {
        isDrunk.Value = newValue;
    }

    public void IncreaseMaxHealth(int maxHealthIncrease)
    {
        // Example: max 100 with hp 60, increased by 20, gives max 120 and hp 80; hp is not clamped
        // here.
        maxHealth.Value += (short) maxHealthIncrease;
        // HP is raised by this increase alone, so repeated calls each add only their own amount.
        hp.Value += (short)maxHealthIncrease; //increase health with amount of maxHealth into hp
    }

    public void ChangePlayerScale(float newScale)
    {
        modelScale.Value = newScale;
    }

    public void DecreaseMaxHealth(int maxHealthDecrease)
    {
        // hp is clamped into the new range: max 120 with hp 110, decreased by 30, gives max 90 and
        // hp 90.
        var maxHealth1 = (short)(maxHealth.Value - maxHealthDecrease);
        maxHealth.Value = maxHealth1;
        hp.Value = (short)Math.Clamp(hp.Value, (short)0, maxHealth1);
    }

    private void OnDrunkChanged(bool prevValue, bool newValue)
    {
        // Being drunk inverts both movement and look and switches the camera and volume effects;
        // false restores them.
        if (newValue)
        {
            PlayerMovement.Instance.invertMove = true;
            PlayerMovement.Instance.invertLook = true;
            PlayerCamera.Instance.SetDrunk(2, 30);
            GlobalVolumeSettings.Instance.SetDrunk(true);
            return;
        }
        
        PlayerMovement.Instance.invertMove = false;
        PlayerMovement.Instance.invertLook = false;
        PlayerCamera.Instance.SetDrunk(1);
        GlobalVolumeSettings.Instance.SetDrunk(false);
    }

    private void OnSpeedModifierChanged(float prevValue, float newValue)
    {
        _playerMovement.speedEffectModifier = newValue;
    }
    
    /// <summary>
    /// Tweens the scale to the new value over 2 seconds with an overshoot ease; only the local
    /// player subscribes, so remote copies do not run this tween.
    /// </summary>
    private void OnModelScaleChanged(float prevValue, float newValue)
    {
        transform.DOScale(newValue, 2f).SetEase(Ease.OutBack);
    }
    
    private void OnGravityModifierChanged(float prevValue, float newValue)
    {
        _playerMovement.gravityEffectModifier = newValue;
    }
    
    private void OnJumpForceModifierChanged(float prevValue, float newValue)
    {
        _playerMovement.jumpForceEffectModifier = newValue;
    }

    public short GetMaxHpValue()
    {
        return maxHealth.Value;
    }

    /// <summary>
    /// Runs on every client, each passing the force to its own copy's movement component.
    /// </summary>
    [ClientRpc]
    public void AddForceToPlayerClientRpc(Vector3 force)
    {
        _playerMovement.AddForceToPlayer(force);
    }

    /// <summary>
    /// The sender pays one revive item from its own container, and since ownership is not required
    /// that can be another player. If the container or the item is missing, nothing happens;
    /// otherwise hp is set to reviveHp and all clients run the revive.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TryReviveServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var container))
            return;

        if (!container.RemoveAmount(ItemManager.Instance.reviveItemData.id, 1))
            return;

        hp.Value = reviveHp;
        ReviveClientRpc();
    }

    /// <summary>
    /// Moves through PlayerMovement.Instance, which belongs to the local player; skipAction moves
    /// the player without the resets in OnTeleport and without firing onTeleport.
    /// </summary>
    public void Teleport(Vector3 pos, bool skipAction = false)
    {
        PlayerMovement.Instance.Teleport(pos);
        if (!skipAction)
        {
            OnTeleport();
            onTeleport?.Invoke(this);
        }
    }

    /// <summary>
    /// On the owner, a teleport returns the player to the Play state, clears danger and sends a
    /// count of 0, resets the light, reverb and music area, and plays a sound.
    /// </summary>
    private void OnTeleport()
    {
        if (IsOwner)
        {
            PlayerCamera.Instance.SetLookAt();
            _playerInventory.SetState(PlayerInventory.State.Play);
            _dangerList.Clear();
            if(!Master.Instance.isPlaySceneQuitting)
                OnDangerClientRpc(0);
            
            DayNight.Instance.ResetEnvLightColor();
            SoundManager.Instance.SetCaveReverb(false);
            GameMusic.Instance.SetArea(GameMusic.Area.None);
            SoundManager.Instance.Play((SoundEvent)1100);
        }
    }
}

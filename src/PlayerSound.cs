/*
 * Plays a player's movement and damage sounds and drives the local voice chat controls. The owning
 * client hears its own footsteps, jumps, landings and shield cue from PlayerMovement events, and
 * relays jumps and landings through the server. Other clients also get step sounds from this
 * player's animation events. Every copy reacts to an hp drop with a damage, heavy damage or death
 * sound. Mute and deafen state follow the app settings and the push-to-talk key, applied through
 * the scene's Dissonance objects.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Unity.Netcode;
using Dissonance;
using Steamworks;

[RequireComponent(typeof(NetworkObject))]
public partial class PlayerSound : NetworkBehaviour
{
    private bool _debugLog;

    private PlayerNet _playerNet;

    [SerializeField]
    private AnimListener _animListener;

    [SerializeField]
    private float _waterY = -.2f;
    [SerializeField]
    private float _waterDeepY = -.5f;

    public bool useVoiceChat;
    public bool usePushToTalk;

    private VoiceBroadcastTrigger _vbt;
    private DissonanceComms _comms;
    private float _voiceVolume = 1;

    public System.Action<bool> onMute;

    private PlayerMovement _playerMovement;

    private void Awake()
    {
        _debugLog = 
            DebugLog.Instance.logNothing == false && 
            (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);

        // Expects a VoiceBroadcastTrigger in the scene with a DissonanceComms on the same object;
        // every voice method below uses these two.
        _vbt = FindObjectOfType<VoiceBroadcastTrigger>();
        _comms = _vbt.GetComponent<DissonanceComms>();
    }

    private void Start()
    {
        AppSettingsManager.Instance.onUseVoiceChat += OnSetUseVoiceChat;
        useVoiceChat = AppSettingsManager.Instance.appSettings.sound.useVoiceChat;
        // Applies the stored settings once, since the events fire only on later changes. With both
        // options on, this call unmutes if usePushToTalk is still false, and the next call mutes
        // again.
        OnSetUseVoiceChat(useVoiceChat);

        AppSettingsManager.Instance.onUsePushToTalk += OnSetUsePushToTalk;
        usePushToTalk = AppSettingsManager.Instance.appSettings.sound.usePushToTalk;
        OnSetUsePushToTalk(usePushToTalk);
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (_debugLog)
            Debug.Log($"PlayerSound.OnNetworkSpawn {IsOwner}");

        // Only the owner listens to PlayerMovement.Instance; the other copies rely on animation
        // events.
        if (IsOwner)
        {
            PlayerMovement.Instance.onSoundEvent += OnSoundEvent;
        }
        else
        {
            _animListener.onAnim += OnAnim;
        }

        _playerNet = GetComponentInParent<PlayerNet>();

        _playerNet.hp.OnValueChanged += OnHp;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (IsOwner)
        {
            PlayerMovement.Instance.onSoundEvent -= OnSoundEvent;
        }
        else
        {
            _animListener.onAnim -= OnAnim;
        }

        // hp handlers are removed only while the local player is spawned.
        if (PlayerManager.Instance.isLocalPlayerSpawned)
        {
            _playerNet.hp.OnValueChanged -= OnHp;
        }

        AppSettingsManager.Instance.onUseVoiceChat -= OnSetUseVoiceChat;
        AppSettingsManager.Instance.onUsePushToTalk -= OnSetUsePushToTalk;
    }

    /// <summary>
    /// Push-to-talk only opens the mic in the Play state, so the key or d-pad up stays free for
    /// menu navigation; letting go mutes it in any state.
    /// </summary>
    private void Update()
    {
        if (IsOwner == false) return;

        if (
            useVoiceChat &&
            usePushToTalk
        )
        {
            if (
                PlayerInventory.Instance.state == PlayerInventory.State.Play &&
                (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.voiceChat) ||
                PlayerInput.Instance.GetDpadUpDown())
            )
            {
                VoiceChatMute(false);
            }
            else if (
                Input.GetKeyUp(AppSettingsManager.Instance.appSettings.keybinds.voiceChat) ||
                PlayerInput.Instance.GetDpadUpUp()
            )
            {
                VoiceChatMute(true);
            }
        }
    }

    void OnAnim(string animTrigger)
    {
        // Other clients' step sounds come from here, using the TPStep event and the ground surface
        // under this player.
        if (animTrigger == "Step")
        {
            byte surfaceType = (byte)SoundManager.Instance.GetGroundSurfaceType(transform.position);
            PlaySoundEvent(SoundEvent.TPStep, SoundManager.SurfaceParamName, surfaceType);
        }
    }

    void OnSoundEvent(PlayerMovement.SoundEvent soundEvent, byte soundParam)
    {
        bool isInWater = PlayerMovement.Instance.isInWater || PlayerMovement.Instance.isOverWater;

        if (soundEvent == PlayerMovement.SoundEvent.FootStep)
        {
            byte surfaceType = 0;

            // In water the surface parameter depends on height only: below _waterDeepY gives 4,
            // below _waterY gives 3, otherwise 0; at y = -0.3 with the defaults it is 3.
            if (isInWater)
            {
                if (transform.position.y < _waterDeepY)
                {
                    surfaceType = 4;
                }
                else if (transform.position.y < _waterY)
                {
                    surfaceType = 3;
                }
            }
            else
            {
                surfaceType = (byte)SoundManager.Instance.GetGroundSurfaceType(transform.position);
            }

            // Footsteps are played locally only; other clients get TPStep through OnAnim.
            PlaySoundEvent(SoundEvent.FPStep, SoundManager.SurfaceParamName, surfaceType);
        }
        else if (soundEvent == PlayerMovement.SoundEvent.Jump)
        {
            // bodyType 1 selects the Female events here and in OnHp.
            if (_playerNet.bodyType == 1)
            {
                PlaySoundEvent(SoundEvent.PlayerJumpFemale, SoundManager.SurfaceParamName, 0);
                PlayServerRpc(SoundEvent.PlayerJumpFemale);
            }
            else
            {
                PlaySoundEvent(SoundEvent.PlayerJump, SoundManager.SurfaceParamName, 0);
                PlayServerRpc(SoundEvent.PlayerJump);
            }
        }
        else if (soundEvent == PlayerMovement.SoundEvent.Land)
        {
            byte surfaceType = 0;

            if (isInWater)
            {
                if (transform.position.y < _waterDeepY)
                {
                    surfaceType = 4;
                }
                else if (transform.position.y < _waterY)
                {
                    surfaceType = 3;
                }
            }
            else
            {
                surfaceType = (byte)SoundManager.Instance.GetGroundSurfaceType(transform.position);
            }

            PlaySoundEvent(SoundEvent.PlayerLand, SoundManager.SurfaceParamName, surfaceType);
            // Played here and relayed with the same surface parameter, so other clients hear the
            // matching landing.
            PlayServerRpc(SoundEvent.PlayerLand, SoundManager.SurfaceParamName, surfaceType);
        }
        else if (soundEvent == PlayerMovement.SoundEvent.DemoShield)
        {
            // At most once per _worldBorderPeriod (10 s). Here bodyType 0 picks the plain event
            // and any other value picks the Female one.
            if (Time.time - _worldBorderLast > _worldBorderPeriod)
            {
                PlaySoundEvent(
                    (_playerNet.bodyType == 0 ? SoundEvent.PlayerDemoShield : SoundEvent.PlayerDemoShieldFemale),
                    "",
                    0
                );
                _worldBorderLast = Time.time;
            }
        }
    }

    float _worldBorderLast;
    float _worldBorderPeriod = 10f;
    void OnHp(short previousvalue, short newvalue)
    {
        // Only hp drops make a sound; healing or an unchanged value returns.
        if (newvalue >= previousvalue) return;

        if (_playerNet.bodyType == 1)
        {
            // Exactly 0 plays death, other values below 50 play heavy damage, and 50 or more play
            // normal damage; a drop from 80 to 45 plays heavy damage.
            if (newvalue == 0)
            {
                PlaySoundEvent(SoundEvent.PlayerDeathFemale);
            }
            else if (newvalue < 50)
            {
                PlaySoundEvent(SoundEvent.PlayerHeavyDamageFemale);
            }
            else
            {
                PlaySoundEvent(SoundEvent.PlayerDamageFemale);
            }
        }
        else
        {
            if (newvalue == 0)
            {
                PlaySoundEvent(SoundEvent.PlayerDeath);
            }
            else if (newvalue < 50)
            {
                PlaySoundEvent(SoundEvent.PlayerHeavyDamage);
            }
            else
            {
                PlaySoundEvent(SoundEvent.PlayerDamage);
            }
        }
    }

    void PlaySoundEvent(SoundEvent soundEvent, string paramName = "", float paramValue = 0)
    {
        EventInstance eventInstance;
        // Attaches the event to this transform; the returned instance is not kept.
        SoundManager.Instance.Play(soundEvent, transform, out eventInstance, paramName, paramValue);
    }

    /// <summary>
    /// RequireOwnership is off, so any client may ask the server to broadcast a sound for this
    /// player.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void PlayServerRpc(SoundEvent soundEvent)
    {
        PlayClientRpc(soundEvent, "", 0);
    }

    [ServerRpc(RequireOwnership = false)]
    private void PlayServerRpc(SoundEvent soundEvent, string paramName, byte paramValue)
    {
        PlayClientRpc(soundEvent, paramName, paramValue);
    }

    /// <summary>
    /// The owner has already played the sound itself.
    /// </summary>
    [ClientRpc]
    private void PlayClientRpc(SoundEvent soundEvent, string paramName, byte paramValue)
    {
        if (IsOwner) return;

        PlaySoundEvent(soundEvent, paramName, paramValue);
    }

    public void OnSetUseVoiceChat(bool v)
    {
        useVoiceChat = v;

        // Turning voice chat off deafens incoming voices and mutes the mic. Turning it on without
        // push-to-talk opens the mic at once; with push-to-talk, the mic waits for the key.
        _comms.IsDeafened = !v;

        if (v == false)
        {
            VoiceChatMute(true);
        }
        else if (usePushToTalk == false)
        {
            VoiceChatMute(false);
        }
    }

    public void OnSetUsePushToTalk(bool v)
    {
        usePushToTalk = v;

        // Enabling push-to-talk closes the mic until the key is pressed; disabling it opens the
        // mic only if voice chat is on.
        if (v)
        {
            VoiceChatMute(true);
        }
        else if (useVoiceChat)
        {
            VoiceChatMute(false);
        }
    }

    private void VoiceChatMute(bool v)
    {
        _vbt.IsMuted = v;
        // Reports the resulting mute state, read back from the trigger.
        onMute?.Invoke(_vbt.IsMuted);
    }

    public void SetVoiceVolume(float f)
    {
        _voiceVolume = f;
        // Looks up the Dissonance player named by this object's OwnerClientId as text;
        // _voiceVolume keeps the value for GetVoiceVolume.
        _comms.FindPlayer(OwnerClientId.ToString()).Volume = f;
    }

    public float GetVoiceVolume()
    {
        return _voiceVolume;
    }
}

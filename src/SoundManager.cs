/*
 * Maps each SoundEvent to an FMOD event reference, built once in Awake from the hub's lists. It
 * plays sounds locally in four ways: as two-dimensional one-shots, at a fixed position, attached
 * to a transform, or as an instance returned with an optional parameter. Server and client RPCs
 * relay sounds to clients, either to one target or to all, optionally leaving out the sender. It
 * also works out the ground surface under a point, from the terrain's dominant texture or from a
 * collider's physics material. Finally, it toggles a single cave reverb instance, which is
 * switched off on despawn.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;


public partial class SoundManager : NetworkBehaviour
{
    public enum SurfaceType
    {
        Grass,
        Dirt,
        Wood,
        Water,
        WaterDeep,
        Stone,
        Sand,
        Metal,
        Flesh,
        Glass,
        None,
        Toy,
    }

    public static SoundManager Instance;
    private bool _debugLog;

    [SerializeField] private SoundEventHub _hub;
    private Dictionary<SoundEvent, EventReference> _sounds;

    [SerializeField] private LayerMask _groundLM;
	[SerializeField] private LayerMask _terrainLM;
	[SerializeField] private LayerMask _waterLM;
    [SerializeField] private LayerMask _floorLM;

	[SerializeField] private float _waterY = -0.2f;
	[SerializeField] private float _waterDeepY = -0.5f;

    
	/// <summary>
	/// Index i is the terrain texture index returned by the detector; indices outside this array
	/// leave the surface as Grass.
	/// </summary>
	[SerializeField] private SurfaceType[] _terrainTexIndexToSurfaceTypes;

    [System.Serializable]
    public class PhysicsMaterialSurfaceType : UDictionary<PhysicMaterial, SurfaceType>
    { }

    /// <summary>
    /// Maps physics materials to surfaces; colliders without a mapped material use the caller's
    /// default.
    /// </summary>
    [SerializeField] private PhysicsMaterialSurfaceType _physicsMaterialSurfaceType;



    [SerializeField] private EventReference _caveReverb;
    private bool _isCaveReverbActive;
    /// <summary>
    /// Kept after release so SetCaveReverb can stop the same instance later.
    /// </summary>
    private EventInstance _caveReverbEventInstance;


    public static string SurfaceParamName = "surface";

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);
        
        Instance = this;

        if (_debugLog)
        {
            Debug.Log("SoundManager.Awake");
        }
        
        _sounds = new Dictionary<SoundEvent, EventReference>();
        if (_hub != null && _hub.soundEventLists != null && _hub.soundEventLists.Length > 0)
        {
            foreach (SoundEventList l in _hub.soundEventLists)
            {
                foreach (FmodSoundEvent ev in l.soundEvents)
                {
                    // The first mapping for an event wins; later duplicates are only logged as
                    // errors.
                    if (_sounds.ContainsKey(ev.soundEvent) == false)
                    {
                        _sounds.Add(ev.soundEvent, ev.eventRef);
                    }
                    else
                    {
                        Debug.LogError($"SoundManager.Awake duplicate event={ev.soundEvent} in list={l.name}");
                    }

                }

            }
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        SetCaveReverb(false);
    }

    public void Play(SoundEvent soundEvent)
    {
        // SoundEvent 0 means no sound. Unlike the other overloads, an unmapped event here is
        // skipped without an error log.
        if (soundEvent == 0 || !_sounds.ContainsKey(soundEvent))
        {
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"SoundManager.Play {soundEvent}");
        }

        RuntimeManager.PlayOneShot(_sounds[soundEvent]);
    }

    public void Play(SoundEvent soundEvent, Vector3 pos)
    {
        if (soundEvent == 0)
        {
            return;
        }
        
        if (!_sounds.ContainsKey(soundEvent))
        {
            Debug.LogError($"SoundManager.Play {soundEvent} is not set");
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"SoundManager.Play {soundEvent}, pos={pos}");
        }

        RuntimeManager.PlayOneShot(_sounds[soundEvent], pos);
    }

    public void Play(SoundEvent soundEvent, Transform t)
    {
        if (soundEvent == 0)
        {
            return;
        }
        
        if (!_sounds.ContainsKey(soundEvent))
        {
            Debug.LogError($"SoundManager.Play {soundEvent} is not set");
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"SoundManager.Play {soundEvent}, pos={t.position}");
        }

        EventInstance eventInstance = RuntimeManager.CreateInstance(_sounds[soundEvent]);
        // Attaching makes the sound follow the transform while it plays, and release lets FMOD
        // free it after it ends.
        RuntimeManager.AttachInstanceToGameObject(eventInstance, t, false);
        eventInstance.start();
        eventInstance.release();
    }

    /// <summary>
    /// Returns false with a default instance when nothing plays. On success the instance is already
    /// released, so the caller can still adjust or stop it until it finishes.
    /// </summary>
    public bool Play(SoundEvent soundEvent, Transform t, out EventInstance eventInstance, string paramName = "", float paramValue = 0f)
    {
        if (soundEvent == 0)
        {
            eventInstance = default;
            return false;
        }

        if (!_sounds.ContainsKey(soundEvent))
        {
            Debug.LogError($"SoundManager.Play {soundEvent} is not set");
            eventInstance = default;
            return false;
        }

        if (_debugLog)
        {
            Debug.Log($"SoundManager.Play {soundEvent}, pos={t.position}, {paramName}={paramValue}");
        }

        eventInstance = RuntimeManager.CreateInstance(_sounds[soundEvent]);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, t, false);
        // An empty paramName means no parameter is set.
        if (paramName != "")
        {
            eventInstance.setParameterByName(paramName, paramValue);
        }

        eventInstance.start();
        eventInstance.release();

        return true;
    }
    public bool Play(SoundEvent soundEvent, Vector3 pos, out EventInstance eventInstance, string paramName = "", float paramValue = 0f)
    {
        if (soundEvent == 0)
        {
            eventInstance = default;
            return false;
        }

        if (!_sounds.ContainsKey(soundEvent))
        {
            Debug.LogError($"SoundManager.Play {soundEvent} is not set");
            eventInstance = default;
            return false;
        }

        if (_debugLog)
        {
            Debug.Log($"SoundManager.Play {soundEvent}, pos={pos}, {paramName}={paramValue}");
        }

        eventInstance = RuntimeManager.CreateInstance(_sounds[soundEvent]);
        // Unlike the Transform overload, the position is set once, so the sound stays where it
        // started.
        eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(pos));
        if (paramName != "")
        {
            eventInstance.setParameterByName(paramName, paramValue);
        }

        eventInstance.start();
        eventInstance.release();

        return true;
    }

    public void PlayOnClient(SoundEvent soundEvent, ulong clientId)
    {
        if (soundEvent == 0)
        {
            return;
        }

        if (!_sounds.ContainsKey(soundEvent))
        {
            Debug.LogError($"SoundManager.PlayOnClient {soundEvent} is not set");
            return;
        }

        // Sends the ClientRpc to this one client only, and it plays there without position.
        ClientRpcParams clientRpcParams = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new List<ulong> { clientId } } };
        PlayClientRpc(soundEvent, clientRpcParams);
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayServerRpc(SoundEvent soundEvent)
    {
        PlayClientRpc(soundEvent, default);
    }

    /// <summary>
    /// With skipSender the sending client is left out (it has already played the sound itself).
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayServerRpc(SoundEvent soundEvent, Vector3 pos, bool skipSender = false, ServerRpcParams serverRpcParams = default)
    {
        // The sender id from the RPC parameters is forwarded so the client RPC can recognise and
        // skip the sender.
        PlayClientRpc(soundEvent, pos, "", 0f, skipSender, serverRpcParams.Receive.SenderClientId);
    }

    /// <summary>
    /// The sender has already played the sound with its parameter, so it is left out.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayServerRpc(SoundEvent soundEvent, Vector3 pos, string paramName, float paramValue, ServerRpcParams serverRpcParams = default)
    {
        PlayClientRpc(soundEvent, pos, paramName, paramValue, true, serverRpcParams.Receive.SenderClientId);
    }

    [ClientRpc]
    public void PlayClientRpc(SoundEvent soundEvent, ClientRpcParams clientRpcParams = default)
    {
        Play(soundEvent);
    }

    [ClientRpc]
    public void PlayClientRpc(SoundEvent soundEvent, Vector3 pos, string paramName, float paramValue, bool skipSender, ulong senderClientId)
    {
        // Every client runs this, host included; with skipSender only the client whose id matches
        // the sender returns early.
        if (skipSender && NetworkManager.LocalClientId == senderClientId)
        {
            return;
        }

        Play(soundEvent, pos, out EventInstance eventInstance, paramName, paramValue);
    }

    public SurfaceType GetGroundSurfaceType(Vector3 pos)
    {
        SurfaceType surface = SurfaceType.Grass;

		// The ray starts 0.5 above pos and is 1 long, so it finds ground from 0.5 above to 0.5
		// below. No hit leaves Grass.
		if (Physics.Raycast(new Ray(pos + (Vector3.up * 0.5f), Vector3.down), out RaycastHit hit, 1f, _groundLM))
		{
			Vector3 tpos = pos;
			// Gives the hit height: with pos.y 10 and hit.distance 0.7, tpos.y is 10.5 − 0.7 =
			// 9.8.
			tpos.y = (pos.y + 0.5f) - hit.distance;

            int l = hit.collider.gameObject.layer;
			// Tests whether the hit collider's layer bit is set in the terrain mask.
			if ((_terrainLM & (1 << l)) != 0)
			{
				int i = TerrainTextureDetector.Instance.GetDominantTextureIndexAt(tpos);
				if (i >= 0 && i < _terrainTexIndexToSurfaceTypes.Length)
				{
					surface = _terrainTexIndexToSurfaceTypes[i];
				}
			}
			else 
			{
				surface = GetColliderSurfaceType(hit.collider, SurfaceType.Grass);
			}
		}
		
		return surface;
    }

	public SurfaceType GetColliderSurfaceType(Collider collider, SurfaceType defaultSurfaceType = SurfaceType.Grass)
	{
		SurfaceType surface = defaultSurfaceType;

		PhysicMaterial pm = collider.sharedMaterial;
		if (pm != null && _physicsMaterialSurfaceType.ContainsKey(pm))
		{
			surface = _physicsMaterialSurfaceType[pm];
		}
		return surface;
	}

	public bool TryGetEventRef(SoundEvent soundEvent, out EventReference eventReference)
    {
        if (_sounds.ContainsKey(soundEvent))
        {
            eventReference = _sounds[soundEvent];
            return true;
        }
        else
        {
            // On a miss it still fills eventReference, from the entry under event 0 if one exists
            // and otherwise with the default value.
            _sounds.TryGetValue(0, out eventReference);
            return false;
        }
    }

    public float GetEventLength(SoundEvent soundEvent)
    {
        if (_sounds.ContainsKey(soundEvent))
        {
            EventReference ev = _sounds[soundEvent];

            return 0;
        }
        
        return 0;
    }

    public void SetCaveReverb(bool v)
    {
        // Repeated calls with the current state do nothing, so at most one reverb instance is
        // started.
        if (v == _isCaveReverbActive)
        {
            return;
        }

        if (v)
        {
            _caveReverbEventInstance = RuntimeManager.CreateInstance(_caveReverb);
            _caveReverbEventInstance.start();
            _caveReverbEventInstance.release();
            _isCaveReverbActive = true;    
        }
        else
        {
            // Lets the released instance fade out; FMOD then frees it.
            _caveReverbEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _isCaveReverbActive = false;
        }
    }

}

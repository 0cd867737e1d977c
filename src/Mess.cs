/*
 * Mess is a networked object that gets cleaned piece by piece. A matching tool interaction asks
 * the server to decrement a replicated piece count. Every peer then reacts to the change by
 * fading, shrinking or stopping the piece at the new count's index. When that animation or delay
 * ends, the piece is deactivated. If the server then sees the count at zero, it notifies
 * MessManager (when invokeManager is set), invokes onCleared, raises the ClearArea game event and
 * despawns the object. Awake creates the count and hooks its change handler, so it must run before
 * the count is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using DG.Tweening;

public class Mess : NetworkBehaviour
{
    private bool _debugLog;

    public enum Type : byte
    {
        Undefined,
        Web,
        Puddle,
        Hay,
        Footsteps,
        DirtDecal,
        Fire,
        Soot,
        Effectiveness
    }

    public enum PieceType : byte
    {
        Model,
        Sprite,
        ParticleSystem
    }

    public InteractiveObject interactiveObject;
    public Type type;


    /// <summary>
    /// Pieces still left. It is created in Awake rather than at declaration, seeded from
    /// pieces.Count on the server and 0 on clients, which then receive the server's value.
    /// </summary>
    [NonSerialized]
    private NetworkVariable<byte> currentPiecesCount;

    [SerializeField]
    private NetworkVariable<bool> invinsible;

    [SerializeField]
    private Interactive interactive;
    private bool hasInteractive;
    [SerializeField]
    private GameObject hitParticle;


    public ushort gameEventObjectType;

    [SerializeField]
    private List<GameObject> pieces;
    [SerializeField]
    private ItemData _toolData;

    public PieceType pieceType;
    [SerializeField]
    private float _despawnDelay;

    private Vector3 _position;
    private string _surfaceParamName = "clean_surface";
    private int _surfaceParamValue;

    public bool invokeManager = true;

    public Action<Mess> onCleared;

    // NGO -------------------------

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.mess);

        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteractTool += InteractTool;
        }

        interactiveObject = GetComponent<InteractiveObject>();

        if (NetworkManager.Singleton.IsServer)
        {
            currentPiecesCount = new((byte) pieces.Count);
        }
        else
        {
            currentPiecesCount = new((byte)0);
        }
        
        currentPiecesCount.OnValueChanged += OnPiecesCountValueChanged;

        // Maps the enum to the sound's surface parameter: Web (1) gives 0 and Puddle (2) gives 1,
        // while Undefined gives -1.
        _surfaceParamValue = (byte)type - 1;
    }

    public override void OnNetworkSpawn()
    {
        _position = transform.position;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        currentPiecesCount.OnValueChanged -= OnPiecesCountValueChanged;
    }

    // local --------------------------------

    private void InteractTool(ushort toolItemId)
    {
        if (_debugLog)
        {
            Debug.Log($"Mess.InteractTool id={toolItemId}");
        }

        // Only the tool whose id matches _toolData counts, and nothing happens while invinsible is
        // set.
        if (toolItemId == _toolData.id && !invinsible.Value)
        {
            DecreasePiecesCountServerRpc();

            // play sound if tool
            SoundManager.Instance.Play(SoundEvent.MOP_CLEAN, _position, out FMOD.Studio.EventInstance ev, _surfaceParamName, _surfaceParamValue);
            // The sound plays locally at once, and the server is also asked to play it through
            // PlayServerRpc.
            SoundManager.Instance.PlayServerRpc(SoundEvent.MOP_CLEAN, _position, _surfaceParamName, _surfaceParamValue);
        }
    }

    /// <summary>
    /// Any client may call this, not just the owner. The guard keeps the byte from wrapping from 0
    /// to 255 on extra hits.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void DecreasePiecesCountServerRpc()
    {
        if (currentPiecesCount.Value > 0)
            currentPiecesCount.Value--;
    }

    private void CheckOnDespawn(int value)
    {
        if (_debugLog)
        {
            Debug.Log($"Mess.CheckOnDespawn {value}");
        }

        // The index is the count after the decrement. With 3 pieces, the first hit (3 to 2) hides
        // pieces[2], then pieces[1], then pieces[0].
        pieces[value].SetActive(false);

        // This reads the live count rather than the passed value. With overlapping hits, despawn
        // happens in whichever callback runs after the count has reached 0, and only on the
        // server.
        if (IsServer && currentPiecesCount.Value == 0)
        {
            if (_debugLog) Debug.Log("- Despawn");

            if (invokeManager) MessManager.Instance.OnMessCleared(this);

            onCleared?.Invoke(this);

            // send event
            Game.Instance.InvokeGameEvent(GameEvent.ClearArea, gameEventObjectType, 1);
            GetComponent<NetworkObject>().Despawn();
        }
        
    }

    #region Changed handlers
    private void OnPiecesCountValueChanged(byte previousvalue, byte newValue)
    {
        switch (pieceType)
        {
            case PieceType.Model: 
                OnModelPiecesCountChanged(newValue); 
                break;

            case PieceType.Sprite: 
                OnSpritePiecesCountChanged(newValue); 
                break;

            case PieceType.ParticleSystem: 
                OnParticlePiecesCountChanged(newValue);
                break;

            default: break;
        }
    }

    private void OnSpritePiecesCountChanged(byte newValue)
    {
        if (hitParticle != null) Instantiate(hitParticle, _position, Quaternion.identity);

        // SetLink ties the tween to this object, so the tween is killed if the object is destroyed
        // first.
        pieces[newValue].GetComponent<SpriteRenderer>().DOFade(0, 0.3f).SetLink(gameObject).OnComplete(() =>
        {
            CheckOnDespawn(newValue);
        });
    }

    private void OnModelPiecesCountChanged(byte newValue)
    {
        if (hitParticle != null) Instantiate(hitParticle, _position, Quaternion.identity);

        pieces[newValue].transform.DOScale(0, 0.3f).SetLink(gameObject).OnComplete(() =>
        {
            CheckOnDespawn(newValue);
        });
    }

    private void OnParticlePiecesCountChanged(byte newValue)
    {
        if (hitParticle != null) Instantiate(hitParticle, _position, Quaternion.identity);

        if (pieces[newValue].TryGetComponent(out ParticleSystem ps))
        {
            if (_debugLog) Debug.Log($"Mess.OnParticlePiecesCountChanged has PS {newValue}");
            ps.Stop();
        }
        // Particle pieces have no tween, so the check waits _despawnDelay seconds after the system
        // is stopped.
        StartCoroutine(DespawnPieceC(newValue));
    }

    private IEnumerator DespawnPieceC(byte newValue)
    {
        yield return new WaitForSeconds(_despawnDelay);
        CheckOnDespawn(newValue);
    }
    

    #endregion
}

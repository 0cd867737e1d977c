/*
 * Runs a networked hornet nest through three states held in a byte NetworkVariable: defensive,
 * ready to burn and burning. A player holding strong alcohol can use-hold to ask the server to
 * spend one and make the nest ready. A torch then makes the server spawn hornets and burn the
 * nest, which loses health each period until the fire time runs out or its hp reaches zero, and
 * then returns to ready. Every peer applies state changes through OnState, which swaps the fire
 * particle and the looping sound. On death every peer plays the dissolve, the server despawns the
 * nest afterwards, and on despawn it releases the hornets it spawned.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;

public class HornetNest : NetworkBehaviour
{
    public enum State
    {
        Defensively = 0,
        ReadyForFire,
        Firing
    }

    [SerializeField] float disolveDuration = 1;
    public byte initState;
    /// <summary>
    /// Holds a State cast to byte; checks against 0 elsewhere mean Defensively.
    /// </summary>
    [SerializeField] private NetworkVariable<byte> state;
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private ItemData strongAlcoholItemData;
    [SerializeField] private ItemData torchItemData;
    [SerializeField] private QuestData nestQuestData;
    [SerializeField] private GameObject fireParticle;
    
    [Header("Fire State")]
    [SerializeField] byte fireDps = 10;
    [SerializeField] float damagePeriod = 0.25f;
    [SerializeField] int fireTime = 6;
    
    public List<NetworkObject> enemyPrefabs = new List<NetworkObject>();
    
    [SerializeField] private List<Transform> enemiesSpawnPos = new List<Transform>();
    
    // set number limit of spawned enemies
    [Header("Enemies")]
    [SerializeField] int minSpawnedEnemies;
    [SerializeField] private int maxSpawnedEnemies;

    /// <summary>
    /// Created in Awake only on the server, so only server paths may touch it.
    /// </summary>
    private List<ushort> enemiesSpawned;

    
    private bool _debugLog;
    
    private Interactive _interactive;
    private Vulnerable _vulnerable;
    private bool canBurn;
    
    [SerializeField] protected SoundEvent _defaultLoopSoundEvent;
    [SerializeField] protected SoundEvent _burnLoopSoundEvent;
    private EventInstance _loopEventInstance;
    private bool _isLoopEventStarted;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.breedingQuest);
        _interactive = GetComponent<Interactive>();
        _vulnerable = GetComponent<Vulnerable>();

        _interactive.onInteractTool += OnInteractTool;
        _interactive.onInteract += OnInteract;
        
        if(!NetworkManager.Singleton.IsServer) return;
        
        enemiesSpawned = new List<ushort>();

    }

    void OnDeath(Vulnerable vulnerable)
    {
        PlayDisolveEffect();
        
        if(IsServer) StartCoroutine(DespawnAfterDelay(disolveDuration));
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        state.OnValueChanged += OnState;

        // An active nest quest still at task order 0 starts the nest ready for fire instead of
        // defensive.
        if (IsServer && QuestManager.Instance.activeQuests.Contains(nestQuestData.id)
                     && QuestManager.Instance.GetQuestTaskOrder(nestQuestData.id) == 0)
        {
            state.Value = (byte)State.ReadyForFire;
        }
        
        // Applies the spawn-time value by hand, because OnValueChanged only reports later changes.
        OnState(state.Value, state.Value);

        _vulnerable.onDeath += OnDeath;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        _interactive.onInteractTool -= OnInteractTool;
        _interactive.onInteract -= OnInteract;
        state.OnValueChanged -= OnState;
        _vulnerable.onDeath -= OnDeath;
        
        // Clients return here since the list of spawned enemies exists only on the server.
        if (!IsServer) return;

        if (enemiesSpawned.Count > 0)
        {
            foreach (var enemyId in enemiesSpawned)
            {
                SpawnManager.Instance.ReleaseManuallySpawned(enemyId);
            }
            
            enemiesSpawned.Clear();
        }
    }

    /// <summary>
    /// Tracks at most one loop instance, stopping the old one before starting a new one. Going from
    /// Firing to ReadyForFire stops the burn loop and leaves silence, while going from Defensively
    /// to ReadyForFire keeps the default loop playing.
    /// </summary>
    void OnState(byte previousvalue, byte newvalue)
    {
        if (newvalue == (byte)(State.Defensively))
        {
            if (_isLoopEventStarted)
            {
                _loopEventInstance.stop(STOP_MODE.IMMEDIATE);
            }
                
            _isLoopEventStarted = SoundManager.Instance.Play(_defaultLoopSoundEvent, transform, out _loopEventInstance);
        }
        else if (newvalue == (byte)(State.ReadyForFire))
        {
            fireParticle.SetActive(false);

            if (_isLoopEventStarted && previousvalue == (byte)(State.Firing))
            {
                _loopEventInstance.stop(STOP_MODE.IMMEDIATE);
                _isLoopEventStarted = false;
            }
        }
        else if (newvalue == (byte)(State.Firing))
        {

            fireParticle.SetActive(true);
            
            if (_isLoopEventStarted)
            {
                _loopEventInstance.stop(STOP_MODE.IMMEDIATE);
            }
                
            _isLoopEventStarted = SoundManager.Instance.Play(_burnLoopSoundEvent, transform, out _loopEventInstance);
        }
    }

    void OnInteract(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // This is a local pre-check against the player's own inventory; the server checks again
        // before changing anything.
        if (e == Interactive.Event.UseHold && state.Value == 0 && PlayerInventory.Instance.inventory.GetItemAmount(strongAlcoholItemData.id) > 0)
        { 
            InteractServerRpc(itemDataId, itemId);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(ushort itemDataId, uint itemId, ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var container))
        {
            Debug.Log($"HornetNest.InteractServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        
        // If the item cannot be removed, the state stays unchanged.
        if (state.Value == 0 && container.RemoveAmount(strongAlcoholItemData.id, 1))
        {
            state.Value = (byte)State.ReadyForFire;
        }
    }
    
    private void OnInteractTool(ushort toolId)
    {
        if (_debugLog) Debug.Log($"HornetNest.OnInteractTool {toolId}");

        if(toolId == torchItemData.id)
        {
            OnInteractToolServerRpc(toolId);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void OnInteractToolServerRpc(ushort toolId, ServerRpcParams serverRpcParams = default)
    {
        // Checks again on the server because any client may call this RPC.
        if (state.Value == (byte)State.ReadyForFire && toolId == torchItemData.id)
        {
            SpawnEnemies();
            state.Value = (byte)State.Firing;
            StartCoroutine(FireC());
        }
    }

    private void SpawnEnemies()
    {
        // The integer Random.Range excludes its upper bound, so the +1 makes max inclusive: min 2
        // and max 4 give 2, 3 or 4.
        var numEnemies = Random.Range(minSpawnedEnemies, maxSpawnedEnemies + 1);

        for (int i = 0; i < numEnemies; i++)
        {
            Vector3 pos = enemiesSpawnPos[Random.Range(0, enemiesSpawnPos.Count)].position;
           
            // Each spawn has an even chance of being either hornet type and gets a random yaw;
            // only spawns that succeed have their ids kept for release.
            if (SpawnManager.Instance.ManualSpawn(
                    Random.value < 0.5f ? Spawnable.Type.Hornet : Spawnable.Type.RangedHornet,
                    pos,
                    Quaternion.Euler(0, Random.Range(0, 360), 0),
                    out Spawnable spawnable,
                    false))
            {
                enemiesSpawned.Add(spawnable.id.Value);
            }
        }
    }

    private IEnumerator FireC()
    {
        canBurn = true;
        StopCoroutine(FireTimer());
        StartCoroutine(FireTimer());

        while (_vulnerable.hp.Value > 0 && canBurn)
        {
            // The damage per tick is cast to ushort and so truncated: the defaults give 10 × 0.25
            // = 2.5, which becomes 2. That is about 8 hp per second, or roughly 48 hp over the
            // 6-second fire.
            _vulnerable.ForceHitServerRpc((ushort)(fireDps*damagePeriod));
            yield return new WaitForSeconds(damagePeriod);
        }
        
        // Returns the nest to ready so a torch can light it again.
        state.Value = (byte)State.ReadyForFire;
    }
    
    
    private IEnumerator FireTimer()
    {
        yield return new WaitForSeconds(fireTime);
        // The fire loop in FireC sees this flag at its next tick and ends.
        canBurn = false;
    }

    void PlayDisolveEffect()
    {
        // Gives this renderer its own material so the dissolve shows only on this nest.
        meshRenderer.material = new Material(meshRenderer.material);
        Material tempMaterial = meshRenderer.material;
        // Tweens the shader's _Disolve value to 1 over disolveDuration; SetLink ties the tween to
        // this GameObject's lifetime.
        DOTween.To(() => tempMaterial.GetFloat("_Disolve"),
            v => tempMaterial.SetFloat("_Disolve", v),
            1 , disolveDuration).SetLink(gameObject);
    }

    private IEnumerator DespawnAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Waits for the dissolve to finish before the despawn removes the nest on all peers.
        GetComponent<Unity.Netcode.NetworkObject>().Despawn();
    }

    public void SetReadyToFire()
    {
        // Has no effect unless the nest is still defensive, so it never interrupts a fire.
        if (state.Value == (byte)State.Defensively)
        {
            state.Value = (byte)State.ReadyForFire;
        }
    }
}

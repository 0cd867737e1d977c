/*
 * Runs the cave storyline on the server. Every game event triggers a re-check that can start the
 * merchant quest, open the cave once the boss quest is active or complete, and allow the boss to
 * be spawned. The cave-open and battle-active flags are network variables, so each peer reacts to
 * them in change callbacks: it hides the cave entrance, or it starts a coroutine that polls the
 * local player's distance to play boss music. After the boss dies, the coroutine stops that music,
 * suspends general music and requests the victory sound for two minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Unity.Netcode;
using UnityEngine;

public class CaveQuestController : NetworkBehaviour
{
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData bossQuestData;
    [SerializeField] private Lever bossRoomLever;
    [SerializeField] private LayerMask playerLayerMask;
    [SerializeField] private SphereCollider playersCheckArea;
    [SerializeField] private GameObject caveEntrance;
    [SerializeField] private ItemData bossStatueItemData;
    [SerializeField] private Transform bossStatueCollSpawnPos;
    /// <summary>
    /// Player level threshold for offering the merchant quest; at the default 18, level 17 leaves
    /// it unstarted and level 18 allows it.
    /// </summary>
    [SerializeField] private ushort levelDependant = 18;
    
    /// <summary>
    /// Only ever set to true here, by CheckQuestState, once the boss quest is active.
    /// </summary>
    public bool canSpawnBossByQuest;
    
    /// <summary>
    /// Singleton set in Awake; a second instance logs an error and leaves the first one in place.
    /// </summary>
    public static CaveQuestController Instance;
    /// <summary>
    /// Written only by CheckQuestState on the server; a true value hides the cave entrance on every
    /// peer through OnCaveOpenChanged.
    /// </summary>
    private NetworkVariable<bool> _isCaveOpen = new();
    
    /// <summary>
    /// Set through SetBattleActive or by OnBossKilled; a change to true starts CheckMusicC on each
    /// peer that observes it.
    /// </summary>
    private NetworkVariable<bool> isBattleActive = new();
    /// <summary>
    /// True only after Start subscribed to game events, so OnNetworkDespawn removes only a
    /// subscription that exists.
    /// </summary>
    private bool _initialized;

    [SerializeField]
    private EventReference _musicEventReference;
    /// <summary>
    /// Lets SetMusic ignore repeated requests for the state it is already in.
    /// </summary>
    private bool _isMusicPlaying;
    private EventInstance _musicEventInstance;

    private Coroutine _checkMusicCoroutine;
    /// <summary>
    /// Prevents a second CheckMusicC while one is still running, including during its 120-second
    /// victory wait.
    /// </summary>
    private bool _isCheckMusicCoroutineActive;

    [SerializeField]
    private Transform _musicCenter;
    [SerializeField]
    private float _battleMusicRadius = 50;
    private static bool _debugLog;
    
    private void Awake()
    {
        // logNothing overrides everything; otherwise logAll or the caveQuest flag turns logging
        // on.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.caveQuest);
        if (Instance != null)
        {
            Debug.LogError("CaveQuestController.Awake Instance duplicate", this);
            return;
        }
        Instance = this;
    }

    void Start()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }

        // With the boss quest already done, or in the prologue, no events are wired and
        // _initialized stays false.
        if (QuestManager.Instance.completedQuests.Contains(bossQuestData.id) || Master.Instance.isPrologue)
        {
            return;
        }

        Game.Instance.onGameEvent += OnGameEvent;
        CaveSpawnManager.Instance.isBossKilled.OnValueChanged += OnBossKilled;

        _initialized = true;
        // Applies the current quest state at once instead of waiting for the first game event.
        CheckQuestState();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        _isCaveOpen.OnValueChanged += OnCaveOpenChanged;
        // OnValueChanged fires only on later changes, so the current value is applied here to hide
        // the entrance on a peer that spawns after the cave opened.
        OnCaveOpenChanged(false, _isCaveOpen.Value);
        
        isBattleActive.OnValueChanged += OnBattleActive;

        CaveSpawnManager.Instance.isBossKilled.OnValueChanged -= OnBossKilled;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _isCaveOpen.OnValueChanged -= OnCaveOpenChanged;
        isBattleActive.OnValueChanged -= OnBattleActive;

        if (!_initialized)
        {
            return;
        }

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    public void SetBattleActive(bool v)
    {
        if (_debugLog)
        {
            Debug.Log($"Cave.SetBattleActive {v}");
        }
        isBattleActive.Value = v;
    }

    private void OnCaveOpenChanged(bool prevValue, bool newValue)
    {
        caveEntrance.SetActive(!newValue);
    }

    /// <summary>
    /// Any game event re-runs the full check, whatever its type or arguments.
    /// </summary>
    private void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        CheckQuestState();
    }

    private void CheckQuestState()
    {
        var isPrevCheckOpen = GameStatus.Instance.level.Value >= levelDependant;
        var isPrevQuestFinished =
            QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        
        // An active merchant quest counts too, so StartQuest is not called again while it is
        // running.
        var isMerchantQuestFinished =
            QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) ||
            QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);

        if (isPrevCheckOpen && isPrevQuestFinished && !isMerchantQuestFinished)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id);
        }

        // Once open, the cave is never closed by this code.
        if (!_isCaveOpen.Value)
        {
            if (QuestManager.Instance.activeQuests.Contains(bossQuestData.id) ||
                QuestManager.Instance.completedQuests.Contains(bossQuestData.id))
            {
                _isCaveOpen.Value = true;
            }
        }

        if (!canSpawnBossByQuest && QuestManager.Instance.activeQuests.Contains(bossQuestData.id))
        {
            canSpawnBossByQuest = true;
        }
    }

    public List<PlayerNet> GetPlayersInBossRoom()
    {
        List<PlayerNet> playersList = new(); 
        // Uses the check sphere's world position with its unscaled radius; the Contains check
        // keeps a player with several colliders from being listed twice.
        Collider[] playersArray = Physics.OverlapSphere(playersCheckArea.transform.position, playersCheckArea.radius, playerLayerMask);
        foreach (var playerCollider in playersArray)
        {
            var player = playerCollider.transform.root.GetComponent<PlayerNet>();
            if (!playersList.Contains(player))
            {
                playersList.Add(player);
            }
        }

        return playersList;
    }

    public void EnableLeverCloseBehaviour()
    {
        bossRoomLever.SetLeverServerRpc(true, false, true);
    }
    
    public void DisableLeverCloseBehaviour()
    {
        bossRoomLever.SetLeverServerRpc(true, false, false);
    }

    void OnBattleActive(bool previousvalue, bool newvalue)
    {
        if (_debugLog)
        {
            Debug.Log($"Cave.OnBattleActive {newvalue}");
        }
        
        // Only a change to true starts polling; a change to false ends the running loop through
        // its condition.
        if (newvalue && !_isCheckMusicCoroutineActive)
        {
           _checkMusicCoroutine = StartCoroutine(CheckMusicC());
        }
    }

    void OnBossKilled(bool previousvalue, bool newvalue)
    {
        if (newvalue)
        {
            isBattleActive.Value = false;
        }

        // The statue collectible is spawned only on the server.
        if (IsServer)
        {
            CollectibleManager.Instance.Spawn(new Item(bossStatueItemData), bossStatueCollSpawnPos.position, bossStatueCollSpawnPos.rotation);
        }
    }
    
    IEnumerator CheckMusicC()
    {
        if (_debugLog)
        {
            Debug.Log("Cave.CheckMusicC start");
        }
        _isCheckMusicCoroutineActive = true;
        while (isBattleActive.Value)
        {
            // Measured to this peer's own player, so each client chooses its music independently;
            // with radius 50, a player 49.9 units away hears it.
            var distance = Vector3.Distance(_musicCenter.position, PlayerMovement.Instance.transform.position);
            var needSetMusic = distance < _battleMusicRadius;
            SetMusic(needSetMusic);
            yield return new WaitForSeconds(1);
        }
        SetMusic(false);
        yield return new WaitForSeconds(1);
        // On victory, general music stays suspended for 120 seconds while the victory sound is
        // requested.
        if (CaveSpawnManager.Instance.isBossKilled.Value)
        {
            GameMusic.Instance.SetSuspended(true);
            SoundManager.Instance.PlayServerRpc(SoundEvent.BossVictory);
            yield return new WaitForSeconds(120);
        }
        GameMusic.Instance.SetSuspended(false);
        _isCheckMusicCoroutineActive = false;

        if (_debugLog)
        {
            Debug.Log("Cave.CheckMusicC stop");
        }

    }

    public void SetMusic(bool v)
    {
        if (v == _isMusicPlaying)
        {
            return;
        }

        if (v)
        {
            // A fresh instance is created on each start; release lets FMOD free it once it has
            // stopped, while the handle is kept so it can still be stopped here.
            _musicEventInstance = RuntimeManager.CreateInstance(_musicEventReference);
            _musicEventInstance.start();
            _musicEventInstance.release();
            _isMusicPlaying = true;
        }
        else
        {
            _musicEventInstance.stop(STOP_MODE.IMMEDIATE);
            _isMusicPlaying = false;
        }

        // General game music is suspended while the boss music plays and resumed when it stops.
        GameMusic.Instance.SetSuspended(_isMusicPlaying);
    }
}

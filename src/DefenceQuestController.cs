/*
 * Runs a server-driven defence encounter of up to three waves around a set of totems, which the
 * player starts by interacting with this object while the defence quest is active. The interaction
 * RPC heals the totems and starts the Wave coroutine. Wave sets the shared wave fields that
 * SpawnTotemEnemies and SpawnEnemy then read to place enemies near the active totems. Enemy deaths
 * come back as game events in CheckQuestState, which counts the wave down and ends it. A totem
 * reaching zero hp stops the wave and resets the quest instead. Clients follow through ClientRpcs
 * and network-variable callbacks: totem glows, a progress bar, and battle music while the local
 * player is nearby.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class DefenceQuestController : NetworkBehaviour
{
    #region Variables

    bool _debugLog;
    bool _initialized;

    [SerializeField] private QuestGiver _questGiver;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData _launchQuestData;
    [SerializeField] private QuestData _defenceQuestData;
    [SerializeField] private QuestData _talkQuestData;
    /// <summary>
    /// Minimum GameStatus level before CheckQuestState may start the merchant quest.
    /// </summary>
    [SerializeField] private ushort _levelDependant = 16;

    /// <summary>
    /// Order matters: wave n uses the first n totems, both for spawning (GetRange) and for which
    /// totems lose invincibility.
    /// </summary>
    [SerializeField] private List<Vulnerable> totems;
    /// <summary>
    /// Indexed like totems; GlowTotemsClientRpc activates the first count entries of this array and
    /// of _portals.
    /// </summary>
    [SerializeField] private GameObject[] _glows;
    [SerializeField] private GameObject[] _portals;
    /// <summary>
    /// Indexed by currentWave - 1, so it needs an entry for each wave up to three.
    /// </summary>
    [SerializeField] private List<WaveEnemies> waves = new();
    /// <summary>
    /// Seconds to wait between totem batches, indexed by player count minus one, so it needs an
    /// entry for every possible player count.
    /// </summary>
    [SerializeField] private List<int> delayPerEnemyByPlayers = new();
    [SerializeField] private GameObject waveProgressContainer;
    [SerializeField] private Image waveProgressFilled;
    /// <summary>
    /// Fraction of the current wave already killed, from 0 to 1, which clients animate into
    /// waveProgressFilled.
    /// </summary>
    [SerializeField] private NetworkVariable<float> waveProgressFilledValue;

    /// <summary>
    /// True while a wave is running; each peer reacts to it by starting its battle-music check.
    /// </summary>
    [SerializeField] private NetworkVariable<bool> isBattleActive;

    /// <summary>
    /// 0 means no wave has run yet or the last one failed; otherwise 1 to 3.
    /// </summary>
    int currentWave;

    int remainingWaveEnemyCount;
    /// <summary>
    /// Distance in units that enemies spawn beyond their totem, pointing away from the centre of
    /// all totems.
    /// </summary>
    int _spawnDist = 25;
    ushort _totemHp = 300;

    /// <summary>
    /// Live enemies of the current wave; its count is compared against maxEnemySimultaneously.
    /// </summary>
    List<Vulnerable> enemies = new List<Vulnerable>();
    List<Vulnerable> waveTotems = new List<Vulnerable>();

    /// <summary>
    /// Set when a wave is cleared; InteractServerRpc only advances past waves 1 and 2 once this is
    /// true.
    /// </summary>
    bool waveDone;

    Interactive _interactive;

    Coroutine waveCoroutine;

    #region Wave

    int waveEnemyCount;
    int maxEnemyPerTotem;
    int waveSpawnedEnemyCount;

    int currentWaveTotemIndex;
    int maxEnemySimultaneously;
    int lastTotemSpawnedEnemiesCount;

    /// <summary>
    /// Spawnable ids from ManualSpawn, released when a wave ends or fails; SpawnTotemEnemies also
    /// treats its growth as proof that a spawn succeeded.
    /// </summary>
    public List<ushort> enemiesSpawned;

    #endregion

    #endregion

    #region MonoBehaviours

    private void Awake()
    {
        _debugLog = (!DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.defenceQuest));

        _interactive = GetComponent<Interactive>();

        waveProgressFilledValue = new NetworkVariable<float>(0);

        // If the defence quest is still open, restore the giver's saved state when loading a save,
        // and let the server register the giver.
        if (!QuestManager.Instance.completedQuests.Contains(_defenceQuestData.id))
        {
            if (SaveManager.Instance.isLoadingGame)
            {
                foreach (SavedQuestGiver savedQuestGiver in SaveManager.Instance.saveData.questGivers)
                {
                    if (savedQuestGiver.id == _questGiver.id)
                    {
                        if (_debugLog) Debug.Log($"HerbalistQC.Awake Loading QG with id={_questGiver.id}");
                        _questGiver.isActive.Value = savedQuestGiver.isActive;
                        _questGiver.questState.Value = savedQuestGiver.questState;
                        _questGiver.dialogState.Value = savedQuestGiver.dialogState;
                        _questGiver.lineState.Value = savedQuestGiver.lineState;
                    }
                }
            }
            if (NetworkManager.Singleton.IsServer)
            {
                QuestManager.Instance.questGivers.Add(_questGiver);
            }
        }
        else
        {
            // Otherwise, close out the talk quest if it is still active.
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }
        }

        // The list is created only on the server, because only the server spawns enemies.
        if (!NetworkManager.Singleton.IsServer) return;

        enemiesSpawned = new List<ushort>();        
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // If the quest is already done, or this is the prologue, nothing is subscribed and
        // _initialized stays false.
        if (QuestManager.Instance.completedQuests.Contains(_defenceQuestData.id) || Master.Instance.isPrologue)
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }
            return;
        }

        _interactive.onInteract += OnInteract;

        waveProgressFilledValue.OnValueChanged += OnWaveFillChanged;

        isBattleActive.OnValueChanged += OnBattleActive;

        if (IsServer)
        {
            // The server alone watches game events and totem hp, and it keeps the totems
            // invincible until a wave starts.
            Game.Instance.onGameEvent += OnGameEvent;

            foreach (Vulnerable vulnerable in totems)
            {
                vulnerable.hp.OnValueChanged += OnVulnerableHpChanged;
            }

            _initialized = true;

            foreach (Vulnerable t in totems)
            {
                t.invinsible.Value = true;
            }

            // A defence quest that is already active, for example after loading, is reset one
            // second later.
            if (QuestManager.Instance.activeQuests.Contains(_defenceQuestData.id))
            {
                StartCoroutine(DelayAfterStart());
            }


            // Runs one check with no event so the giver's active flag and the merchant-quest start
            // are applied at once.
            CheckQuestState(GameEvent.Undefined, 0, 0);
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _interactive.onInteract -= OnInteract;

        waveProgressFilledValue.OnValueChanged -= OnWaveFillChanged;

        isBattleActive.OnValueChanged -= OnBattleActive;

        // Only the server path set _initialized, so clients skip these unsubscriptions.
        if (_initialized)
        {
            Game.Instance.onGameEvent -= OnGameEvent;

            foreach (Vulnerable vulnerable in totems)
            {
                vulnerable.hp.OnValueChanged -= OnVulnerableHpChanged;
            }
        }
    }

    void OnWaveFillChanged(float prevValue, float newValue)
    {
        waveProgressFilled.DOFillAmount(newValue, 0.2f).SetEase(Ease.OutBack);
    }

    IEnumerator DelayAfterStart()
    {
        yield return new WaitForSeconds(1f);
        QuestManager.Instance.ResetActiveQuest(_defenceQuestData.id);
    }
    void OnInteract(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // Only UseDown while the defence quest is active reaches the server, and the server
        // decides whether a wave actually starts.
        if (e == Interactive.Event.UseDown && QuestManager.Instance.activeQuests.Contains(_defenceQuestData.id))
        {
            InteractServerRpc();
        }
    }

    #endregion

    #region Server

    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc()
    {
        if (_debugLog) Debug.Log($"DefenceQC.InteractServerRpc wave={currentWave}");

        // For example, quest id 7 gives event object 700.
        uint questEvent = (uint)(_defenceQuestData.id * 100);

        // From 0 the next wave is always 1; from 1 or 2 only after that wave is done. During a
        // running wave, or after wave 3, nextWave stays 0 and nothing happens.
        int nextWave = 0;
        if (currentWave == 0) nextWave = 1;
        else if (currentWave == 1 && waveDone) nextWave = 2;
        else if (currentWave == 2 && waveDone) nextWave = 3;

        if (nextWave == 0) return;

        Game.Instance.InvokeGameEvent(GameEvent.QuestEvent, questEvent, 1);

        // Totems are restored to full hp before every wave.
        foreach (Vulnerable totem in totems)
        {
            totem.hp.Value = _totemHp;
            totem.hpInit = _totemHp;
        }

        // The handle is kept so OnVulnerableHpChanged can stop this wave if a totem falls.
        waveCoroutine = StartCoroutine(Wave(nextWave));

        SoundManager.Instance.PlayServerRpc(SoundEvent.TotemsStart, transform.position);
    }

    void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        if (_initialized)
        {
            CheckQuestState(gameEvent, obj, v);
        }
    }

    void CheckQuestState(GameEvent gameEvent, uint obj, int value)
    {

        bool isLevelOk = GameStatus.Instance.level.Value >= _levelDependant;
        bool isPreviousCompleted = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        bool isMerchantStarted = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);

        if (isLevelOk && isPreviousCompleted && !isMerchantStarted)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id);
        }

        // The giver is active whenever the launch quest is active or completed.
        _questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) || QuestManager.Instance.completedQuests.Contains(_launchQuestData.id);

        if (gameEvent == GameEvent.QuestStart && obj == _defenceQuestData.id)
        {
            if (_debugLog) Debug.Log($"DefenceQC.CheckQuestState Altar is ready");
        }

        if (gameEvent == GameEvent.VulnerableDeath)
        {
            if (currentWave > 0)
            {
                // Matches the gameEventObjectType set in SpawnEnemy; for quest id 7 in wave 2 this
                // is 72. Enemies from other waves, or ones retagged to 1 after a failure, don't
                // count.
                uint vdo = (uint)(_defenceQuestData.id * 10 + currentWave);

                if (_debugLog) Debug.Log($"DefenceQC.CheckQuestState enemy killed {obj}, vdo={vdo}");

                if (obj == vdo)
                {
                    remainingWaveEnemyCount--;
                    // With 5 wave enemies and 3 remaining, prc is 0.6 and the bar fills to 0.4.
                    float prc = (float)remainingWaveEnemyCount / (float)waveEnemyCount;
                    waveProgressFilledValue.Value = 1 - prc;

                    if (remainingWaveEnemyCount <= 0)
                    {
                        GlowTotemsClientRpc(0);
                        ToggleWaveProgressBarClientRpc(false);
                        foreach (Vulnerable vulnerable in totems) vulnerable.invinsible.Value = true;
                        waveDone = true;
                        isBattleActive.Value = false;

                        if (enemiesSpawned.Count > 0)
                        {
                            foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
                            enemiesSpawned.Clear();
                        }

                        // Clearing a wave raises the quest event id * 100 + 1.
                        uint vdoBase = (uint)(_defenceQuestData.id * 100 + 1);
                        Game.Instance.InvokeGameEvent(GameEvent.QuestEvent, vdoBase, 1);

                        SoundManager.Instance.PlayServerRpc(currentWave == 3 ? SoundEvent.TotemsFinish : SoundEvent.TotemsWaveCleared, transform.position);

                        if (_debugLog) Debug.Log($"DefenceQC.CheckQuestState Wave {currentWave} cleared");
                    }

                }
            }

        }
    }

    void OnVulnerableHpChanged(ushort prv, ushort hp)
    {
        if (_debugLog) Debug.Log($"DefenceQC.OnVulnerableHpChanged hp={hp}");

        // hp is a ushort, so this only fires at exactly zero.
        if (hp <= 0)
        {
            if (_debugLog) Debug.Log($"- FAIL");

            GlowTotemsClientRpc(0);
            ToggleWaveProgressBarClientRpc(false);

            StopCoroutine(waveCoroutine);

            foreach (Vulnerable totem in totems)
            {
                totem.invinsible.Value = true;
            }

            // Resetting to 0 makes the next interaction start again at wave 1.
            currentWave = 0;

            remainingWaveEnemyCount = 0;
            isBattleActive.Value = false;

            QuestManager.Instance.ResetActiveQuest(_defenceQuestData.id);

            // Retagging to 1 stops later deaths of these enemies from counting toward a wave, and
            // clearing their chase lists drops the totem targets.
            foreach (Vulnerable enemy in enemies)
            {
                enemy.gameEventObjectType = 1;
                if (enemy.TryGetComponent(out CreatureHostile chase))
                {
                    chase.ClearChasedVulnerables();
                }
            }

            enemies.Clear();

            if (enemiesSpawned.Count > 0)
            {
                foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
                enemiesSpawned.Clear();
            }
        }
    }

    IEnumerator Wave(int wave)
    {
        ClearPreviousEnemies();

        waveDone = false;

        waveSpawnedEnemyCount = 0;
        waveProgressFilledValue.Value = 0;

        waveTotems.Clear();

        currentWave = wave;
        // One player in wave 1 gives round(4 * 1 * 0.8) = 3; two players in wave 2 give round(5 *
        // 2 * 0.8) = 8.
        waveEnemyCount = Mathf.RoundToInt((3 + currentWave * 1) * PlayerManager.Instance.players.Count * 0.8f);
        maxEnemyPerTotem = 2;
        remainingWaveEnemyCount = waveEnemyCount + 0;

        // Requires at least currentWave totems in the list.
        waveTotems = totems.GetRange(0, currentWave);
        maxEnemySimultaneously = PlayerManager.Instance.players.Count * 2;

        isBattleActive.Value = true;

        SetTotemsInvinsible();

        GlowTotemsClientRpc(currentWave);
        ToggleWaveProgressBarClientRpc(true);

        yield return new WaitForSeconds(1f);

        // With several players, every active totem first spawns a quick batch at 0.3 s spacing,
        // followed by one delay.
        if (PlayerManager.Instance.players.Count > 1)
        {
            currentWaveTotemIndex = 0;
            while (currentWaveTotemIndex < waveTotems.Count)
            {
                yield return StartCoroutine(SpawnTotemEnemies(0.3f)); //spawns batch of enemies from a totem
                currentWaveTotemIndex++;
            }
            yield return new WaitForSeconds(delayPerEnemyByPlayers[PlayerManager.Instance.players.Count - 1]);
        }

        // Cycles through the active totems, waiting after each batch, until the spawned total
        // reaches waveEnemyCount.
        while (waveSpawnedEnemyCount < waveEnemyCount)
        {
            currentWaveTotemIndex = 0;
            while (currentWaveTotemIndex < waveTotems.Count)
            {
                yield return StartCoroutine(SpawnTotemEnemies(1f)); //spawns batch of enemies from a totem

                yield return new WaitForSeconds(delayPerEnemyByPlayers[PlayerManager.Instance.players.Count - 1]);
                currentWaveTotemIndex++;
            }
        }
    }

    private IEnumerator SpawnTotemEnemies(float delayBetweenSpawn)
    {
        lastTotemSpawnedEnemiesCount = 0;
        // Random.Range with ints excludes the maximum, so this picks 1 to players + 1. It is then
        // clamped to the free slots under the simultaneous cap; with 2 players that is 1 to 3.
        int totemEnemiesCount = UnityEngine.Random.Range(1, PlayerManager.Instance.players.Count + 2);
        totemEnemiesCount = Mathf.Clamp(totemEnemiesCount, 0, maxEnemySimultaneously - enemies.Count);
        for (int k=0; k< totemEnemiesCount; k++)
        {
            // Also re-checked on each step, because deaths and other coroutines change these
            // counts between yields.
            if (remainingWaveEnemyCount <= 0 || lastTotemSpawnedEnemiesCount >= maxEnemyPerTotem || enemies.Count >= maxEnemySimultaneously)
            {
                break;
            }

            // Counts only spawns that ManualSpawn reported as successful.
            int spawnedBefore = enemiesSpawned.Count;
            SpawnEnemy();
            if (enemiesSpawned.Count > spawnedBefore)
            {
                lastTotemSpawnedEnemiesCount++;
                waveSpawnedEnemyCount++;
            }

            yield return new WaitForSeconds(delayBetweenSpawn);
        }
    }

    void SpawnEnemy()
    {
        // Wraps the index, since the refill from OnCreatureDeath can run when Wave has left the
        // index at the end of the list.
        if (currentWaveTotemIndex >= waveTotems.Count) currentWaveTotemIndex = 0;

        Vulnerable totem = waveTotems[currentWaveTotemIndex];
        Vector3 pos = GetEnemySpawnPos(totem);


        // This local list hides the enemies field, which is why the field is written as
        // this.enemies below.
        List<Spawnable.Type> enemies = waves[currentWave - 1].waveEnemiesTypes;

        if (SpawnManager.Instance.ManualSpawn(enemies[UnityEngine.Random.Range(0, enemies.Count)], pos, Quaternion.identity, out Spawnable spawned, false))
        {
            enemiesSpawned.Add(spawned.id.Value);

            if (spawned.TryGetComponent(out CreatureHostile chase))
            {
                chase.AddChasedVulnerable(totem);
                Vector3 terrainPos = SpawnManager.Instance.GetTerrainPoint(totem.transform.position);
                chase.SetSpawnPoint(terrainPos);
            }

            ushort vdo = (ushort)(_defenceQuestData.id * 10 + currentWave);
            if (spawned.TryGetComponent(out Vulnerable vulnerable))
            {
                vulnerable.onDeath += OnCreatureDeath;
                this.enemies.Add(vulnerable);

                vulnerable.gameEventObjectType = vdo;
            }

            // Pops the enemy in by scaling it from 0 to 1.
            spawned.transform.DOScale(1, 0.5f).From(0, true, false).SetEase(Ease.OutBack);

            if (_debugLog) Debug.Log($"- enemy spawned {vdo}");
        }
    }

    Vector3 GetEnemySpawnPos(Vulnerable totem)
    {
        // The spawn point lies _spawnDist outward from the totem, away from the centre of all
        // totems. With the centre at the origin and a totem at (10,0,0), it is (35,0,0) before
        // being snapped to the terrain.
        Vector3 center = Vector3.zero;
        for (int i = 0; i < totems.Count; i++) center += totems[i].transform.position;
        center /= totems.Count;

        Vector3 vector = totem.transform.position - center;
        Vector3 pos = totem.transform.position + vector.normalized * _spawnDist;


        return SpawnManager.Instance.GetTerrainPoint(pos);
    }

    /// <summary>
    /// Only the first currentWave totems can be damaged; the others stay invincible.
    /// </summary>
    void SetTotemsInvinsible()
    {
        for (int i = 0; i < totems.Count; i++)
        {
            if (i < currentWave)
            {
                totems[i].invinsible.Value = false;
            }
            else
            {
                totems[i].invinsible.Value = true;
            }
        }
    }

    /// <summary>
    /// Detaches the previous wave's enemies so their deaths no longer trigger refills.
    /// </summary>
    void ClearPreviousEnemies()
    {
        foreach (Vulnerable vulnerable in enemies)
        {
            vulnerable.onDeath -= OnCreatureDeath;
        }
        enemies.Clear();
    }

    void OnCreatureDeath(Vulnerable v)
    {
        v.onDeath -= OnCreatureDeath;
        enemies.Remove(v);

        // When every live enemy is dead and more than one wave enemy remains, a refill batch is
        // spawned at once instead of waiting for the Wave loop.
        if (enemies.Count == 0 && remainingWaveEnemyCount > 1)
        {
            StartCoroutine(SpawnTotemEnemies(1f));
        }
    }

    #endregion

    #region Client

    [ClientRpc]
    void GlowTotemsClientRpc(int count)
    {
        // A count of 0 hides every glow and portal.
        for (int i = 0; i < _glows.Length; i++)
        {
            _glows[i].SetActive(i < count);
        }

        for (int i = 0; i < _portals.Length; i++)
        {
            _portals[i].SetActive(i < count);
        }
    }

    [ClientRpc]
    void ToggleWaveProgressBarClientRpc(bool isEnabled)
    {
        if (isEnabled)
        {
            // Killing running tweens stops a pending hide tween from deactivating the container
            // after it has been shown.
            waveProgressContainer.transform.DOKill();
            waveProgressContainer.transform.DOScale(1, 0.3f).From(0, true, false).SetEase(Ease.OutBack).SetLink(waveProgressContainer);
            waveProgressContainer.SetActive(true);
        }
        else
        {
            // The container is deactivated only once the shrink tween finishes.
            waveProgressContainer.transform.DOScale(0, 0.3f).SetLink(waveProgressContainer).SetEase(Ease.InBack).OnComplete(() => { waveProgressContainer.SetActive(false); });
        }
    }

    [SerializeField] private float _battleMusicRadius = 50;

    void OnBattleActive(bool previousvalue, bool newvalue)
    {
        if (_debugLog) Debug.Log($"DefenceQC.OnBattleActive {newvalue}");

        // Only the start is handled here; the coroutine ends by itself when isBattleActive turns
        // false.
        if (newvalue)
        {
            if (!_isCheckMusicCoroutineActive)
            {
                _checkMusicCoroutine = StartCoroutine(CheckMusicC());
            }
        }
    }

    IEnumerator CheckMusicC()
    {
        if (_debugLog) Debug.Log($"DefenceQC.CheckMusicC start");

        _isCheckMusicCoroutineActive = true;
        while (isBattleActive.Value)
        {
            // Each peer measures the distance to its own local player, once per second.
            float dist = Vector3.Distance(transform.position, PlayerMovement.Instance.transform.position);
            SetMusic(dist < _battleMusicRadius);            

            yield return new WaitForSeconds(1);
        }
        // Clearing the flag lets the next battle start a new check loop.
        _isCheckMusicCoroutineActive = false;
        SetMusic(false);

        if (_debugLog) Debug.Log($"DefenceQC.CheckMusicC stop");

    }

    #endregion

    /// <summary>
    /// Enemy types for one wave; SpawnEnemy picks one of them at random for each spawn.
    /// </summary>
    [Serializable]public class WaveEnemies
    {
        [SerializeField] public List<Spawnable.Type> waveEnemiesTypes = new();
    }

    #region MUSIC

    [SerializeField] private FMODUnity.EventReference _musicEventReference;
    private bool _isMusicPlaying;
    private FMOD.Studio.EventInstance _musicEventInstance;

    Coroutine _checkMusicCoroutine;
    bool _isCheckMusicCoroutineActive;

    public void SetMusic(bool v)
    {
        if (_debugLog) Debug.Log($"DefenceQC.SetMusic {v}=={_isMusicPlaying}");

        // Repeated calls with the current state do nothing, so the once-per-second check never
        // restarts the music.
        if (v == _isMusicPlaying) return;

        if (v)
        {
            _musicEventInstance = FMODUnity.RuntimeManager.CreateInstance(_musicEventReference);
            _musicEventInstance.start();
            // Releasing right after start lets FMOD free the instance once it stops, while the
            // handle is still used to stop it.
            _musicEventInstance.release();

            _isMusicPlaying = true;
        }
        else
        {
            _musicEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _isMusicPlaying = false;
        }

        // Game music is suspended for as long as the battle music plays.
        GameMusic.Instance.SetSuspended(_isMusicPlaying);
    }

    #endregion
}

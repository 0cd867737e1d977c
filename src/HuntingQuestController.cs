/*
 * Drives the server side of a hunting quest chain: it starts the merchant quest once the level and
 * the previous quest allow it, and toggles the quest giver. It also spawns evil nests, bears and
 * wolves for the matching quest stages. Scene nests act only as layout markers, since their poses
 * are copied in the editor and the originals are removed in Awake. On the server, Start either
 * closes the talk quest for a finished chain or subscribes to game events. Each event then re-runs
 * CheckQuestState, which spawns or releases enemies once per quest stage.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using Random = UnityEngine.Random;

public class HuntingQuestController : MonoBehaviour
{
    public static HuntingQuestController Instance;
    private bool _debugLog;

    [SerializeField] private QuestGiver questGiver;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData launchQuestData;
    [SerializeField] private QuestData bearHuntQuestData;
    [SerializeField] private QuestData nestLaunchQuestData;
    [SerializeField] private QuestData finishQuestData;
    [SerializeField] private QuestData _talkQuestData;
    [SerializeField] private ushort levelDependant = 4;

    [SerializeField] private Transform[] nestEnemiesSpawnPositions;
    private bool isWolfsSpawned;
    private List<ushort> wolfsSpawned;
    private bool isBearsSpawned;
    private List<ushort> bearsSpawned;

    [SerializeField] private GameObject evilNestPrefab;
    [SerializeField] private GameObject[] evilNests;
    [SerializeField] private Vector3[] evilNestPos;
    [SerializeField] private Quaternion[] evilNestRot;

    private bool _initialized;

    // Click to prepare nest positions
    [InspectorButton("Prepare")] public bool prepare;

    /// <summary>
    /// Editor-only snapshot of the placed nests' positions and rotations, which SpawnEvilNests uses
    /// to instantiate fresh networked copies at runtime.
    /// </summary>
    private void Prepare()
    {
        evilNestPos = new Vector3[evilNests.Length];
        evilNestRot = new Quaternion[evilNests.Length];
        for (int i = 0; i < evilNests.Length; i++)
        {
            evilNestPos[i] = evilNests[i].transform.position;
            evilNestRot[i] = evilNests[i].transform.rotation;
        }
    }

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.huntQuest);
        // A second instance logs an error and skips all setup, leaving the first as Instance.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        if (_debugLog) Debug.Log("HuntingQuestController.Awake");

        // Placed nests are removed on every peer: despawned if already networked, otherwise
        // destroyed.
        foreach (var nest in evilNests)
        {
            var networkObject = nest.GetComponent<NetworkObject>();
            if (networkObject.IsSpawned) networkObject.Despawn();
            else Destroy(nest.gameObject);
        }

        // Clients stop here, so the spawn lists stay null on them; all later logic is server-only.
        if (!NetworkManager.Singleton.IsServer) return;

        if (GameStatus.Instance.level.Value >= levelDependant) questGiver.initActive = true;

        wolfsSpawned = new List<ushort>();
        bearsSpawned = new List<ushort>();
    }

    private void Start()
    {
        if (!NetworkManager.Singleton.IsServer) return;

        // Once the chain is finished, only a lingering talk quest is closed, and there is no
        // subscription, so _initialized stays false and OnDestroy skips unsubscribing.
        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id))
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }
        }
        else
        {
            Game.Instance.onGameEvent += OnGameEvent;
            // Nests spawn only when the nest quest is not active or is still on its first task,
            // and has not been completed.
            if (!QuestManager.Instance.activeQuests.Contains(nestLaunchQuestData.id) ||
                QuestManager.Instance.GetQuestTaskOrder(nestLaunchQuestData.id) == 0)
            {
                if (!QuestManager.Instance.completedQuests.Contains(nestLaunchQuestData.id)) SpawnEvilNests();
            }

            _initialized = true;
            CheckQuestState();
        }
    }

    private void OnDestroy()
    {
        if (!_initialized) return;

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void SpawnEvilNests()
    {
        // Spawns as many nests as the first task still needs; with a target of 5 and progress of
        // 2, that makes 3. A value of zero or less spawns a nest at every stored position.
        var taskValue = nestLaunchQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(nestLaunchQuestData.id, 0);
        var counter = 0;
        for (int i = 0; i < evilNestPos.Length; i++)
        {
            var nest = Instantiate(evilNestPrefab, evilNestPos[i], evilNestRot[i]).GetComponent<NetworkObject>();
            // While clients are connecting and the setting is on, spawns go through the game's
            // queue instead of happening immediately; Spawn(false) does not tie the object to
            // scene unloading.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(nest);
            }
            else
            {
                nest.Spawn(false);
            }

            counter++;
            if (taskValue > 0 && counter >= taskValue) break;
        }
    }

    private void OnGameEvent(GameEvent gameEvent, uint o, int v)
    {
        if (!_initialized) return;

        CheckQuestState();
    }

    private void CheckQuestState()
    {
        // The merchant quest starts once, when the level reaches levelDependant and the previous
        // quest is done.
        var levelSuccess = GameStatus.Instance.level.Value >= levelDependant;
        var previousQuestCompleted = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        if (levelSuccess && previousQuestCompleted)
        {
            var merchantQuestStarted = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) ||
                                       QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
            if (!merchantQuestStarted)
            {
                QuestManager.Instance.StartQuest(merchantQuestData.id, false);
            }
        }

        questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(launchQuestData.id) ||
                                    QuestManager.Instance.completedQuests.Contains(launchQuestData.id);

        // bears
        if (!isBearsSpawned && QuestManager.Instance.IsQuestOrderActive(bearHuntQuestData.id, 0))
        {
            SpawnBears();
            isBearsSpawned = true;
        }
        else if (isBearsSpawned && bearsSpawned.Count > 0 && QuestManager.Instance.IsQuestOrderComplete(bearHuntQuestData.id, 0))
        {
            foreach (var b in bearsSpawned) SpawnManager.Instance.ReleaseManuallySpawned(b);
            bearsSpawned.Clear();
        }

        // nest
        if (!isWolfsSpawned && QuestManager.Instance.IsQuestOrderActive(nestLaunchQuestData.id, 0))
        {
            SpawnWolfs();
            isWolfsSpawned = true;
        }
        else if (isWolfsSpawned && wolfsSpawned.Count > 0 && QuestManager.Instance.IsQuestOrderComplete(nestLaunchQuestData.id, 0))
        {
            foreach (var wolf in wolfsSpawned) SpawnManager.Instance.ReleaseManuallySpawned(wolf);
            wolfsSpawned.Clear();
        }
    }

    private void SpawnBears()
    {
        var taskValue = bearHuntQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(bearHuntQuestData.id, 0);
        // Adds half the remaining count, rounded up: 3 remaining gives 3 + 2 = 5 bears.
        taskValue += Mathf.CeilToInt(0.5f * taskValue);

        // Точки расположены по спирали
        // Первые ближе к центру
        // Чтобы не спавнить всех рядом друг с другом и возле порталов, вместо первых точек, берем отстоящие
        foreach (var i in Utils.GetUniqueRandomIntsFromRange(0, nestEnemiesSpawnPositions.Length / 2, taskValue))
        {
            // Shifts each index by 0 or 1, because Random.Range with int bounds excludes the upper
            // bound; if that passes the end, a random position is used instead.
            var j = i + Random.Range(0, 2); // При условии, что nestEnemiesSpawnPositions.Length >= 24
            var pos = j < nestEnemiesSpawnPositions.Length
                ? nestEnemiesSpawnPositions[j].position
                : nestEnemiesSpawnPositions[Random.Range(0, nestEnemiesSpawnPositions.Length)].position;
            var rot = Quaternion.Euler(0f, Random.Range(0, 360), 0f);
            Spawnable s;
            // Only successful manual spawns are recorded, so bearsSpawned holds just the ids that
            // can be released later.
            if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.Bear, pos, rot, out s)) bearsSpawned.Add(s.id.Value);
        }
    }

    private void SpawnWolfs()
    {
        for (var i = 0; i < nestEnemiesSpawnPositions.Length; i++)
        {
            // Half a wolf per player at each position; with 3 players (1.5), one wolf spawns and a
            // second spawns with 50% chance.
            var numToSpawn = 0.5f * PlayerManager.Instance.players.Count;
            Spawnable s;
            // The loop stops early if ManualSpawn fails, and the remaining fraction still gets its
            // chance below.
            while (numToSpawn >= 1f && SpawnManager.Instance.ManualSpawn(Spawnable.Type.Wolf, nestEnemiesSpawnPositions[i].position, Quaternion.Euler(0f, Random.Range(0, 360), 0f), out s))
            {
                numToSpawn -= 1f;
                wolfsSpawned.Add(s.id.Value);
            }

            if (numToSpawn > 0f && Random.value < numToSpawn &&
                SpawnManager.Instance.ManualSpawn(Spawnable.Type.Wolf, nestEnemiesSpawnPositions[i].position, Quaternion.Euler(0f, Random.Range(0, 360), 0f), out s))
            {
                wolfsSpawned.Add(s.id.Value);
            }
        }
    }
}

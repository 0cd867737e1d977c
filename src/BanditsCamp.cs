/*
 * Runs a bandit camp on the server. One second after the object spawns, it places an optional
 * chest, loot crates or barrels, and melee orcs at random points from the serialized position
 * lists. Loot and enemies are tracked as Vulnerable entries, which remove themselves when they
 * die. When the DayNight hour reaches spawnHour and the nearest player is farther than
 * spawnDistance, the camp stops tracking enemies that wandered off, despawns everything it still
 * tracks and spawns a fresh set. Clients do nothing here.
 */
using Unity.Netcode;
using System.Collections.Generic;
using UnityEngine;
using System;

public class BanditsCamp : NetworkBehaviour
{
    /// <summary>
    /// Enemies farther than this from the camp when the hour triggers are dropped from tracking, so
    /// the next refresh does not despawn them.
    /// </summary>
    [SerializeField] private int enemyOutCheckDistance = 45;
    [SerializeField] private int spawnDistance = 100;
    [SerializeField] private int lootItemsAmount = 4;
    [Range(0, 100)]
    [SerializeField] private int chestSpawnChance = 50;
    [SerializeField] private int maxChestItemsAmount = 5;

    public List<NetworkObject> lootPrefabs = new List<NetworkObject>();
    public List<NetworkObject> enemyPrefabs = new List<NetworkObject>();

    [SerializeField] private List<Transform> chestSpawnPositions = new List<Transform>();
    [SerializeField] private List<Transform> lootSpawnPositions = new List<Transform>();
    [SerializeField] private List<Transform> enemiesSpawnPositions = new List<Transform>();

    private List<Vulnerable> spawnedEnemies = new List<Vulnerable>();
    private List<Vulnerable> spawnedLoot = new List<Vulnerable>();
    
    private bool _debugLog = false;
    [SerializeField] private int spawnHour;

    public NetworkObject chestPrefab;

    private NetworkObject spawnedChest;

    private void Awake()
    {
        // logNothing overrides both logAll and the banditCamp flag.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.banditCamp);
    }

    public override void OnNetworkSpawn()
    {
        if (!IsServer)
        {
            return;
        }
        // The hour subscription exists only on the server. The first spawn is delayed one second
        // through Invoke, which finds SpawnCampObjects by its name.
        DayNight.Instance.hours.OnValueChanged += OnHoursChanged;
        Invoke("SpawnCampObjects", 1);
    }

    private void CheckOutOfBounds()
    {
        List<Vulnerable> toRemove = new List<Vulnerable>();

        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            Vulnerable enemy = spawnedEnemies[i];
            // If measuring throws, the distance stays 999, which is above the default
            // enemyOutCheckDistance of 45, so the entry is dropped.
            float distance = 999;
            try
            {
                distance = Vector3.Distance(transform.position, enemy.transform.position);
            }
            catch (Exception e)
            {
                Debug.Log($"BanditsCamp.CheckOutOfBounds {enemy == null}, {enemy == null || enemy.transform == null}, {transform == null}");
                Debug.LogError(e.Message);
            }
            if (distance > enemyOutCheckDistance)
            {
                toRemove.Add(enemy);
                continue;
            }
        }
        // Entries are removed after the loop, so the list is not changed while it is being
        // indexed.
        foreach (var n in toRemove)
        {
            spawnedEnemies.Remove(n);
        }
    }

    private void OnHoursChanged(byte prevValue, byte newValue)
    {
        // A refill needs both the configured hour and no player within spawnDistance.
        // CheckOutOfBounds must run before DespawnCampObjects, or far-away enemies would be
        // despawned as well.
        if (newValue == spawnHour && CanSpawnCampObjects())
        {
            CheckOutOfBounds();
            DespawnCampObjects();
            SpawnCampObjects();
        }
    }

    private void DespawnCampObjects()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            Vulnerable enemy = spawnedEnemies[i];
            // Each despawn has its own try block, so one destroyed or failing entry does not stop
            // the rest. The list is cleared afterwards in either case.
            try
            {
                if (enemy.TryGetComponent<NetworkObject>(out var no))
                {
                    no.Despawn();
                }
            }
            catch (Exception e)
            {
                Debug.Log($"BanditsCamp.DespawnCampObjects 1 {enemy == null}");
                Debug.LogError(e.Message);
            }
        }
        spawnedEnemies.Clear();
        for (int i = 0; i < spawnedLoot.Count; i++)
        {
            Vulnerable loot = spawnedLoot[i];
            try
            {
                if (loot.TryGetComponent<NetworkObject>(out var no))
                {
                    no.Despawn();
                }
            }
            catch (Exception e)
            {
                Debug.Log($"BanditsCamp.DespawnCampObjects 2 {loot == null}");
                Debug.LogError(e.Message);
            }
        }
        spawnedLoot.Clear();
        // The chest is not in the tracked lists. It is despawned only while the reference is alive
        // and still spawned.
        if (spawnedChest != null && spawnedChest.IsSpawned)
        {
            spawnedChest.Despawn();
        }
    }

    private void SpawnCampObjects()
    {
        SpawnChest();
        SpawnLoot();
        SpawnEnemies();
    }

    private bool CanSpawnCampObjects()
    {
        if (_debugLog) Debug.Log("Distance to player: " + PlayerManager.Instance.GetMinDistanceToPlayers(transform.position));
        return PlayerManager.Instance.GetMinDistanceToPlayers(transform.position) > spawnDistance;
    }

    private void SpawnChest()
    {
        // The int overload excludes its maximum, so the roll is 0–100. With chestSpawnChance 50
        // the chest appears on rolls 0–50, which is 51 of 101. A chance of 0 still spawns it on a
        // roll of 0.
        if (UnityEngine.Random.Range(0, 101) > chestSpawnChance)
        {
            return;
        }

        var spawnPosIndex = UnityEngine.Random.Range(0, chestSpawnPositions.Count);
        var pos = chestSpawnPositions[spawnPosIndex].position;
        var rot = chestSpawnPositions[spawnPosIndex].rotation;

        var chest = Instantiate(chestPrefab, pos, rot);
        spawnedChest = chest;

        var no = chest;

        // While clients are still connecting and the spawn-queue setting is on, the spawn goes to
        // Game's queue instead of happening at once.
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            Game.Instance.SpawnEnqueue(no);
        }
        else
        {
            no.Spawn();
        }

        // A prefab without a ContainerNet is despawned rather than filled.
        if (chest.TryGetComponent<ContainerNet>(out var container))
        {
            FillChestWithLoot(container);
        }
        else
        {
            chest.Despawn();
        }
    }

    private void FillChestWithLoot(ContainerNet container)
    {
        // The loop bound is a fresh Random.Range(0, maxChestItemsAmount + 1) draw on every check.
        // Filling stops at the first pass whose draw is not above i; with the default 5, each draw
        // is 0–5.
        for (int i = 0; i < UnityEngine.Random.Range(0, maxChestItemsAmount + 1); i++)
        {
            container.AddNewItem(ItemManager.Instance.GetCommonLootItem(), container.transform.position + Vector3.up);
        }
    }

    private void SpawnLoot()
    {
        for (int i = 0; i < lootItemsAmount; i++)
        {
            // Points are drawn independently, so several items can share one spawn point.
            var pointIndex = UnityEngine.Random.Range(0, lootSpawnPositions.Count);
            var pos = lootSpawnPositions[pointIndex].position;
            var rot = lootSpawnPositions[pointIndex].rotation;

            // Random.value above 0.5 gives a crate and anything else gives a barrel, which is
            // roughly even odds.
            var type = UnityEngine.Random.value > 0.5 ? Spawnable.Type.LootCrate : Spawnable.Type.LootBarrel;
            // Only spawns that succeed and carry a Vulnerable are tracked and subscribed for
            // removal on death.
            if (SpawnManager.Instance.ManualSpawn(type, pos, rot, out Spawnable spawnable))
            {
                if (spawnable.TryGetComponent<Vulnerable>(out var vulnerable))
                {
                    spawnedLoot.Add(vulnerable);
                    vulnerable.onDeath += OnLootDestroy;
                }
            }
        }
    }

    private void SpawnEnemies()
    {
        // The int maximum is exclusive, so the count runs from the player count to twice that,
        // inclusive. Three players give 3–6 orcs, and no players give none.
        var enemiesCount = UnityEngine.Random.Range(PlayerManager.Instance.players.Count, PlayerManager.Instance.players.Count * 2 + 1);
        for (int i = 0; i < enemiesCount; i++)
        {
            var pointIndex = UnityEngine.Random.Range(0, enemiesSpawnPositions.Count);
            var pos = enemiesSpawnPositions[pointIndex].position;
            var rot = enemiesSpawnPositions[pointIndex].rotation;

            if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.OrcMelee, pos, rot, out Spawnable spawnable))
            {
                if (spawnable.TryGetComponent<Vulnerable>(out var vulnerable))
                {
                    spawnedEnemies.Add(vulnerable);
                    vulnerable.onDeath += OnEnemyDeath;
                }
            }
        }
    }

    private void OnLootDestroy(Vulnerable vulnerable)
    {
        // The handler unsubscribes first, so each entry is handled once. An entry already cleared
        // from the list is ignored.
        vulnerable.onDeath -= OnLootDestroy;
        if (spawnedLoot.Contains(vulnerable))
        {
            spawnedLoot.Remove(vulnerable);
        }
    }

    private void OnEnemyDeath(Vulnerable vulnerable)
    {
        // A dead enemy leaves the list, so DespawnCampObjects does not try to despawn it later.
        vulnerable.onDeath -= OnEnemyDeath;
        if (spawnedEnemies.Contains(vulnerable))
        {
            spawnedEnemies.Remove(vulnerable);
        }
    }
}

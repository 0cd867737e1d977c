using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Server-side night event that spawns enemies and sends them walking to a point in the tavern.
/// </summary>
public class TavernEnemyRaidEvent : NetworkBehaviour
{
    public static TavernEnemyRaidEvent Instance;

    [Header("Event period")]
    [SerializeField] private int eventHour = 1; // from
    [SerializeField] private int eventPerDay = 2; // every _ days
    [SerializeField] private int endHour = 5; // raiders left then go back to the spawn manager

    [SerializeField] private float endPointRandomness = 2f;

    [SerializeField] private Transform walkToTarget;
    [SerializeField] private List<Transform> spawnPoints = new List<Transform>();

    [Header("Enemies")]
    [SerializeField] private int enemiesPerPlayer = 1;
    [SerializeField] private List<Spawnable.Type> enemyTypes = new List<Spawnable.Type>();
    // Raiders on the third day of each seven-day week.
    [SerializeField] private List<Spawnable.Type> wednesdayEnemyTypes = new List<Spawnable.Type>();

    private readonly List<ushort> _enemiesSpawned = new List<ushort>();

    private void Awake()
    {
        Instance = this;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (!IsServer)
        {
            return;
        }

        DayNight.Instance.hours.OnValueChanged += OnHoursChanged;
    }

    private void OnHoursChanged(byte prevValue, byte newValue)
    {
        // Same period rule as the animals raid: eventHour on days divisible by eventPerDay.
        if (newValue == eventHour && DayNight.Instance.day.Value % eventPerDay == 0)
        {
            StartRaidEvent(DayNight.Instance.day.Value % 7 == 3);
        }
        else if (newValue == endHour)
        {
            ReleaseEnemies();
        }
    }

    public void StartRaidEvent(bool isWednesday = false)
    {
        if (!IsServer)
        {
            return;
        }

        var types = isWednesday && wednesdayEnemyTypes.Count > 0 ? wednesdayEnemyTypes : enemyTypes;
        if (types.Count == 0 || spawnPoints.Count == 0)
        {
            return;
        }

        int count = PlayerManager.Instance.players.Count * enemiesPerPlayer;
        for (int i = 0; i < count; i++)
        {
            var spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Count)];
            var type = types[Random.Range(0, types.Count)];

            if (SpawnManager.Instance.ManualSpawn(type, spawnPoint.position, spawnPoint.rotation, out Spawnable spawnable))
            {
                _enemiesSpawned.Add(spawnable.id.Value);

                if (spawnable.TryGetComponent(out CreatureBase creature))
                {
                    StartCoroutine(ForceRaidInTavern(creature));
                }
            }
        }
    }

    private IEnumerator ForceRaidInTavern(CreatureBase creature)
    {
        // A creature drops state changes until its Start has run, the frame after it is spawned.
        yield return null;

        // Each enemy gets its own random offset of up to endPointRandomness on x and z, snapped to
        // terrain height; it stays around there after a chase.
        var targetOffset = new Vector3(Random.Range(-endPointRandomness, endPointRandomness), 0, Random.Range(-endPointRandomness, endPointRandomness));
        var newTarget = SpawnManager.Instance.GetTerrainPoint(walkToTarget.position + targetOffset);

        creature.SetSpawnPoint(newTarget);
        creature.WalkToSpecificPoint(newTarget);
    }

    private void ReleaseEnemies()
    {
        foreach (var enemyId in _enemiesSpawned)
        {
            SpawnManager.Instance.ReleaseManuallySpawned(enemyId);
        }
        _enemiesSpawned.Clear();
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        // DayNight may already be destroyed during shutdown, so unsubscribing is skipped then.
        if (!IsServer || DayNight.Instance == null)
        {
            return;
        }

        DayNight.Instance.hours.OnValueChanged -= OnHoursChanged;
        ReleaseEnemies();
    }

    public void DebugRaidEvent(bool isWednesday)
    {
        if (!IsServer)
        {
            return;
        }

        StartRaidEvent(isWednesday);
    }
}

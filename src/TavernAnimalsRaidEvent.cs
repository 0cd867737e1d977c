/*
 * Sends paddock animals walking into the tavern on a schedule that only the server tracks. The
 * server listens to the synced hour. When the hour changes to eventHour on a day number divisible
 * by eventPerDay, StartRaidEvent takes the first paddock animal. It takes every animal when asked,
 * as DebugRaidEvent does. Each chosen animal gets its own randomized target near walkToTarget.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class TavernAnimalsRaidEvent : NetworkBehaviour
{
    public static TavernAnimalsRaidEvent Instance;

    [Header("Event period")]
    [SerializeField] private int eventHour = 1; // from
    [SerializeField] private int eventPerDay = 2; // every _ days
    
    /// <summary>
    /// Half-width of the square on x and z around walkToTarget in which each animal's end point is
    /// picked.
    /// </summary>
    [SerializeField] private float endPointRandomness = 2f;

    [SerializeField] private Transform walkToTarget;
    [SerializeField] private Paddock paddock;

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
        // Triggers only when the hour changes into eventHour. With hour 1 and every 2 days, day 4
        // triggers and day 3 does not.
        if (newValue == eventHour && DayNight.Instance.day.Value % eventPerDay == 0)
        {
            StartRaidEvent();
        }
    }

    public void StartRaidEvent(bool allAnimals = false)
    {
        if (!IsServer)
        {
            return;
        }
        
        var creaturesList = new List<CreaturePaddockAnimal>();
        var paddockAnimals = paddock.GetPaddockAnimals();
        
        // An empty paddock ends the event with nothing to move.
        if (paddockAnimals.Count == 0)
        {
            return;
        }
        
        if (allAnimals)
        {
            creaturesList.AddRange(paddockAnimals);
        }
        else
        {
            creaturesList.Add(paddockAnimals[0]);
        }
        
        ForceRaidInTavern(creaturesList);
    }

    private void ForceRaidInTavern(List<CreaturePaddockAnimal> creaturesList)
    {
        for (var i = creaturesList.Count - 1; i >= 0; i--)
        {
            var targetOffset = new Vector3(Random.Range(-endPointRandomness, endPointRandomness), 0, Random.Range(-endPointRandomness, endPointRandomness));
            // The offset point is passed through GetTerrainPoint, and the animal's link is enabled
            // before the walk starts.
            var newTarget = SpawnManager.Instance.GetTerrainPoint(walkToTarget.position + targetOffset);
            
            creaturesList[i].EnableLink();
            creaturesList[i].WalkToSpecificPoint(newTarget);
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        
        // Skips unsubscribing on clients, which never subscribed, and when DayNight.Instance is
        // already gone.
        if (!IsServer || DayNight.Instance == null)
        {
            return;
        }
        
        DayNight.Instance.hours.OnValueChanged -= OnHoursChanged;
    }

    public void DebugRaidEvent()
    {
        if (!IsServer)
        {
            return;
        }
        
        StartRaidEvent(true);
    }
}

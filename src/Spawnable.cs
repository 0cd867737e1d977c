/*
 * Identifies a spawned networked object by kind and synced id and reports its removal to
 * SpawnManager. The server removes any instance that falls below y = -100. Every peer also
 * notifies SpawnManager when the object despawns, and the two calls pass different flags.
 */
using UnityEngine;
using Unity.Netcode;
using System;
using Random = UnityEngine.Random;

public class Spawnable : NetworkBehaviour
{
    /* 0 - 9 group of creatures
     * 10 - 19 creatures faction special group
     * 
     * 50 - 59 group of collectibles
     * 
     * 100 - Composition of consumables and collectibles
    */
    public enum Type
    {
        None = 0,

        Boar = 1,
        Wolf = 2,
        Bear = 3,

        Hornet = 10,
        Turtle = 11,
        Crab = 12,
        Toad = 13,
        RangedHornet = 14,
        Rabbit = 15,

        PoisonedWolf = 22,
        PoisonedBear = 23,
        OrcMelee = 24,
        UnarmedZombie = 25,
        Spider = 26,
        RangedSpider = 27,
        ZombieHound = 28,
        Ghoul = 29,

        LootCrate = 50,
        LootBarrel = 51,
        Scull = 52,
        Mask = 53,

        MushroomAmanita = 100,
        MushroomAzure = 101,
        MushroomEmerald = 102,
        MushroomWhite = 103,

        Corn = 104
    }

    public Type type;
    /// <summary>
    /// This is the key passed to SpawnManager.RemoveById on both the fall-out and despawn paths.
    /// </summary>
    public NetworkVariable<ushort> id;

    public NetworkObject networkObject;

    private void Awake()
    {
        // A NetworkObject assigned in the inspector takes priority; otherwise one on this
        // GameObject is used, and then one on a parent.
        if (networkObject == null)
        {
            if (!TryGetComponent(out networkObject))
            {
                networkObject = GetComponentInParent<NetworkObject>();
            }
        }
        if (networkObject == null)
        {
            Debug.LogError($"Spawnable.Awake NetworkObject is not assigned");
        }
    }


    private void FixedUpdate()
    {
        if (IsServer)
        {
            if (transform.position.y < -100f)
            {
                SpawnManager.Instance.RemoveById(id.Value, true);
            }
        }
    }


    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        SpawnManager.Instance.RemoveById(id.Value, false);
    }
}

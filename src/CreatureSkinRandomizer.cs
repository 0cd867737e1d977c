/*
 * Gives each configured mesh a randomly chosen material and keeps that choice the same on every
 * peer. At spawn the server fills a synced list with one material index per mesh entry. Each
 * change event swaps the matching renderer's material, and clients replay the already-synced
 * values themselves on spawn.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class CreatureSkinRandomizer : NetworkBehaviour
{
    public List<AnimalSkin> creatureMeshes = new List<AnimalSkin>();
    
    public NetworkList<ushort> skinIndexes;

    private void Awake()
    {
        // The NetworkList is created in Awake so that it exists before the object spawns and
        // starts syncing.
        skinIndexes = new NetworkList<ushort>();
    }

    

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        skinIndexes.OnListChanged += OnSkinIndexChanged;
        if (IsServer)
        {
            for (int i = 0; i < creatureMeshes.Count; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so with 3 materials the
                // index is 0, 1 or 2.
                ushort skinIndex = (ushort)Random.Range(0, creatureMeshes[i].materials.Count);
                skinIndexes.Add(skinIndex);
            }
        }
        
        // Clients do not get the list changed event for the initial values
        if (!IsServer)
        {
            for (int i = 0; i < creatureMeshes.Count; i++)
            {
                NetworkListEvent<ushort> e = new NetworkListEvent<ushort>(){Index = i, Value = skinIndexes[i]};
                OnSkinIndexChanged(e);
            }
        }
    }


    private void OnSkinIndexChanged(NetworkListEvent<ushort> changeEvent)
    {
        // The index-th mesh wears its skinIndex-th material.
        AnimalSkin skin = creatureMeshes[changeEvent.Index];
        skin.meshRenderer.material = skin.materials[changeEvent.Value];
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        skinIndexes.OnListChanged -= OnSkinIndexChanged;
    }


    [System.Serializable]
    public class AnimalSkin
    {
        public SkinnedMeshRenderer meshRenderer;
        public List<Material> materials = new List<Material>();
    }
}

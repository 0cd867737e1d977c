/*
 * Lets a player pick up a world item. Releasing use on the object asks the server to put one unit
 * of the configured item into the sender's container, despawn the object and raise an ItemTake
 * game event.
 */
using Unity.Netcode;
using UnityEngine;

public class SpawnableCollectible : NetworkBehaviour
{
    [SerializeField]
    private ItemData itemData;

    private Interactive _interactive;
    private void Awake()
    {
        _interactive = GetComponent<Interactive>();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        _interactive.onInteract += Interact;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        _interactive.onInteract -= Interact;
    }


    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseUp)
        {
            TakeCollectibleServerRpc();
        }
    }


    /// <summary>
    /// RequireOwnership is off, so any client, not just the owner, can call this; the taker is
    /// identified by the sender id in the RPC params.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TakeCollectibleServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong id = serverRpcParams.Receive.SenderClientId; // OwnerClientId is for object owner

        // If the sender has no container, nothing is given and the object stays spawned.
        if (!ContainerManager.Instance.GetPlayerContainer(id, out ContainerNet container))
        {
            Debug.Log($"SpawnableColectible.TakeCollectibleServerRpc GetPlayerContainer clientId={id}");
            return;   
        }

        Item item = new Item(itemData);
        item.amount = 1;

        container.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(id), false);

        GetComponent<NetworkObject>().Despawn();

        Game.Instance.InvokeGameEvent(GameEvent.ItemTake, 1u, 1);
    }
}

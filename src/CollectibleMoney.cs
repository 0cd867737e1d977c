/*
 * Makes a pickup that, on UseDown, asks the server to add moneyCount to GameStatus and then
 * despawns the network object. The interaction title and prompt are set up in Awake.
 */
using Unity.Netcode;
using UnityEngine;

public class CollectibleMoney : NetworkBehaviour
{
    public Interactive interactive;

    [SerializeField] private ulong moneyCount = 100;

	private NetworkObject _networkObject;
	
    private void Awake()
    {
        _networkObject = GetComponent<NetworkObject>();
		interactive = GetComponent<Interactive>();

        interactive.onInteract += Interact;
		// With the default amount, the title reads "100 gold".
		interactive.ObjectTitle = $"{moneyCount} gold";
        interactive.SetInteractParams(Interactive.Event.UseDown, true, "Pickup", 0);
    }

    public override void OnNetworkDespawn()
    {
		base.OnNetworkDespawn();

        interactive.onInteract -= Interact;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
	{
	    if (e == Interactive.Event.UseDown)
            PickupServerRpc();
	}
	
	[ServerRpc(RequireOwnership = false)]
    private void PickupServerRpc()
    {
        GameStatus.Instance.AddMoney(moneyCount);
        Despawn();
	}

    public void Despawn()
    {
        _networkObject.Despawn();
    }
}

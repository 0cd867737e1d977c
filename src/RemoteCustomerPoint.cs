using Unity.Netcode;
using UnityEngine;

public class RemoteCustomerPoint : NetworkBehaviour
{
    public NetworkVariable<bool> isBusy = new NetworkVariable<bool>(false);

    /// <summary>
    /// Resets the variable's value after spawn on the server; it
    /// starts false.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer) isBusy.Value = false;
    }
}

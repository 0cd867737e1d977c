using Unity.Netcode;
using UnityEngine;

public class RemoteCustomerPoint : NetworkBehaviour
{
    public NetworkVariable<bool> isBusy;

    /// <summary>
    /// Replaces the variable after spawn, so only the value from this assignment onward is seen; it
    /// starts false.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        isBusy = new NetworkVariable<bool>(false);
    }
}

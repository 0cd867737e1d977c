/*
 * Keeps a networked busy flag for a dish spawn point, which any client can ask the server to
 * clear.
 */
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class DishSpawnPoint : NetworkBehaviour
{
    public NetworkVariable<bool> isBusy = new(false);

    [ServerRpc(RequireOwnership = false)]
    public void MakeSpawnPointFreeServerRpc() => isBusy.Value = false;
}

/*
 * Spawns projectiles by type from a prefab table and mirrors them across the network.
 * LaunchProjectile makes a local master copy with the local client id, then a server RPC relays
 * the launch to all clients. Every client but the sender makes a non-master copy tagged with the
 * sender's id. Homing projectiles are instead created once, given their target, and spawned as
 * network objects.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Netcode;

public partial class CDEManager : NetworkBehaviour
{
    public static CDEManager Instance;
    private bool _debugLog;
    public ProjectileBase[] projectilePrefabs;
    Dictionary<ProjectileBase.Type, ProjectileBase> _projectilePrefabs;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.cdeManager);
        if (_debugLog) Debug.Log($"CDEManager.Awake");

        // A second instance only logs an error; it does not register itself or build the table.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
        }
        else
        {
            Instance = this;
            _projectilePrefabs = new Dictionary<ProjectileBase.Type, ProjectileBase>();
            // Maps each prefab by its type; two prefabs with the same type make Dictionary.Add
            // throw.
            foreach (var prefab in projectilePrefabs)
            {
                _projectilePrefabs.Add(prefab.type, prefab);
            }
        }
    }

    public void LaunchProjectile(ProjectileBase.Type type, Vector3 pos, Quaternion rot)
    {
        // A type missing from the table makes the dictionary lookup throw.
        var p = Instantiate(_projectilePrefabs[type], pos, rot);
        p.clientOwnerId = NetworkManager.Singleton.LocalClientId;
        p.master = true;
        LaunchProjectileServerRpc(type, pos, rot);
    }

    /// <summary>
    /// Any client may call this; the sender id comes from the RPC params, not from the caller's
    /// arguments.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void LaunchProjectileServerRpc(ProjectileBase.Type type, Vector3 pos, Quaternion rot, ServerRpcParams serverRpcParams = default)
    {
        LaunchProjectileClientRpc(type, pos, rot, serverRpcParams.Receive.SenderClientId);
    }

    [ClientRpc]
    private void LaunchProjectileClientRpc(ProjectileBase.Type type, Vector3 pos, Quaternion rot, ulong clientOwnerId)
    {
        // The sender already has its master copy; the others get a copy that only shows the flight.
        if (NetworkManager.Singleton.LocalClientId == clientOwnerId)
            return;

        if (_debugLog) Debug.Log($"CDEManager.LaunchProjectileClientRpc {type}, {pos}, owner={clientOwnerId}");
        var p = Instantiate(_projectilePrefabs[type], pos, rot);
        // Copies on other clients keep the sender's id but are not marked master.
        p.clientOwnerId = clientOwnerId;
    }

    public void LaunchHomingProjectile(ProjectileBase.Type type, Vector3 pos, Quaternion rot, Transform target, Vector3 offset)
    {
        var p = Instantiate(_projectilePrefabs[type], pos, rot);
        p.clientOwnerId = NetworkManager.Singleton.LocalClientId;
        p.master = true;
        p.target = target;
        p.offset = offset;
        // Spawned as a network object rather than relayed by RPC like LaunchProjectile.
        p.GetComponent<NetworkObject>().Spawn();
    }
}

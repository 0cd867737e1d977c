/*
 * Lets the server shake the cameras of players near a point. It collects the client IDs of players
 * within a radius and sends a client RPC addressed only to them. Each of those clients then runs
 * the local camera shake.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class ShakeManager : NetworkBehaviour
{
    public static ShakeManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void InvokeShake(Vector3 shakeInvokerPos, float shakeDistance = 20f)
    {
        if (!IsServer)
        {
            return;
        }

        var playerIdsToShake = new List<ulong>();

        foreach (var p in PlayerManager.Instance.players)
        {
            // The radius is inclusive: with the default, a player exactly 20 units away still
            // shakes.
            if (Vector3.Distance(p.Value.transform.position, shakeInvokerPos) <= shakeDistance)
            {
                playerIdsToShake.Add(p.Key);
            }
        }

        var c = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = playerIdsToShake
            }
        };

        ShakeNearPlayersClientRpc(c);
    }

    [ClientRpc]
    public void ShakeNearPlayersClientRpc(ClientRpcParams clientRpcParams = default)
    {
        if (NetworkManager is not { IsListening: true })
        {
            return;
        }
        
        PlayerCamera.Instance.DoShake();
    }
}

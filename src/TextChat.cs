using System;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Text chat: a line sent to the server goes out to every peer with the sender's name.
/// </summary>
public class TextChat : NetworkBehaviour
{
    public static TextChat Instance;

    public Action<string, string> onMessage; // playerName, text

    private bool _debugLog;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.textChat);
        Instance = this;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SendMessageServerRpc(string text, ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (_debugLog) Debug.Log($"TextChat.SendMessageServerRpc clientId={clientId}, text={text}");

        string playerName = PlayerManager.Instance.players[clientId].nickname.Value.ToString();
        MessageClientRpc(playerName, text);
    }

    [ClientRpc]
    private void MessageClientRpc(string playerName, string text)
    {
        onMessage?.Invoke(playerName, text);
    }
}

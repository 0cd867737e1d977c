/*
 * Presents itself as one Netcode transport but forwards every call to one of several serialized
 * transports, chosen by index. Awake selects the first one, and SetTransport changes which one
 * later calls reach.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class TransportSwitcher : NetworkTransport
{
    [SerializeField]
    NetworkTransport[] _networkTransports;
    NetworkTransport _currentTransport;
    int _currentTransportIndex;

    void Awake()
    {
        SetTransport(0);
    }

    public void SetTransport(int nt)
    {
        // An index at or past the array length is ignored and the previous choice stays; with two
        // transports, SetTransport(2) changes nothing.
        if (nt >= _networkTransports.Length)
        {
            return;
        }

        _currentTransportIndex = nt;
        _currentTransport = _networkTransports[nt];
    }

    public override ulong ServerClientId => _currentTransport.ServerClientId;

    public override void Send(ulong clientId, ArraySegment<byte> payload, NetworkDelivery networkDelivery)
    {
        _currentTransport.Send(clientId, payload, networkDelivery);
    }

    public override NetworkEvent PollEvent(out ulong clientId, out ArraySegment<byte> payload, out float receiveTime)
    {
        return _currentTransport.PollEvent(out clientId, out payload, out receiveTime);
    }

    public override bool StartClient()
    {
        return _currentTransport.StartClient();
    }

    public override bool StartServer()
    {
        return _currentTransport.StartServer();
    }

    public override void DisconnectRemoteClient(ulong clientId)
    {
        _currentTransport.DisconnectRemoteClient(clientId);
    }

    public override void DisconnectLocalClient()
    {
        _currentTransport.DisconnectLocalClient();
    }

    public override ulong GetCurrentRtt(ulong clientId)
    {
        return _currentTransport.GetCurrentRtt(clientId);
    }

    public override void Shutdown()
    {
        _currentTransport.Shutdown();
    }

    /// <summary>
    /// Only the transport selected at call time is initialized here.
    /// </summary>
    public override void Initialize(NetworkManager networkManager = null)
    {
        _currentTransport.Initialize(networkManager);
    }
}

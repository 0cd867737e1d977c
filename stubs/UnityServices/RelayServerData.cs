// Stand-in for Unity Transport's relay server data, the part made from a relay allocation: the
// endpoint of the asked connection type and the allocation's keys (see stubs/Netcode/RelayServerData.cs).
using System;
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport.Relay {
    public partial struct RelayServerData {
        public string Host;
        public ushort Port;
        public byte[] AllocationId;
        public byte[] ConnectionData;
        public byte[] HostConnectionData;
        public byte[] HMACKey;
        public bool IsSecure;
        public bool IsWebSocket;

        // The host's own connection data stands for the host's.
        public RelayServerData(Allocation allocation, string connectionType)
            : this(allocation, allocation.ConnectionData, connectionType) { }

        public RelayServerData(JoinAllocation allocation, string connectionType)
            : this(allocation, allocation.HostConnectionData, connectionType) { }

        RelayServerData(Allocation allocation, byte[] hostConnectionData, string connectionType) {
            var endpoint = allocation.ServerEndpoints.Find(e => e.ConnectionType == connectionType)
                ?? throw new ArgumentException($"No relay server endpoint for connection type {connectionType}");
            Host = endpoint.Host;
            Port = (ushort)endpoint.Port;
            AllocationId = allocation.AllocationIdBytes;
            ConnectionData = allocation.ConnectionData;
            HostConnectionData = hostConnectionData;
            HMACKey = allocation.Key;
            IsSecure = endpoint.Secure;
            IsWebSocket = connectionType == "ws" || connectionType == "wss";
        }
    }
}

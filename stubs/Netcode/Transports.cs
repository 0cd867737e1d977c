// Stand-in for Unity.Netcode's transports: NetworkTransport, Unity Transport (Unity.Netcode.Transports.UTP)
// and the Facepunch (Steam) transport. No wire: they keep their settings, and starting always succeeds;
// the NetworkManager plays out what follows in this one process.
using System;
using Unity.Networking.Transport.Relay;

namespace Unity.Netcode {
    public enum NetworkEvent { Data, Connect, Disconnect, TransportFailure, Nothing }

    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public abstract class NetworkTransport : UnityEngine.MonoBehaviour {
        public abstract ulong ServerClientId { get; }
        public abstract void Send(ulong clientId, ArraySegment<byte> payload, NetworkDelivery networkDelivery);
        public abstract NetworkEvent PollEvent(out ulong clientId, out ArraySegment<byte> payload, out float receiveTime);
        public abstract bool StartClient();
        public abstract bool StartServer();
        public abstract void DisconnectRemoteClient(ulong clientId);
        public abstract void DisconnectLocalClient();
        public abstract ulong GetCurrentRtt(ulong clientId);
        public abstract void Shutdown();
        public abstract void Initialize(NetworkManager networkManager = null);
    }
}

namespace Unity.Netcode.Transports.UTP {
    public class UnityTransport : NetworkTransport {
        [Serializable]
        public struct ConnectionAddressData {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        // The relay allocation the transport would connect through: kept, not used (no wire).
        RelayServerData m_RelayServerData;

        public void SetRelayServerData(RelayServerData serverData) => m_RelayServerData = serverData;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };

        public override ulong ServerClientId => 0;
        public override void Send(ulong clientId, ArraySegment<byte> payload, NetworkDelivery networkDelivery) { }
        public override NetworkEvent PollEvent(out ulong clientId, out ArraySegment<byte> payload, out float receiveTime) {
            clientId = 0; payload = default; receiveTime = UnityEngine.Time.realtimeSinceStartup;
            return NetworkEvent.Nothing;
        }
        public override bool StartClient() => true;
        public override bool StartServer() => true;
        public override void DisconnectRemoteClient(ulong clientId) { }
        public override void DisconnectLocalClient() { }
        public override ulong GetCurrentRtt(ulong clientId) => 0;
        public override void Shutdown() { }
        public override void Initialize(NetworkManager networkManager = null) { }
    }
}

namespace Netcode.Transports.Facepunch {
    public class FacepunchTransport : Unity.Netcode.NetworkTransport {
        public ulong targetSteamId;

        public override ulong ServerClientId => 0;
        public override void Send(ulong clientId, ArraySegment<byte> payload, Unity.Netcode.NetworkDelivery networkDelivery) { }
        public override Unity.Netcode.NetworkEvent PollEvent(out ulong clientId, out ArraySegment<byte> payload, out float receiveTime) {
            clientId = 0; payload = default; receiveTime = UnityEngine.Time.realtimeSinceStartup;
            return Unity.Netcode.NetworkEvent.Nothing;
        }
        public override bool StartClient() => true;
        public override bool StartServer() => true;
        public override void DisconnectRemoteClient(ulong clientId) { }
        public override void DisconnectLocalClient() { }
        public override ulong GetCurrentRtt(ulong clientId) => 0;
        public override void Shutdown() { }
        public override void Initialize(Unity.Netcode.NetworkManager networkManager = null) { }
    }
}

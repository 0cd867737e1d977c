// Stand-in for Unity.Netcode's transports: NetworkTransport, Unity Transport (Unity.Netcode.Transports.UTP)
// and the Facepunch (Steam) transport, which starts the Steam client. No wire: they keep their settings, and starting succeeds (a UTP client needs an address);
// the NetworkManager plays out what follows in this one process.
using System;
using Unity.Networking.Transport.Relay;

namespace Unity.Netcode {
    public enum NetworkEvent { Data, Connect, Disconnect, TransportFailure, Nothing }

    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    /// <summary>A transport with no wire: the members a transport implements, as no-ops that succeed.</summary>
    public abstract class NetworkTransport : UnityEngine.MonoBehaviour {
        public virtual ulong ServerClientId => 0;
        public virtual void Send(ulong clientId, ArraySegment<byte> payload, NetworkDelivery networkDelivery) { }
        public virtual NetworkEvent PollEvent(out ulong clientId, out ArraySegment<byte> payload, out float receiveTime) {
            clientId = 0; payload = default; receiveTime = UnityEngine.Time.realtimeSinceStartup;
            return NetworkEvent.Nothing;
        }
        public virtual bool StartClient() => true;
        public virtual bool StartServer() => true;
        public virtual void DisconnectRemoteClient(ulong clientId) { }
        public virtual void DisconnectLocalClient() { }
        public virtual ulong GetCurrentRtt(ulong clientId) => 0;
        public virtual void Shutdown() { }
        public virtual void Initialize(NetworkManager networkManager = null) { }
    }
}

namespace Unity.Netcode.Transports.UTP {
    public class UnityTransport : NetworkTransport {
        [Serializable]
        public struct ConnectionAddressData {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        // The relay allocation the transport would connect through: kept, not used (no wire).
        RelayServerData m_RelayServerData;

        public void SetRelayServerData(RelayServerData serverData) => m_RelayServerData = serverData;

        // No address is no endpoint: the client does not start, as the library refuses an invalid endpoint.
        public override bool StartClient() => !string.IsNullOrEmpty(ConnectionData.Address);
    }
}

namespace Netcode.Transports.Facepunch {
    /// <summary>Starts the Steam client under its app id as it wakes, runs its callbacks each frame, and shuts it down
    /// when destroyed, as the library's transport does.</summary>
    public class FacepunchTransport : Unity.Netcode.NetworkTransport {
        [UnityEngine.SerializeField] uint steamAppId = 480;
        public ulong targetSteamId;

        void Awake() {
            try {
                Steamworks.SteamClient.Init(steamAppId, false);
            } catch (Exception e) {
                UnityEngine.Debug.LogError($"[FacepunchTransport] - Caught an exeption during initialization of Steam client: {e}");
            }
        }

        void Update() => Steamworks.SteamClient.RunCallbacks();

        void OnDestroy() => Steamworks.SteamClient.Shutdown();
    }
}

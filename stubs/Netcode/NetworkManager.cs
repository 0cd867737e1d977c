// Stand-in for Unity.Netcode's NetworkManager: one process is the host (server and local client 0). No wire:
// connection approval, connected clients, spawning, scene loads and shutdown happen here as the library does
// them on the host. A client started here finds no host and fails on the next frame. Tests may connect
// further clients in-process (ConnectTestClient / DisconnectTestClient).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode {
    [Serializable]
    public class NetworkConfig {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
        public bool ConnectionApproval;
        public byte[] ConnectionData = new byte[0];
    }

    public class NetworkClient {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    /// <summary>
    /// Empty here; the library's NetworkPrefabsList holds the network prefab entries that may be
    /// spawned.
    /// </summary>
    public class NetworkPrefabsList : ScriptableObject { }

    public class NetworkManager : MonoBehaviour {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public struct ConnectionApprovalRequest {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        public class ConnectionApprovalResponse {
            public bool Approved;
            public bool CreatePlayerObject;
            public Vector3? Position;
            public Quaternion? Rotation;
            public bool Pending;
            public string Reason;
        }

        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        Action<ConnectionApprovalRequest, ConnectionApprovalResponse> approvalCallback;

        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback {
            get => approvalCallback;
            set {
                if (value != null && value.GetInvocationList().Length > 1)
                    throw new InvalidOperationException($"Only one {nameof(ConnectionApprovalCallback)} can be registered at a time.");
                approvalCallback = value;
            }
        }

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool ShutdownInProgress { get; private set; }

        public NetworkClient LocalClient { get; private set; } = new NetworkClient();
        public ulong LocalClientId => LocalClient.ClientId;

        public NetworkSpawnManager SpawnManager { get; private set; }
        public NetworkSceneManager SceneManager { get; private set; }

        internal readonly Dictionary<ulong, NetworkClient> connectedClients = new Dictionary<ulong, NetworkClient>();
        readonly List<ulong> connectedClientIds = new List<ulong>();
        ulong nextClientId = 1;
        int connectingSince = -1;

        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients =>
            IsServer ? connectedClients : throw new NotServerException($"{nameof(ConnectedClients)} should only be accessed on server.");

        public IReadOnlyList<ulong> ConnectedClientsIds =>
            IsServer ? connectedClientIds : throw new NotServerException($"{nameof(ConnectedClientsIds)} should only be accessed on server.");

        void Awake() {
            Engine.onUpdate += NetworkUpdate;
            Engine.onLateUpdate += NetworkPostLateUpdate;
        }

        void OnEnable() {
            if (Singleton == null) Singleton = this;
            if (transform.parent == null) DontDestroyOnLoad(gameObject);
        }

        void OnDestroy() {
            Engine.onUpdate -= NetworkUpdate;
            Engine.onLateUpdate -= NetworkPostLateUpdate;
            if (IsListening) ShutdownInternal();
            if (Singleton == this) Singleton = null;
        }

        // ---- start ----

        public bool StartHost() => StartServerSide(true);

        public bool StartServer() => StartServerSide(false);

        bool StartServerSide(bool host) {
            if (!CanStart(host ? "Host" : "Server") || !NetworkConfig.NetworkTransport.StartServer()) return false;
            Begin(true, host);
            if (host) {
                var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = NetworkConfig.PlayerPrefab != null };
                if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null) {
                    response = new ConnectionApprovalResponse();
                    ConnectionApprovalCallback(new ConnectionApprovalRequest { Payload = NetworkConfig.ConnectionData, ClientNetworkId = ServerClientId }, response);
                    if (!response.Approved) Debug.LogWarning("You cannot decline the host connection. The connection was automatically approved.");
                }
                AddClient(ServerClientId, response);
            }
            SpawnManager.SpawnSceneObjects(null);
            OnServerStarted?.Invoke();
            if (host) OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        /// <summary>Starts a client; no host answers in this process, so the connection fails on the next frame.</summary>
        public bool StartClient() {
            if (!CanStart("Client") || !NetworkConfig.NetworkTransport.StartClient()) return false;
            Begin(false, true);
            connectingSince = Time.frameCount;
            return true;
        }

        bool CanStart(string what) {
            if (IsServer || IsClient) {
                Debug.LogWarning($"Cannot start {what} while an instance is already running");
                return false;
            }
            if (NetworkConfig.NetworkTransport == null) {
                Debug.LogError("No transport has been selected!");
                return false;
            }
            NetworkConfig.NetworkTransport.Initialize(this);
            return true;
        }

        void Begin(bool server, bool client) {
            IsServer = server;
            IsClient = client;
            IsListening = true;
            // A started client keeps id 0 here, whereas the library's client takes the id the
            // server assigns it when it connects.
            LocalClient = new NetworkClient { ClientId = ServerClientId };
            SpawnManager = new NetworkSpawnManager(this);
            SceneManager = new NetworkSceneManager(this);
            nextClientId = 1;
        }

        void AddClient(ulong clientId, ConnectionApprovalResponse response) {
            var client = clientId == LocalClientId ? LocalClient : new NetworkClient { ClientId = clientId };
            connectedClients[clientId] = client;
            connectedClientIds.Add(clientId);
            if (!response.CreatePlayerObject || NetworkConfig.PlayerPrefab == null) return;
            var player = Instantiate(NetworkConfig.PlayerPrefab, response.Position ?? Vector3.zero, response.Rotation ?? Quaternion.identity);
            player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
        }

        // ---- clients ----

        /// <summary>For tests: a further client connects with this payload. Runs the approval; if approved, the
        /// client is added to ConnectedClients, gets its player object if asked and OnClientConnectedCallback is
        /// raised. Returns the new client's id (a refused one is not in ConnectedClients).</summary>
        public ulong ConnectTestClient(byte[] payload) {
            if (!IsServer || !IsListening) throw new NotServerException("Start a host or server before connecting a test client");
            ulong clientId = nextClientId++;
            var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = NetworkConfig.PlayerPrefab != null };
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null) {
                response = new ConnectionApprovalResponse();
                ConnectionApprovalCallback(new ConnectionApprovalRequest { Payload = payload, ClientNetworkId = clientId }, response);
            }
            if (!response.Approved) return clientId;
            AddClient(clientId, response);
            OnClientConnectedCallback?.Invoke(clientId);
            return clientId;
        }

        /// <summary>For tests: a connected client leaves (as when its connection drops).</summary>
        public void DisconnectTestClient(ulong clientId) => RemoveClient(clientId);

        public void DisconnectClient(ulong clientId) {
            if (!IsServer) throw new NotServerException("Only server can disconnect remote clients. Please use `Shutdown()` instead.");
            if (clientId == ServerClientId) {
                Debug.LogWarning("Disconnecting the local server-host client is not allowed. Use NetworkManager.Shutdown instead.");
                return;
            }
            RemoveClient(clientId);
        }

        /// <summary>The client's player object and the objects it owns are despawned and destroyed, then the callback is raised.</summary>
        void RemoveClient(ulong clientId) {
            if (!connectedClients.ContainsKey(clientId) || clientId == ServerClientId) return;
            // Every object the leaving client owns is destroyed here, whereas the library keeps
            // those marked DontDestroyWithOwner and gives their ownership back to the server.
            foreach (var obj in SpawnManager.SpawnedObjects.Values.Where(o => o.OwnerClientId == clientId).ToList())
                SpawnManager.DespawnObject(obj, true);
            connectedClients.Remove(clientId);
            connectedClientIds.Remove(clientId);
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        // ---- shutdown ----

        /// <summary>Shuts down at the end of the frame, as the library does.</summary>
        public void Shutdown(bool discardMessageQueue = false) {
            // discardMessageQueue is ignored because nothing is queued here; the library sends the
            // pending messages before shutting down unless it is true.
            if (IsServer || IsClient) ShutdownInProgress = true;
        }

        void NetworkUpdate() {
            if (connectingSince < 0 || Time.frameCount <= connectingSince) return;
            connectingSince = -1;
            Debug.LogWarning("Failed to connect to server.");
            OnClientDisconnectCallback?.Invoke(LocalClientId);
            Shutdown(true);
        }

        // After every script's LateUpdate, as the library's post-late-update stage.
        void NetworkPostLateUpdate() {
            if (ShutdownInProgress) ShutdownInternal();
        }

        void ShutdownInternal() {
            ShutdownInProgress = true;
            connectingSince = -1;
            SpawnManager?.DespawnAll();
            NetworkConfig.NetworkTransport?.Shutdown();
            connectedClients.Clear();
            connectedClientIds.Clear();
            IsServer = IsClient = IsListening = false;
            ShutdownInProgress = false;
            SpawnManager = null;
            SceneManager = null;
        }
    }

    public class NetworkSpawnManager {
        readonly NetworkManager manager;
        ulong nextObjectId = 1;

        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();

        internal NetworkSpawnManager(NetworkManager manager) { this.manager = manager; }

        internal void SpawnObject(NetworkObject obj, ulong ownerClientId, bool playerObject, bool sceneObject, bool destroyWithScene) {
            if (obj.IsSpawned) throw new SpawnStateException("Object is already spawned");
            obj.networkManager = manager;
            obj.NetworkObjectId = nextObjectId++;
            obj.OwnerClientId = ownerClientId;
            obj.IsPlayerObject = playerObject;
            obj.IsSceneObject = sceneObject;
            obj.DestroyWithScene = sceneObject || destroyWithScene;
            obj.IsSpawned = true;
            SpawnedObjects[obj.NetworkObjectId] = obj;
            if (playerObject) manager.connectedClients[ownerClientId].PlayerObject = obj;
            obj.InvokeBehaviourNetworkSpawn();
        }

        internal void DespawnObject(NetworkObject obj, bool destroy) {
            if (!SpawnedObjects.Remove(obj.NetworkObjectId)) return;
            // Spawned NetworkObjects parented under this one go back to the root rather than with it.
            if (!manager.ShutdownInProgress)
                foreach (var child in obj.GetComponentsInChildren<NetworkObject>(true))
                    if (child != obj && child.IsSpawned && child.transform.parent.GetComponentInParent<NetworkObject>(true) == obj)
                        child.transform.SetParent(null, true);
            obj.InvokeBehaviourNetworkDespawn();
            obj.IsSpawned = false;
            if (obj.IsPlayerObject && manager.connectedClients.TryGetValue(obj.OwnerClientId, out var client) && client.PlayerObject == obj)
                client.PlayerObject = null;
            if (destroy && obj.gameObject != null) UnityEngine.Object.Destroy(obj.gameObject);
        }

        /// <summary>Spawns the active, never spawned NetworkObjects of a scene (of every loaded scene when null).</summary>
        internal void SpawnSceneObjects(Scene? scene) {
            foreach (var obj in UnityEngine.Object.FindObjectsOfType<NetworkObject>())
                if (obj.IsSceneObject == null && !obj.IsSpawned && (scene == null || obj.gameObject.scene == scene.Value))
                    SpawnObject(obj, NetworkManager.ServerClientId, false, true, true);
        }

        /// <summary>Shutdown: in-scene objects are despawned (and may be spawned again), the others destroyed.</summary>
        internal void DespawnAll() {
            foreach (var obj in SpawnedObjects.Values.ToList()) {
                bool sceneObject = obj.IsSceneObject == true;
                DespawnObject(obj, !sceneObject);
                if (sceneObject) obj.IsSceneObject = null;
            }
        }
    }

    public class NetworkSceneManager {
        readonly NetworkManager manager;

        internal NetworkSceneManager(NetworkManager manager) { this.manager = manager; }

        /// <summary>Loads a scene for everyone; once it is loaded its NetworkObjects are spawned. Objects spawned
        /// without destroyWithScene are kept across a single-mode load, as the library keeps them.</summary>
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) {
            // Returns nothing here, whereas the library's LoadScene returns a
            // SceneEventProgressStatus.
            if (!manager.IsServer) {
                Debug.LogWarning("Only the server can start a scene event!");
                return;
            }
            if (loadSceneMode == LoadSceneMode.Single)
                foreach (var obj in manager.SpawnManager.SpawnedObjects.Values.ToList()) {
                    if (obj.IsSceneObject == true) continue;
                    if (obj.DestroyWithScene) obj.Despawn();
                    else if (obj.transform.parent == null) UnityEngine.Object.DontDestroyOnLoad(obj.gameObject);
                }
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) => {
                if (scene.name != sceneName) return;
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= loaded;
                if (manager != null && manager.IsListening && manager.IsServer && manager.SpawnManager != null)
                    manager.SpawnManager.SpawnSceneObjects(scene);
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += loaded;
            // The engine loads the scene directly and there are no clients to bring along; the
            // library runs the load asynchronously as a scene event that the connected clients
            // follow.
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
        }
    }
}

/*
 * Runs one persistent Unity Netcode session over UnityTransport, acting either as host or as
 * client, and keeps each player's avatar data in shared tables on Master. Awake keeps a single
 * instance alive across scene loads, Start hooks the NetworkManager callbacks once, and OnDestroy
 * removes them. Before StartClient, a client packs its avatar into NetworkConfig.ConnectionData as
 * a name-length byte, the ASCII name, a body byte and item ids. The host's OnConnectionApproval
 * reads that layout back into Master's dictionaries, while the host enters itself under id 0
 * directly. Disconnect shuts the session down and returns to the main menu unless the application
 * is quitting.
 */
using System.IO;
using System.Text;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UipManager : MonoBehaviour
{
    public int maxMembers = 4;

    public string gameName = "MyTavern";

    public enum State
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static UipManager Instance;

    /// <summary>
    /// logNothing wins over the other flags: with logNothing true this stays false even when logAll
    /// is true.
    /// </summary>
    private bool _debugLog = false;

    /// <summary>
    /// Guards Start against subscribing twice and lets OnDestroy skip unsubscribing when Start
    /// never ran.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Fetched only on the surviving instance; StartHost and StartClient write the port and address
    /// into its ConnectionData before starting.
    /// </summary>
    private UnityTransport _unityTransport;

    public bool isFriendsOnly = false;

    /// <summary>
    /// Connecting when a start begins, Connected on the connect callback, Disconnected only when a
    /// non-host client loses its own or the server's connection.
    /// </summary>
    public State state { get; private set; }

    public void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            _unityTransport = GetComponent<UnityTransport>();
        }
        else if (Instance != this)
        {
            // Only the first instance handles network callbacks.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (_initialized)
        {
            return;
        }

        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
        NetworkManager.Singleton.ConnectionApprovalCallback += OnConnectionApproval;

        _initialized = true;

        // Makes sure a name exists before it is packed into connection data or stored for the
        // host.
        AppSettingsManager.Instance.UpdNameIfEmpty("Player");

        // Begin at main menu, from editor
        if (SceneManager.GetActiveScene().name != Master.Instance.mainMenuSceneName)
        {
            // Entering play mode in any other scene is sent to the main menu first.
            Master.Instance.LoadMenu();
        }
    }

    private void OnDestroy()
    {
        // Do nothing
        if (NetworkManager.Singleton == null || !_initialized)
        {
            return;
        }

        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
        NetworkManager.Singleton.ConnectionApprovalCallback -= OnConnectionApproval;
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }

    public void Disconnect()
    {
        if (NetworkManager.Singleton == null)
        {
            return;
        }

        if (NetworkManager.Singleton.IsHost)
        {
            // Walks from the end so indices stay valid if disconnecting removes entries; the local
            // host client is skipped because Shutdown ends it.
            for (int i = NetworkManager.Singleton.ConnectedClientsIds.Count - 1; i >= 0; i--)
            {
                ulong cid = NetworkManager.Singleton.ConnectedClientsIds[i];
                if (cid != NetworkManager.Singleton.LocalClientId)
                {
                    NetworkManager.Singleton.DisconnectClient(cid);
                }
            }
        }

        NetworkManager.Singleton.Shutdown();

        // While quitting, loading a scene is skipped.
        if (!Master.Instance.isApplicationQuitting)
        {
            SceneManager.LoadScene(Master.Instance.mainMenuSceneName);
        }
    }

    public void StartHost(bool fo = false)
    {
        if (_debugLog)
        {
            Debug.Log("NetManager.StartHost Begin");
        }

        isFriendsOnly = fo;

        // A positive setting overrides the transport port; zero or a negative value keeps the port
        // already set on the component.
        if (AppSettingsManager.Instance.appSettings.system.ipPort > 0 &&
            AppSettingsManager.Instance.appSettings.system.ipPort != _unityTransport.ConnectionData.Port)
        {
            _unityTransport.ConnectionData.Port = AppSettingsManager.Instance.appSettings.system.ipPort;
        }

        state = State.Connecting;
        if (NetworkManager.Singleton.StartHost())
        {
            MainMenu.Instance.SetLoad("Loading...");

            // Clears every per-client table from a previous session, then adds the host under id
            // 0, because approval returns early for id 0.
            Master.Instance.ClearConnectingClients();
            Master.Instance.clientNames.Clear();
            Master.Instance.clientBodies.Clear();
            Master.Instance.clientSkins.Clear();
            Master.Instance.clientPlatformIds.Clear();

            Master.Instance.clientNames.Add(0, AppSettingsManager.Instance.appSettings.avatar.name);
            Master.Instance.clientBodies.Add(0, AppSettingsManager.Instance.appSettings.avatar.body);
            Master.Instance.clientSkins.Add(0, AppSettingsManager.Instance.appSettings.avatar.itemIds);

            // Loads through the network scene manager so connected clients follow into the game
            // scene.
            NetworkManager.Singleton.SceneManager.LoadScene(Master.Instance.gameSceneName, LoadSceneMode.Single);

            if (_debugLog)
            {
                Debug.Log(string.Format("- {0}, {1}, {2}",
                    Master.Instance.clientNames[0],
                    Master.Instance.clientBodies[0],
                    ByteArrayToString(Master.Instance.clientSkins[0])));
            }
        }

        if (_debugLog)
        {
            Debug.Log("NetManager.StartHost End");
        }
    }

    public void StartClient(string hostIP = "127.0.0.1")
    {
        if (_debugLog)
        {
            Debug.Log("NetManager.StartClient Begin");
        }

        // Defaults to loopback, which joins a host on the same machine.
        _unityTransport.ConnectionData.Address = hostIP;

        if (AppSettingsManager.Instance.appSettings.system.ipPort > 0 &&
            AppSettingsManager.Instance.appSettings.system.ipPort != _unityTransport.ConnectionData.Port)
        {
            _unityTransport.ConnectionData.Port = AppSettingsManager.Instance.appSettings.system.ipPort;
        }

        state = State.Connecting;

        // Pre-add this client's data so it's ready at OnConnectionApproval,
        // due to asynchronous full state sync
        MemoryStream ms = new MemoryStream();
        // For name "Ann" the payload begins 3, 'A', 'n', 'n', then the body byte, then the item
        // bytes.
        byte[] nameBytes = Encoding.ASCII.GetBytes(AppSettingsManager.Instance.appSettings.avatar.name);
        ms.WriteByte((byte)nameBytes.Length);
        ms.Write(nameBytes);
        ms.WriteByte(AppSettingsManager.Instance.appSettings.avatar.body);

        // Approval copies exactly 21 bytes from here on.
        ms.Write(AppSettingsManager.Instance.appSettings.avatar.itemIds);
        NetworkManager.Singleton.NetworkConfig.ConnectionData = ms.ToArray();

        // True only means connecting began; success or failure arrives later through the connect
        // and disconnect callbacks.
        if (!NetworkManager.Singleton.StartClient())
        {
            MainMenu.Instance.SetError("Connection failed");
            Debug.LogError("UtpManager.StartClient ERROR");
        }

        if (_debugLog)
        {
            Debug.Log("NetManager.StartClient End");
        }
    }

    private void OnClientConnected(ulong clientId)
    {
        if (_debugLog)
        {
            Debug.Log(string.Format("NetManager.OnClientConnected clientId={0}", clientId));
        }
        state = State.Connected;
    }

    private void OnClientDisconnect(ulong clientId)
    {
        if (_debugLog)
        {
            Debug.Log(string.Format("NetManager.OnClientDisconnect clientId={0}, state={1}",
                clientId,
                Master.Instance.state));
        }

        // The host ignores these; a client reacts only to id 0 (the server) or its own id.
        if (!NetworkManager.Singleton.IsHost)
        {
            if (clientId == 0 || clientId == NetworkManager.Singleton.LocalClient.ClientId)
            {
                state = State.Disconnected;
                // A join that failed from the menu shows its error there; LoadMenu does nothing in it.
                if (Master.Instance.state == Master.State.MainMenu) MainMenu.Instance.SetError("Connection failed");
                Master.Instance.LoadMenu();
                return;
            }
        }
    }

    /// <summary>
    /// Approves by default and rejects only a payload too short for its declared name plus body and
    /// 21 item bytes.
    /// </summary>
    private void OnConnectionApproval(NetworkManager.ConnectionApprovalRequest req,
        NetworkManager.ConnectionApprovalResponse res)
    {
        if (_debugLog)
        {
            Debug.Log(string.Format("NetManager.OnConnectionApproval client={0}, data={1}",
                req.ClientNetworkId,
                ByteArrayToString(req.Payload)));
        }

        res.Approved = true;
        res.Pending = false;

        // The host's own request is approved without a payload.
        if (req.ClientNetworkId == 0)
        {
            return; // Server is already added in code
        }

        byte[] payload = req.Payload;
        // With a name length of 3 the payload needs at least 3 + 2 + 21 = 26 bytes: one length
        // byte, three name bytes, one body byte and 21 items.
        if (payload == null || payload.Length < 1 || payload.Length < payload[0] + 2 + 21)
        {
            res.Approved = false;
            return;
        }

        // Registered before the avatar tables are filled for this id.
        Master.Instance.AddConnectingClientId(req.ClientNetworkId);

        // Add client names, body and skins

        string name = Encoding.ASCII.GetString(req.Payload, 1, req.Payload[0]);
        // Dictionary.Add throws if this id is already a key, so each id must arrive once per
        // session.
        Master.Instance.clientNames.Add(req.ClientNetworkId, name);

        // The body byte sits right after the name, at index length + 1.
        byte body = req.Payload[req.Payload[0] + 1];
        Master.Instance.clientBodies.Add(req.ClientNetworkId, body);

        // Copied into a fresh array so the stored skin does not share the payload buffer.
        byte[] items = new byte[21];
        System.Array.Copy(req.Payload, req.Payload[0] + 2, items, 0, 21);
        Master.Instance.clientSkins.Add(req.ClientNetworkId, items);

        // Every approved remote client gets platform id 0.
        Master.Instance.clientPlatformIds.Add(req.ClientNetworkId, 0);

        Debug.Log(string.Format("- pid={0}, username={1}, body={2}, skin={3}", 0, name, body, items));
    }

    private void OnServerStarted()
    {
        if (_debugLog)
        {
            Debug.Log("NetManager.OnServerStarted");
        }
    }

    /// <summary>
    /// Formats as "byte[] { 1, 2, }" for input {1, 2}, keeping a trailing comma; a null array
    /// throws in foreach.
    /// </summary>
    public string ByteArrayToString(byte[] bytes)
    {
        var builder = new StringBuilder("byte[] { ");
        foreach (byte b in bytes)
        {
            builder.Append(b + ", ");
        }

        builder.Append("}");
        return builder.ToString();
    }
}

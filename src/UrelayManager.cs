/*
 * Connects players through Unity Gaming Services. Start hooks NetworkManager events and calls
 * Auth, which initializes services under the avatar name as profile and signs in anonymously. To
 * host, StartHost runs CreateRelay, which allocates a relay, starts a Netcode host and loads the
 * game scene, and OnServerStarted then publishes the relay join code in a new lobby. To join, a
 * lobby is joined by code or id, its stored code is passed to JoinRelay, and the avatar payload
 * sent there is parsed by OnConnectionApproval into Master's per-client dictionaries. While a
 * lobby is held, FixedUpdate sends heartbeats.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport.Relay;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Authentication;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;

public class UrelayManager : MonoBehaviour
{
    public static UrelayManager Instance;

    private bool _debugLog;
    private bool _initialized;
    /// <summary>
    /// Transport component on the same GameObject; it receives the relay server data before a host
    /// or client starts.
    /// </summary>
    private UnityTransport _unityTransport;

    public enum State
    {
        Disconnected,
        Connecting,
        Connected,
    }

    /// <summary>
    /// Set to Connecting when a relay is created or joined, to Connected once the server starts or
    /// a client connects, and to Disconnected only when a client loses the server or itself.
    /// </summary>
    public State state { get; private set; }

    /// <summary>
    /// Invoked with the query response after each successful RefreshLobbiesAsync.
    /// </summary>
    public Action<QueryResponse> onLobbyQuery;

    public Action<bool> onAuth;

    public string playerId;
    public Lobby lobby;

    /// <summary>
    /// _hasLobby drives the heartbeat in FixedUpdate; _isLobbyHost decides whether leaving deletes
    /// the lobby or only removes this player.
    /// </summary>
    private bool _hasLobby = false;
    private bool _isLobbyHost = false;
    private float _hostLobbyHeartbeat = 0f;
    /// <summary>
    /// Seconds between lobby heartbeat pings.
    /// </summary>
    private float _hostLobbyHeartbeatMax = 15f;
    /// <summary>
    /// Set by CreateRelay and read by OnServerStarted to make the created lobby private.
    /// </summary>
    public bool isFriendsOnly = false;

    /// <summary>
    /// Join code of the hosted relay allocation, stored in the lobby data by CreateLobby.
    /// </summary>
    private string _hostRelayCode;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);
        // The first instance persists across scenes; any later copy destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            _unityTransport = GetComponent<UnityTransport>();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        Master.Instance.netTransportType = Master.NetTransportType.Urelay;
    }

    private async void Start()
    {
        // Skips setup once authentication has completed on this instance.
        if (_initialized)
        {
            return;
        }

        // Callbacks are hooked before sign-in so connection events are caught from the start;
        // OnDestroy removes them.
        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
        NetworkManager.Singleton.ConnectionApprovalCallback += OnConnectionApproval;

        // The default name is applied before Auth, which reads it synchronously for the profile.
        AppSettingsManager.Instance.UpdNameIfEmpty("Player");
        Auth();
    }

    private void OnDestroy()
    {
        if (NetworkManager.Singleton == null || !_initialized)
        {
            return;
        }

        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
        NetworkManager.Singleton.ConnectionApprovalCallback -= OnConnectionApproval;

        AuthenticationService.Instance.SignedIn -= OnSignedIn;
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }

    private void FixedUpdate()
    {
        if (_hasLobby)
        {
            HandleLobbyHertbeat();
        }
    }

    private async void HandleLobbyHertbeat()
    {
        // Accumulates fixed timesteps; with the 15 s limit and a 0.02 s step, a ping goes out
        // every 750 steps.
        _hostLobbyHeartbeat += Time.fixedDeltaTime;
        if (_hostLobbyHeartbeat >= _hostLobbyHeartbeatMax)
        {
            // The timer resets before the await, so later steps don't send again while this ping
            // is still pending.
            _hostLobbyHeartbeat = 0f;
            try
            {
                await LobbyService.Instance.SendHeartbeatPingAsync(lobby.Id);
            }
            catch (LobbyServiceException e)
            {
                Debug.Log($"UrelayManager.HandleLobbyHertbeat {e.Reason}, {e.Message}");
            }

        }
    }

    public void Disconnect()
    {
        if (NetworkManager.Singleton == null) return;
        if (_debugLog) Debug.Log($"UrelayManager.Disconnect");

        // LeaveLoby is async void and not awaited: its flags clear at once, but its lobby request
        // may still be running while the network shuts down.
        LeaveLoby(_isLobbyHost);

        if (NetworkManager.Singleton.IsHost)
        {
            // Walks from the end, so indexes not yet visited stay in place if DisconnectClient
            // removes entries as it goes; the host's own id is skipped.
            for (int i = NetworkManager.Singleton.ConnectedClientsIds.Count - 1; i >= 0; i--)
            {
                var clientId = NetworkManager.Singleton.ConnectedClientsIds[i];
                if (clientId != NetworkManager.Singleton.LocalClientId)
                {
                    NetworkManager.Singleton.DisconnectClient(clientId);
                }
            }
        }
        NetworkManager.Singleton.Shutdown();
        // No menu scene is loaded while Master reports the application is quitting.
        if (!Master.Instance.isApplicationQuitting)
        {
            SceneManager.LoadScene(Master.Instance.mainMenuSceneName);
        }
    }

    public async void Auth()
    {
        if (_debugLog) Debug.Log($"UrelayManager.Auth");
        try
        {
            InitializationOptions initializationOptions = new InitializationOptions();
            // The profile is the avatar name at this moment; a later rename does not change it
            // until Auth runs again.
            initializationOptions.SetProfile(AppSettingsManager.Instance.appSettings.avatar.name);

            await UnityServices.InitializeAsync(initializationOptions);

            // Subscribing before the sign-in call lets OnSignedIn record playerId from this
            // sign-in.
            AuthenticationService.Instance.SignedIn += OnSignedIn;

            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            // Set only after sign-in succeeds; Start and OnDestroy both check it.
            _initialized = true;

            // Any scene other than the main menu is sent back to it once signed in.
            if (SceneManager.GetActiveScene().name != Master.Instance.mainMenuSceneName)
            {
                Master.Instance.LoadMenu();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("UrelayManager.Auth " + e.Message);
        }
    }

    private void OnSignedIn()
    {
        if (_debugLog) Debug.Log($"UrelayManager.OnSignedIn PlayerId={AuthenticationService.Instance.PlayerId}");
        playerId = AuthenticationService.Instance.PlayerId;
    }

    private async void CreateLobby(string lobbyName, bool fo = false)
    {
        if (_debugLog) Debug.Log($"UrelayManager.CreateLobby lobbyName={lobbyName}, private={fo}");
        try
        {
            // The relay code is visible to lobby members only, so a client reads it after joining.
            CreateLobbyOptions options = new CreateLobbyOptions
            {
                IsPrivate = fo,
                Player = new Player(id: AuthenticationService.Instance.PlayerId),
                Data = new()
                {
                    {"relayJoinCode", new DataObject(DataObject.VisibilityOptions.Member, _hostRelayCode)}
                }
            };

            // Four lobby slots match the relay allocation of three connections plus the host.
            lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, 4, options);

            _isLobbyHost = true;
            _hasLobby = true;
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"UrelayManager.CreateLobby {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    public async void RefreshLobbiesAsync()
    {
        if (_debugLog) Debug.Log("UrelayManager.RefreshLobbiesAsync");
        try
        {
            // Asks for up to 20 lobbies with at least one free slot, sorted by creation time in
            // descending order.
            QueryLobbiesOptions queryOptions = new QueryLobbiesOptions
            {
                Count = 20,
                    Filters = new()
                    {
                        new QueryFilter(QueryFilter.FieldOptions.AvailableSlots, "0", QueryFilter.OpOptions.GT)
                    },
                    Order = new()
                    {
                        new QueryOrder(false, QueryOrder.FieldOptions.Created)
                    }
            };

            var response = await Lobbies.Instance.QueryLobbiesAsync(queryOptions);

            onLobbyQuery?.Invoke(response);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"UrelayManager.RefreshLobbiesAsync {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    public async void JoinLobbyByCode(string lobbyCode)
    {
        if (_debugLog) Debug.Log($"UrelayManager.JoinLobbyByCode lobbyCode={lobbyCode}");
        try
        {
            JoinLobbyByCodeOptions options = new JoinLobbyByCodeOptions
            {
                Player = new Unity.Services.Lobbies.Models.Player(id: AuthenticationService.Instance.PlayerId)
            };

            lobby = await Lobbies.Instance.JoinLobbyByCodeAsync(lobbyCode, options);
            // Lobby state is marked only when a non-empty relay code exists, and the relay is then
            // joined with it.
            if (lobby.Data.ContainsKey("relayJoinCode") && lobby.Data["relayJoinCode"].Value != "")
            {
                _hasLobby = true;
                JoinRelay(lobby.Data["relayJoinCode"].Value);
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"UrelayManager.JoinLobby {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    public async void JoinLobbyById(string lobbyId)
    {
        if (_debugLog) Debug.Log($"UrelayManager.JoinLobbyById id={lobbyId}");
        try
        {
            JoinLobbyByIdOptions  options = new JoinLobbyByIdOptions
            {
                Player = new Unity.Services.Lobbies.Models.Player(id: AuthenticationService.Instance.PlayerId)
            };

            lobby = await Lobbies.Instance.JoinLobbyByIdAsync(lobbyId, options);

            // Here the lobby is marked before the relay code is checked.
            _hasLobby = true;
            if (lobby.Data.ContainsKey("relayJoinCode") && lobby.Data["relayJoinCode"].Value != "")
            {
                JoinRelay(lobby.Data["relayJoinCode"].Value);
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"UrelayManager.JoinLobby {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    private async void LeaveLoby(bool isHost = false)
    {
        if (_debugLog) Debug.Log($"UrelayManager.LeaveLoby isHost={isHost}");
        
        // Flags clear before the await, which stops heartbeats on the next FixedUpdate even if the
        // request fails.
        _isLobbyHost = false;
        _hasLobby = false;
        try
        {
            // The host deletes the lobby for everyone; a client only removes its own player id.
            if (isHost)
            {
                await LobbyService.Instance.DeleteLobbyAsync(lobby.Id);
                return;
            }
            await LobbyService.Instance.RemovePlayerAsync(lobby.Id, playerId);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"UrelayManager.LeaveLoby {e.Reason}, {e.Message}");
        }
    }

    private async void CreateRelay(bool fo = false)
    {
        if (_debugLog) Debug.Log($"NetManager.CreateRelay private={fo}");
        try
        {
            isFriendsOnly = fo;
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(3);
            // The join code is fetched before StartHost, so OnServerStarted can put it into the
            // lobby.
            _hostRelayCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            if (_debugLog) Debug.Log($"- relayCode={_hostRelayCode}");

            // Host and client both use the dtls connection type for the relay server data.
            var relayServerData = new RelayServerData(allocation, "dtls");
            _unityTransport.SetRelayServerData(relayServerData);

            state = State.Connecting;

            if (NetworkManager.Singleton.StartHost())
            {
                MainMenu.Instance.SetLoad("Loading...");
                // Per-client dictionaries are emptied and the host's avatar is added under client
                // id 0, the id whose payload OnConnectionApproval does not parse.
                Master.Instance.ClearConnectingClients();

                Master.Instance.clientNames.Clear();
                Master.Instance.clientBodies.Clear();
                Master.Instance.clientSkins.Clear();
                Master.Instance.clientPlatformIds.Clear();

                Master.Instance.clientNames.Add(0, AppSettingsManager.Instance.appSettings.avatar.name);
                Master.Instance.clientBodies.Add(0, AppSettingsManager.Instance.appSettings.avatar.body);
                Master.Instance.clientSkins.Add(0, AppSettingsManager.Instance.appSettings.avatar.itemIds);

                // The game scene loads through Netcode's scene manager so connected clients follow
                // it.
                NetworkManager.Singleton.SceneManager.LoadScene(Master.Instance.gameSceneName, LoadSceneMode.Single);

                if (_debugLog) Debug.Log($"- {Master.Instance.clientNames[0]}, {Master.Instance.clientBodies[0]}, {ByteArrayToString(Master.Instance.clientSkins[0])}");
            }
            else
            {
                MainMenu.Instance.SetError("Connection failed");
                Debug.LogError("UrelayManager.CreateRelay ERROR");
            }
        }
        catch (RelayServiceException e)
        {
            Debug.LogError($"UrelayManager.CreateRelay {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    private async void JoinRelay(string joinCode)
    {
        if (_debugLog) Debug.Log($"UrelayManager.JoinRelay joinCode={joinCode}");
        try
        {
            state = State.Connecting;

            JoinAllocation joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            var relayServerData = new RelayServerData(joinAllocation, "dtls");
            _unityTransport.SetRelayServerData(relayServerData);

            // Payload layout: one byte of name length, the ASCII name, one body byte, then
            // itemIds; OnConnectionApproval reads it back in the same order.
            MemoryStream stream = new MemoryStream();

            byte[] nameBytes = Encoding.ASCII.GetBytes(AppSettingsManager.Instance.appSettings.avatar.name);
            stream.WriteByte((byte)nameBytes.Length);
            stream.Write(nameBytes);
            
            stream.WriteByte(AppSettingsManager.Instance.appSettings.avatar.body);
            
            // The host reads exactly 21 bytes after the body byte, so itemIds must hold at least
            // 21 entries for the join to be approved.
            stream.Write(AppSettingsManager.Instance.appSettings.avatar.itemIds);

            NetworkManager.Singleton.NetworkConfig.ConnectionData = stream.ToArray();

            // False here is a local start failure; a refused approval shows up later through the
            // disconnect callback.
            if (!NetworkManager.Singleton.StartClient())
            {
                MainMenu.Instance.SetError("Connection failed");
                Debug.LogError("UrelayManager.JoinRelay ERROR");
            }
        }
        catch (RelayServiceException e)
        {
            Debug.LogError($"UrelayManager.JoinRelay {e.Reason}, {e.Message}");
            MainMenu.Instance.SetError(e.Reason.ToString());
        }
    }

    public void StartHost(bool fo = false)
    {
        CreateRelay(fo);
    }

    private void OnClientConnected(ulong clientId)
    {
        if (_debugLog) Debug.Log($"NetManager.OnClientConnected clientId={clientId}");
        // Runs on host and clients alike, so the host also reports Connected when its own local
        // client connects.
        state = State.Connected;
    }

    private void OnClientDisconnect(ulong clientId)
    {
        if (_debugLog) Debug.Log($"NetManager.OnClientDisconnect clientId={clientId}, state={Master.Instance.state}");
        // Only a client reacts, and only to losing the server or itself; a host ignores single
        // clients leaving.
        if (!NetworkManager.Singleton.IsHost)
        {
            if (
                clientId == NetworkManager.ServerClientId
                || clientId == NetworkManager.Singleton.LocalClient.ClientId
                )
            {
                LeaveLoby();
                state = State.Disconnected;
                // A join that failed from the menu shows its error there; LoadMenu does nothing in it.
                if (Master.Instance.state == Master.State.MainMenu) MainMenu.Instance.SetError("Connection failed");
                Master.Instance.LoadMenu();
            }
        }
        // Cleared on every disconnect for a client; a host keeps its lobby heartbeats when a
        // client leaves.
        if (!NetworkManager.Singleton.IsHost) _hasLobby = false;
    }

    private void OnConnectionApproval(NetworkManager.ConnectionApprovalRequest req, NetworkManager.ConnectionApprovalResponse res)
    {
        if (_debugLog) Debug.Log($"NetManager.OnConnectionApproval client={req.ClientNetworkId}, data={ByteArrayToString(req.Payload)}");
        // Every request starts approved and not pending; the checks below can only turn it down.
        res.Approved = true;
        res.Pending = false;

        // Id 0 is the host's own client, whose avatar CreateRelay has already stored.
        if (req.ClientNetworkId == 0)
        {
            return;
        }

        // A payload must hold its length byte, the name, the body byte and 21 skin bytes: a
        // 3-letter name needs 3 + 2 + 21 = 26 bytes, so 25 bytes are refused.
        if (req.Payload == null || req.Payload.Length < 1 || req.Payload.Length < req.Payload[0] + 2 + 21)
        {
            res.Approved = false;
            return;
        }

        // The client is recorded as connecting before its avatar entries are added.
        Master.Instance.AddConnectingClientId(req.ClientNetworkId);

        int usernameLength = req.Payload[0];
        string username = Encoding.ASCII.GetString(req.Payload, 1, usernameLength);
        Master.Instance.clientNames.Add(req.ClientNetworkId, username);

        // The body byte follows the name: with a 3-byte name it sits at index 4, and the skins
        // fill indexes 5 to 25.
        byte body = req.Payload[usernameLength + 1];
        Master.Instance.clientBodies.Add(req.ClientNetworkId, body);
        
        byte[] skins = new byte[21];
        Array.Copy(req.Payload, usernameLength + 2, skins, 0, 21);
        Master.Instance.clientSkins.Add(req.ClientNetworkId, skins);

        // Relay clients are stored with platform id 0.
        Master.Instance.clientPlatformIds.Add(req.ClientNetworkId, 0);

        Debug.Log($"- pid={0}, username={username}, body={body}, skin={skins}");
    }

    private void OnServerStarted()
    {
        if (_debugLog) Debug.Log($"NetManager.OnServerStarted");
        // _hostRelayCode was set before StartHost, so the new lobby carries the join code; the
        // lobby is named after the host's avatar.
        CreateLobby(AppSettingsManager.Instance.appSettings.avatar.name, isFriendsOnly);
        state = State.Connected;
    }

    /// <summary>
    /// Writes each byte in decimal with a trailing separator: {1, 2} becomes "byte[] { 1, 2, }".
    /// </summary>
    public string ByteArrayToString(byte[] bytes)
    {
        StringBuilder hex = new StringBuilder("byte[] { ");
        foreach (byte b in bytes)
            hex.Append(b + ", ");
        hex.Append("}");
        return hex.ToString();
    }

}

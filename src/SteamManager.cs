/*
 * Connects Steam lobbies from the Facepunch Steamworks wrapper to Unity Netcode, as a single
 * object that survives scene loads. To host, StartHostAsync clears Master's per-client tables,
 * creates a lobby and records the host under key 0. OnLobbyCreated then sets the lobby's
 * visibility and starts the NGO host, and OnServerStarted loads the game scene. To join, a client
 * enters a lobby, either directly or through a friend's join request, and StartClient connects to
 * the lobby owner with the avatar data packed into the connection payload. The host decodes that
 * payload in OnConnectionApproval into Master's tables and checks it against a ban list kept in
 * steam.json.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using System.Threading.Tasks;

public class SteamManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later copy destroys its own GameObject.
	/// </summary>
	public static SteamManager Instance = null;

	/// <summary>
	/// Awake sets this off whenever logNothing is set, and otherwise on when either logAll or
	/// netManager is set.
	/// </summary>
	private bool _debugLog = false;
	/// <summary>
	/// Becomes true only after Start has hooked every callback, so OnDestroy unhooks nothing when
	/// Start returned early.
	/// </summary>
	private bool _initialized = false;

	/// <summary>
	/// Fetched only on the instance that survives; StartClient sets its targetSteamId before
	/// starting the NGO client.
	/// </summary>
	private Netcode.Transports.Facepunch.FacepunchTransport _facepunchTransport;

	public enum State
	{
		Disconnected,
		Connecting,
		Connected
	}
	/// <summary>
	/// Goes to Connecting in StartHostAsync or StartClient, to Connected on any client-connected
	/// callback, and to Disconnected in Disconnect or on a client-side drop.
	/// </summary>
	public State state { get; private set; }

	/// <summary>
	/// Assigned only in OnLobbyCreated; Disconnect leaves it while the state is Connecting or
	/// Connected.
	/// </summary>
	public Lobby currentLobby;
	/// <summary>
	/// Both refresh methods clear and refill this same list, and onLobbyList receives this instance
	/// rather than a copy.
	/// </summary>
	public List<Lobby> lobbies = new List<Lobby>();
	public Action<List<Lobby>> onLobbyList;

	private string _hostAddressKey = "HostAddress";

	public int maxMembers = 4;

	public bool isFriendsOnly;

	public string gameName = "MyTavern";

	/// <summary>
	/// Holds the host SteamId after StartClient succeeds; it is only logged, in OnLobbyMemberLeave.
	/// </summary>
	private ulong _lastConnectedFriendId;
	/// <summary>
	/// Base-36 form of the lobby id, stored as the lobby's "code" data; for example, id 71 gives
	/// "1Z".
	/// </summary>
	public string lobbyCode;
 	private string _filePath;
	/// <summary>
	/// Loaded from or created in Start; Ban and the approval check use its banList.
	/// </summary>
	private SteamData _steamData;

#region Init

	public void Awake()
	{
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);

		if (Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);

			_facepunchTransport = GetComponent<Netcode.Transports.Facepunch.FacepunchTransport>();
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
		}

		// This line also runs on a duplicate, because Destroy takes effect only later.
		Master.Instance.netTransportType = Master.NetTransportType.Steam;
	}

	private void Start()
	{
		if (!SteamClient.IsValid)
		{
			Debug.LogError("SteamManager.Start ERROR: Steam client not valid");
			return;
		}

		Debug.Log("SteamManager.Start " + SteamClient.Name);
		// Quits when Steam reports app id 480 while the Steam transport is selected; the rest of
		// Start still runs this frame.
		if (Master.Instance.netTransportType == Master.NetTransportType.Steam
			&& SteamClient.AppId == 480)
		{
			Application.Quit();
		}

		// All hooks are attached only after the client check passes, which is what _initialized
		// records for OnDestroy.
		SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
		SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
		SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
		SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
		SteamMatchmaking.OnLobbyInvite += OnLobbyInvite;
		SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;

		NetworkManager.Singleton.OnServerStarted += OnServerStarted;
		NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
		NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
		NetworkManager.Singleton.ConnectionApprovalCallback += OnConnectionApproval;

		Master.Instance.platformPlayerName = SteamClient.Name;

		_initialized = true;

		// Open saved file
		_filePath = Application.dataPath + "/steam.json";
		// The ban list lives in steam.json under Application.dataPath; a missing file is created
		// empty at once.
		if (File.Exists(_filePath))
		{
			string dataAsJson = File.ReadAllText(_filePath);
			_steamData = JsonUtility.FromJson<SteamData>(dataAsJson);
		}
		else
		{
			_steamData = new SteamData();
			SaveToFile();
		}

		// Fixing load when in Game scene
		if (SceneManager.GetActiveScene().name != Master.Instance.mainMenuSceneName)
		{
			// If play starts in any scene other than the main menu, the menu is loaded so that
			// hosting and joining start from a known state.
			Master.Instance.LoadMenu();
		}
	}

	private void OnDestroy()
	{
		if (!_initialized)
		{
			return;
		}

		// Fixing load when we try to load again in editor
		SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
		SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
		SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
		SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
		SteamMatchmaking.OnLobbyInvite -= OnLobbyInvite;
		SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;

		if (NetworkManager.Singleton != null)
		{
			NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
			NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
			NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
			NetworkManager.Singleton.ConnectionApprovalCallback -= OnConnectionApproval;

			// Shuts the network down so that a reloaded scene can start a new session.
			NetworkManager.Singleton.Shutdown();
		}
	}

	private void OnApplicationQuit()
	{
		Debug.Log("SteamManager.OnApplicationQuit");

		Disconnect();
	}


	/// <summary>
	/// Overwrites steam.json with indented JSON; it is called on first run and after each Ban.
	/// </summary>
	private void SaveToFile()
	{
		string data = JsonUtility.ToJson(_steamData, true);
		File.WriteAllText(_filePath, data);
	}

	#endregion

#region Setup

	/// <summary>
	/// Leaves the lobby, kicks remote clients if hosting, shuts NGO down and returns to the menu
	/// unless the application is quitting.
	/// </summary>
	public void Disconnect()
	{
		Debug.Log("SteamManager.Disconnect");
		if (state == State.Connected || state == State.Connecting)
		{
			currentLobby.Leave();
		}
		state = State.Disconnected;

		if (NetworkManager.Singleton != null)
		{
			if (NetworkManager.Singleton.IsHost)
			{
				// Walks backwards because DisconnectClient can shrink ConnectedClientsIds while
				// the loop runs; the host's own id is skipped.
				for (int i = NetworkManager.Singleton.ConnectedClientsIds.Count - 1; i >= 0; i--)
				{
					ulong id = NetworkManager.Singleton.ConnectedClientsIds[i];
					if (id != NetworkManager.Singleton.LocalClientId)
					{
						NetworkManager.Singleton.DisconnectClient(id);
					}
				}
			}
			NetworkManager.Singleton.Shutdown();
		}

		if (!Master.Instance.isApplicationQuitting)
		{
			SceneManager.LoadScene(Master.Instance.mainMenuSceneName);
		}

	}

	#endregion

#region Host

	/// <summary>
	/// fo chooses a friends-only lobby; OnLobbyCreated reads the flag through isFriendsOnly.
	/// </summary>
	public async Task StartHostAsync(bool fo=false)
	{
		Debug.Log("SteamManager.StartHostAsync Begin");

		Master.Instance.state = Master.State.Loading;
		state = State.Connecting;
		isFriendsOnly = fo;

		// Tables are cleared before the lobby exists so that no entries from a previous session
		// survive into the new one.
		Master.Instance.ClearConnectingClients();
		Master.Instance.clientNames.Clear();
		Master.Instance.clientBodies.Clear();
		Master.Instance.clientSkins.Clear();
		Master.Instance.clientPlatformIds.Clear();

		Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(maxMembers);
		if (!lobby.HasValue)
		{
			MainMenu.Instance.SetError("Connection failed");
			Debug.LogError("SteamManager.StartHostAsync ERROR: Lobby is not created");
			return;
		}

		Debug.Log("SteamManager.StartHostAsync Continue");

      	lobbyCode = EncodeBase36(lobby.Value.Id.Value);

		// OnLobbyCreated also writes "name", with the save name appended, so whichever runs last
		// decides the value.
		lobby.Value.SetData("code", lobbyCode);
		lobby.Value.SetData("name", SteamClient.Name);

		// Adding host client
		Master.Instance.clientNames.Add(0, AppSettingsManager.Instance.appSettings.avatar.name);
		Master.Instance.clientBodies.Add(0, AppSettingsManager.Instance.appSettings.avatar.body);
		Master.Instance.clientSkins.Add(0, AppSettingsManager.Instance.appSettings.avatar.itemIds);
		Master.Instance.clientPlatformIds.Add(0, SteamClient.SteamId.Value);

		Debug.Log("SteamManager.StartHostAsync End pid=" + SteamClient.SteamId.Value 
					+ ", username=" + AppSettingsManager.Instance.appSettings.avatar.name);
	}

	#endregion

#region Client

	/// <summary>
	/// Does nothing unless Master is in MainMenu, so a second join request during loading or play
	/// is ignored.
	/// </summary>
	public void StartClient(SteamId id)
	{
		Debug.Log("SteamManager.StartClient Begin id=" + id + ", " + id.AccountId);

		// Безопасный вход в тавернутолком случае когда клиент в главном меню
		if (Master.Instance.state != Master.State.MainMenu)
		{
			return;
		}

    	Master.Instance.state = Master.State.Loading;
		_facepunchTransport.targetSteamId = id;
		state = State.Connecting;

		// Preparing data 
		MemoryStream stream = new MemoryStream();
		// The payload is one length byte, the ASCII name, one body byte, the item ids, then 8
		// SteamId bytes; for "Bob" that is 1+3+1+21+8 = 34 bytes. The host reads exactly 21 skin
		// bytes, so itemIds must hold 21 for the SteamId to line up.
		byte[] nameBytes = Encoding.ASCII.GetBytes(AppSettingsManager.Instance.appSettings.avatar.name);
		stream.WriteByte((byte) nameBytes.Length);
		stream.Write(nameBytes);
		stream.WriteByte(AppSettingsManager.Instance.appSettings.avatar.body);
		stream.Write(AppSettingsManager.Instance.appSettings.avatar.itemIds);
		stream.Write(BitConverter.GetBytes(SteamClient.SteamId.Value));

		NetworkManager.Singleton.NetworkConfig.ConnectionData = stream.ToArray();
		if (NetworkManager.Singleton.StartClient())
		{
			// Recorded only when NGO accepts the start request, not when the host approves.
			_lastConnectedFriendId = id;
		}
		else
		{
			Debug.LogError("SteamManager.StartClient ERROR");
		}

		Debug.Log("SteamManager.StartClient End");
	}

#endregion

#region Lobbies

	/// <summary>
	/// Returns false and logs on any exception; the list is cleared first, so a failure leaves it
	/// empty and onLobbyList is not invoked.
	/// </summary>
	public async Task<bool> RefreshLobbiesAsync(int maxResults = 20)
	{
		Debug.Log("SteamManager.RefreshLobbiesAsync Begin");
		try
		{
			lobbies.Clear();

			Lobby[] lobs = await SteamMatchmaking.LobbyList.FilterDistanceWorldwide().WithMaxResults(maxResults).RequestAsync();

			if (lobs != null)
			{
				for (int i = 0; i < lobs.Length; i++)
				{
            		lobbies.Add(lobs[i]);
				}
			}

			onLobbyList?.Invoke(lobbies);

			return true;
		}
		catch (Exception ex)
		{
			Debug.Log("SteamManager.RefreshLobbiesAsync ERROR: fetching lobbies " + ex);
    		return false;
		}
	}

	public void RefreshFriendLobbies()
	{
		Debug.Log("SteamManager.RefreshFriendLobbies");

		lobbies.Clear();

		// Only way to get lobbies of friends
		IEnumerable<Friend> friendEnumerator = SteamFriends.GetFriends();
		// Keeps only friends who are playing this game and whose game info carries a lobby;
		// Refresh asks Steam for that lobby's data.
		foreach (Friend friend in friendEnumerator)
		{
			if (!friend.IsPlayingThisGame || !friend.GameInfo.HasValue || !friend.GameInfo.Value.Lobby.HasValue)
			{
				Debug.Log("- no lobby friendId=" + friend.Id + ", friendName=" + friend.Name);
				continue;
			}

			Lobby lobby = friend.GameInfo.Value.Lobby.Value;
			lobbies.Add(lobby);
			lobby.Refresh();

			Debug.Log("- lobby friendId=" + friend.Id + ", friendName=" + friend.Name
					+ ", lobbyId=" + lobby.Id + ", players=" + lobby.MemberCount + "/" + lobby.MaxMembers);
		}

		onLobbyList?.Invoke(lobbies);
	}
#endregion

#region InvokedEvents

	/// <summary>
	/// Acts only from the main menu; the join runs without being awaited, and entering the lobby
	/// leads on to OnLobbyEntered and StartClient.
	/// </summary>
	private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
	{
		Debug.Log("SteamManager.OnGameLobbyJoinRequested id=" + id);
		if (Master.Instance.state == Master.State.MainMenu)
		{
			MainMenu.Instance.SetLoad("");
			_ = lobby.Join();
		}
	}

	private void OnLobbyInvite(Friend friend, Lobby lobby)
	{
		Debug.Log("SteamManager.OnLobbyInvite from=" + friend.Name);
	}

	private void OnLobbyMemberLeave(Lobby lobby, Friend friend)
	{
		Debug.Log("SteamManager.OnLobbyMemberLeave " + lobby.Id + ", " + lobby.Owner.Id + ", " + friend.Id + "==" + _lastConnectedFriendId);
	}

	private void OnLobbyMemberJoined(Lobby lobby, Friend friend)
	{
		Debug.Log("SteamManager.OnLobbyMemberJoined " + lobby.Id + ", " + lobby.Owner.Id + ", " + friend.Id);
	}

	// Caled after lobby is entered
	private void OnLobbyEntered(Lobby lobby)
	{
		Debug.Log("SteamManager.OnLobbyEntered clientId=" + NetworkManager.Singleton.LocalClientId);

		// Hosts return here; everyone else connects to the lobby owner, whose SteamId becomes the
		// transport target.
		if (NetworkManager.Singleton.IsHost)
		{
			return;
		}

		MainMenu.Instance.SetLoad("");

		StartClient(lobby.Owner.Id);
	}

	// Called on host
	private void OnLobbyCreated(Result result, Lobby lobby)
	{
		Debug.Log("SteamManager.OnLobbyCreated Begin");

		// On any result other than OK, no host starts and both state fields keep their Connecting
		// and Loading values.
		if (result != Result.OK)
		{
			Debug.LogError("SteamManager.OnLobbyCreated ERROR " + result);
			return;
		}

		currentLobby = lobby;
		
		lobby.SetData("name", SteamClient.Name + ": " + SaveManager.Instance.saveName);

		if (isFriendsOnly)
		{
    		currentLobby.SetFriendsOnly();
		}
		else
		{
    		currentLobby.SetPublic();
		}

		lobby.SetJoinable(true);
		
		// Once the server is up, OnServerStarted loads the game scene.
		NetworkManager.Singleton.StartHost();

		Debug.Log("SteamManager.OnLobbyCreated End");
	}

	private void OnClientConnected(ulong clientId)
	{
		Debug.Log("SteamManager.OnClientConnected clientId=" + clientId);

		// Fires on the host for each joining client as well as on a client's own connection.
		state = State.Connected;
	}

	private void OnClientDisconnect(ulong clientId)
	{
		Debug.Log("SteamManager.OnClientDisconnect clientId=" + clientId + ", state=" + Master.Instance.state);

		// If we disconnect before loading game, server sends us clientId = 0
		// after default NGO cannot tell us reason right in this method
		if (!NetworkManager.Singleton.IsHost)
		{
			// Only a client reacts, and only to id 0 or its own id; other clients leaving do not
			// send it to the menu.
			if (clientId == 0 || clientId == NetworkManager.Singleton.LocalClient.ClientId)
			{
				state = State.Disconnected;

				Debug.Log("- client quit to MainMenu");
				Master.Instance.LoadMenu();
			}
		}
	}

	private void OnConnectionApproval(
		NetworkManager.ConnectionApprovalRequest req, 
		NetworkManager.ConnectionApprovalResponse res)
	{
		Debug.Log("NetManager.OnConnectionApproval client=" + req.ClientNetworkId + ", data=" + ByteArrayToString(req.Payload));

		// Every path below sets Pending back to false, so each request is answered before this
		// method returns.
		res.Pending = true;

		if(req.ClientNetworkId == 0)
		{
			// Messy, but there is a bug in NGO that passes eventId 0 to host and real id to relays.
			// 0 can never be a good client id. Proper response is being lost in transit.
			// This is a workaround.
			res.Reason = "Unknown";
			res.Approved = false;
			res.Pending = false;
			return;
		}

		// Payload layout: name length, name, body, 21 skin ids, 8-byte platform id
		if (req.Payload == null || req.Payload.Length < 1
			|| req.Payload.Length < 1 + req.Payload[0] + 1 + 21 + 8)
		{
			res.Reason = "Invalid";
			res.Approved = false;
			res.Pending = false;
			return;
		}

		// The id stays on the connecting list unless the ban branch removes it.
		Master.Instance.AddConnectingClientId(req.ClientNetworkId);

		// For "Bob": the name is bytes 1–3, the body is byte 4, the skins are bytes 5–25 and the
		// SteamId is bytes 26–33, decoded in the same byte order StartClient wrote it.
		int offset = 1;

        int nameLen = req.Payload[0];
        string name = Encoding.ASCII.GetString(req.Payload, offset, nameLen);
		Master.Instance.clientNames.Add(req.ClientNetworkId, name);
        offset += req.Payload[0];

        byte body = req.Payload[offset];
		Master.Instance.clientBodies.Add(req.ClientNetworkId, body);

		byte[] clientSkins = new byte[21];
        offset += 1;
		Array.Copy(req.Payload, offset, clientSkins, 0, 21);
		Master.Instance.clientSkins.Add(req.ClientNetworkId, clientSkins);
        offset += 21;

		byte[] pidBytes = new byte[8];
		Array.Copy(req.Payload, offset, pidBytes, 0, 8);
        ulong pid = BitConverter.ToUInt64(pidBytes);
		Master.Instance.clientPlatformIds.Add(req.ClientNetworkId, pid);

		// The ban check runs after the tables are filled, so a banned client's entries stay in the
		// name, body, skin and platform-id tables.
		if (_steamData != null && _steamData.banList != null && _steamData.banList.Contains(pid))
		{
			res.Reason = "Banned";
			res.Approved = false;
			// A refused client never connects, so nothing else takes it off the connecting list.
			Master.Instance.RemoveConnectingClientId(req.ClientNetworkId);
		}
		else
		{
			res.Approved = true;
		}

		// Will be AddClient in MainScript
		res.Pending = false;

		Debug.Log("- pid=" + pid + ", username=" + name + ", body=" + body + ", skin=" + clientSkins);
	}

	private void OnServerStarted()
	{
		Debug.Log("SteamManager.OnServerStarted");
		// A server-driven single-mode load, which NGO repeats on connected clients.
		NetworkManager.Singleton.SceneManager.LoadScene(Master.Instance.gameSceneName, LoadSceneMode.Single);
	}

#endregion

#region Utils
	/// <summary>
	/// Gives "byte[] { 1, 2, }" for {1, 2}, with a trailing comma after every element.
	/// </summary>
	public string ByteArrayToString(byte[] bytes)
	{
		StringBuilder sb = new StringBuilder("byte[] { ");
		foreach (byte b in bytes)
		{
			sb.Append(b + ", ");
		}

		sb.Append("}");
		return sb.ToString();
	}

	/// <summary>
	/// Saves at once; the ban takes effect at the next approval and does not disconnect anyone.
	/// </summary>
	public void Ban(ulong steamId)
	{
		_steamData.banList.Add(steamId);
		SaveToFile();
	}

	public static string EncodeBase36(ulong value)
	{
		const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		string result = string.Empty;
		
		// The do-while emits at least one digit, so 0 encodes as "0"; for 71: 71 % 36 = 35 gives
		// "Z", 71 / 36 = 1 gives "1", and the result is "1Z".
		do
		{
			result = chars[(int) (value % (ulong) chars.Length)] + result;
			value = value / (ulong) chars.Length;
		} 
		while (value != 0);

		return result;
	}


#endregion

}

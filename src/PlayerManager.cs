/*
 * Tracks the networked players of a Unity Netcode session. The server gives each joining client
 * one of four player slots, creates a male or female prefab at that slot's spawn point and spawns
 * it as the client's player object. Each peer asks to be added once both Start and OnNetworkSpawn
 * have run, and the server holds the spawn back while Master still reports connecting clients.
 * PlayerNet spawn and despawn callbacks keep the players and playerIndex dictionaries in step on
 * every peer. A per-slot platform id array, restored from save data on a loading server, lets a
 * returning player take back their old slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public class PlayerManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first Awake; a later instance logs an error and returns before touching Instance
    /// or any field.
    /// </summary>
    public static PlayerManager Instance;
    bool _debugLog;
    public PlayerNet playerMalePrefab;
    public PlayerNet playerFemalePrefab;
    /// <summary>
    /// Keyed by client id; the server fills it in SpawnPlayer, clients fill it in OnPlayerSpawn.
    /// </summary>
    public Dictionary<ulong, PlayerNet> players;
    /// <summary>
    /// Slot number 0 to 3 for each client id; GetFreePlayerIndex treats every value here as taken.
    /// </summary>
    public Dictionary<ulong, byte> playerIndex;
    /// <summary>
    /// One entry per slot holding the platform id of that slot's last occupant, 0 meaning none or
    /// unknown; despawn and disconnect leave it untouched so a rejoining player can be matched.
    /// </summary>
    public ulong[] lastPlayerPlatformIdByPlayerIndex;
    public System.Action onLocalPlayerSpawn, onLocalPlayerDespawn;
    public bool isLocalPlayerSpawned;
    /// <summary>
    /// Recorded when the owned player spawns and compared against in OnClientDisconnect.
    /// </summary>
    ulong _localPlayerClientId;

    /// <summary>
    /// Both flags must be set before the add request is sent, whichever of Start and OnNetworkSpawn
    /// runs last.
    /// </summary>
    bool _started, _netSpawned;

    public Vector3 localPlayerPosition;
    public Vector3 localPlayerCameraPosition;
    public Transform[] playerSpawnPos;

    private void Awake()
    {
        // Logging is on only when it is not globally muted and either everything or this manager
        // is selected.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerManager);

        if (_debugLog == true) Debug.Log("PlayerManager.Awake");

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        playerIndex = new Dictionary<ulong, byte>();
        players = new Dictionary<ulong, PlayerNet>();

        // Only a server loading a save with exactly four entries reuses the saved array; otherwise
        // a zeroed array means no slot has a remembered player.
        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame && SaveManager.Instance.saveData.lastPlayerPlatformIdByPlayerIndex != null && SaveManager.Instance.saveData.lastPlayerPlatformIdByPlayerIndex.Length == 4)
        {
            lastPlayerPlatformIdByPlayerIndex = SaveManager.Instance.saveData.lastPlayerPlatformIdByPlayerIndex;
        }
        else
        {
            lastPlayerPlatformIdByPlayerIndex = new ulong[4];
        }
    }

    private void Start()
    {
        if (_debugLog == true) Debug.Log("PlayerManager.Start");

        // These three subscriptions are removed again in OnNetworkDespawn.
        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;        
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;

        _started = true;

        // The same check runs in OnNetworkSpawn, so exactly the later of the two callbacks sends
        // the request.
        if (_started == true && _netSpawned == true)
        {
            AddPlayerServerRPC(AppSettingsManager.Instance.appSettings.avatar.name);
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (_debugLog == true) Debug.Log($"PlayerManager.OnNetworkSpawn IsServer={IsServer}, IsHost={IsHost}, IsClient={IsClient}, IsOwner={IsOwner}, IsOwnedByServer={IsOwnedByServer}, IsLocalPlayer={IsLocalPlayer}");

        _netSpawned = true;

        if (_started == true && _netSpawned == true)
        {
            AddPlayerServerRPC(AppSettingsManager.Instance.appSettings.avatar.name);
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        // Skips unsubscribing when the NetworkManager singleton is already gone during teardown.
        if (NetworkManager.Singleton == null) return;

        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
    }

    //no spawn until scene full loaded

    //add player params server rpc
    [ServerRpc(RequireOwnership = false)]
    public void AddPlayerServerRPC(string username, ServerRpcParams serverRpcParams = default)
    {
        // Ownership is not required so any client can call; the sender id comes from the RPC
        // params, not from an argument, and decides whose player is added.
        ulong clientId = serverRpcParams.Receive.SenderClientId;

        if (base.NetworkManager.ConnectedClients.ContainsKey(clientId))
        {
            if (_debugLog == true) Debug.Log($"PlayerManager.AddPlayerServerRPC {clientId}, {username}, body={Master.Instance.clientBodies[clientId]}, 21=={Master.Instance.clientSkins[clientId].Length}");

            // The sender leaves the connecting set first, so a client joining alone finds no one
            // connecting and is spawned at once.
            Master.Instance.RemoveConnectingClientId(clientId);

            if (!Master.Instance.HasConnectingClients())
            {
                //spawn immediately
                SpawnPlayer(clientId, username);
            }
            else
            {
                //spawn after all players load the scene
                StartCoroutine(AddPlayerC(clientId, username));
            }
        }
        else
        {
            Debug.LogError($"PlayerManager.AddPlayerServerRPC ERROR: No client with id={clientId}, {username}");
        }
    }

    /// <summary>
    /// Polls every frame until Master reports no connecting clients; SpawnPlayer then rechecks that
    /// this client is still connected.
    /// </summary>
    IEnumerator AddPlayerC(ulong clientId, string username)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.AddPlayerC clientId={clientId}");

        while (Master.Instance.HasConnectingClients())
        {
            yield return null;
        }

        SpawnPlayer(clientId, username);
    }


    //spawn player
    void SpawnPlayer(ulong clientId, string username)
    {
        // Returns when the client has left meanwhile, when a repeated request finds it already
        // spawned, or when all four slots are taken.
        if (!base.NetworkManager.ConnectedClients.ContainsKey(clientId)) return;

        if (this.playerIndex.ContainsKey(clientId) || players.ContainsKey(clientId)) return;

        if (this.playerIndex.Count >= lastPlayerPlatformIdByPlayerIndex.Length) return;

        // Stays 0 when the platform id is missing or zero, which makes GetFreePlayerIndex skip the
        // reuse lookup.
        ulong platformId = 0;

        if (Master.Instance.clientPlatformIds.ContainsKey(clientId) && Master.Instance.clientPlatformIds[clientId] > 0)
        {
            platformId = Master.Instance.clientPlatformIds[clientId];
        }
        
        byte playerIndex = GetFreePlayerIndex(platformId);

        this.playerIndex.Add(clientId, playerIndex);

        //save player
        lastPlayerPlatformIdByPlayerIndex[playerIndex] = platformId;

        if (_debugLog == true) Debug.Log($"PlayerManager.SpawnPlayer clientId={clientId}, playerIndex={playerIndex}");

        // A body value of 0 selects the male prefab and any other value the female one; the
        // instance is parented under the slot's spawn transform.
        PlayerNet p = Instantiate(Master.Instance.clientBodies[clientId] == 0 ? playerMalePrefab : playerFemalePrefab, playerSpawnPos[playerIndex]);
        players.Add(clientId, p);
        p.nickname.Value = username;
        p.playerIndex.Value = this.playerIndex[clientId];
        p.skin = Master.Instance.clientSkins[clientId];
        // Nickname, index and skin are set before spawning so the values exist when the object
        // reaches clients, and the client becomes owner of its player object.
        p.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
    }

    //remove player params server rpc
    [ServerRpc(RequireOwnership = false)]
    public void RemovePlayerServerRPC(ulong clientId)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.RemovePlayerServerRPC {clientId}");
    }

    public System.Action<PlayerNet> onPlayerSpawn;
    public System.Action<PlayerNet> onPlayerDespawn;

    /// <summary>
    /// Runs on each peer when a PlayerNet spawns. The owner marks its local player as spawned and
    /// sends its avatar name. Non-server peers add the player here because the server already did
    /// in SpawnPlayer.
    /// </summary>
    public void OnPlayerSpawn(PlayerNet p)
    {
        var netObj = p.GetComponent<NetworkObject>();

        if (_debugLog == true) Debug.Log($"PlayerManager.OnPlayerSpawn {netObj.IsOwner}");

        if (netObj.IsOwner)
        {
            _localPlayerClientId = NetworkManager.Singleton.LocalClient.ClientId;
            isLocalPlayerSpawned = true;

            if (onLocalPlayerSpawn != null) onLocalPlayerSpawn();

            SetAvatarServerRpc(AppSettingsManager.Instance.appSettings.avatar.name);
        }

        if (!IsServer)
        {
            players.Add(netObj.OwnerClientId, p);
        }

        if (onPlayerSpawn != null) onPlayerSpawn(p);

        if (IsServer)
        {
            // Only the server raises the shared game event, while every peer runs the local spawn
            // event below.
            Game.Instance.InvokeGameEvent(GameEvent.PlayerSpawn, (uint)netObj.OwnerClientId);
        }

        Game.Instance.OnGameEvent(GameEvent.PlayerSpawnLocal, (uint)netObj.OwnerClientId);
    }

    /// <summary>
    /// Both removals are guarded, so running after OnClientDisconnect has already removed the
    /// entries changes nothing more.
    /// </summary>
    public void OnPlayerDespawn(PlayerNet p)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.OnPlayerDespawn {p.OwnerClientId}");

        if (players.ContainsKey(p.OwnerClientId))
        {
            players.Remove(p.OwnerClientId);
        }

        if (playerIndex.ContainsKey(p.OwnerClientId))
        {
            playerIndex.Remove(p.OwnerClientId);
        }

        if (onPlayerDespawn != null) onPlayerDespawn(p);
    }


    /// <summary>
    /// Only flips the local flag and fires onLocalPlayerDespawn for the owner; dictionary cleanup
    /// happens in OnPlayerDespawn.
    /// </summary>
    public void OnLocalPlayerDespawn(PlayerNet p)
    {
        var netObj = p.GetComponent<NetworkObject>();

        if (_debugLog == true) Debug.Log($"PlayerManager.OnPlayerDespawn {netObj.IsOwner}");

        if (netObj.IsOwner)
        {
            isLocalPlayerSpawned = false;

            if (onLocalPlayerDespawn != null) onLocalPlayerDespawn();
        }
    }


    #region RPCs
    [ServerRpc(RequireOwnership = false)]
    public void SetAvatarServerRpc(string name, ServerRpcParams serverRpcParams = default)
    {
        // The sender must already have an entry in players, or the indexer throws.
        ulong senderId = serverRpcParams.Receive.SenderClientId;

        players[senderId].pname = name;

        // Resends every player's name and skin to all clients, so a newcomer also learns the state
        // of players already present.
        foreach (var p in players.Values)
        {
            p.SetNameClientRpc(p.pname);
            p.SetSkinClientRpc(p.skin);
        }
    }

    #endregion 
    public Vector3 GetPlayerDropPos(ulong clientId)
    {
        PlayerNet p = players[clientId];
        // Half a unit ahead and one unit up; a player at the origin facing +z gives (0, 1, 0.5).
        return p.transform.position + p.transform.forward * 0.5f + Vector3.up;
    }

    /// <summary>
    /// Starts from slots 0 to 3 and removes those in use. For a nonzero id it returns the first
    /// free slot that remembers that id, otherwise the lowest free slot. Example: slots 0 and 2
    /// taken and the id remembered at 3 gives 3; with no match it gives 1. SpawnPlayer returns
    /// early when four slots are in use, so the list still holds a free slot when SpawnPlayer
    /// calls.
    /// </summary>
    byte GetFreePlayerIndex(ulong playerId = 0)
    {
        var l = new List<byte> { 0, 1, 2, 3 };

        foreach (var kv in this.playerIndex)
        {
            l.Remove(kv.Value);
        }

        //try find the last player index base on platformid and free
        if (playerId > 0)
        {
            for (byte i=0; i<lastPlayerPlatformIdByPlayerIndex.Length; i++)
            {
                if (lastPlayerPlatformIdByPlayerIndex[i] == playerId)
                {
                    if (l.Contains(i))
                    {
                        return i;
                    }
                }
            }
        }

        return l[0];
    }

    #region NETWORK LOGIC FROM HERE

    void OnServerStarted()
    {
        if (_debugLog == true) Debug.Log("PlayerManager.OnServerStarted");
    }

    void OnClientConnected(ulong clientId)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.OnClientConnected clientId={clientId}");
    }

    void OnClientDisconnect(ulong clientId)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.OnClientDisconnect clientId={clientId}");

        // Runs on every peer; a peer whose own client disconnects drops its local spawned flag.
        if (clientId == _localPlayerClientId)
        {
            isLocalPlayerSpawned = false;            
        }

        // The rest of the cleanup is server-side bookkeeping only.
        if (!IsServer) return;

        Game.Instance.InvokeGameEvent(GameEvent.PlayerDespawn, (uint)clientId);

        if (playerIndex.ContainsKey(clientId))
        {
            playerIndex.Remove(clientId);
        }

        if (players.ContainsKey(clientId))
        {
            players.Remove(clientId);
        }

        // Also leaves the connecting set so AddPlayerC coroutines waiting on it can go on.
        Master.Instance.RemoveConnectingClientId(clientId);
    }

    [ServerRpc(RequireOwnership = false)]
    public void RespawnServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;

        // Restores initHp and sends the player back to its slot's spawn point; the sender must
        // have a player and a slot, or the lookups throw.
        PlayerNet player = players[clientId];

        player.hp.Value = player.initHp;

        player.RespawnClientRpc(playerSpawnPos[playerIndex[clientId]].position);
    }


    [ServerRpc(RequireOwnership = false)]
    public void ReviveServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;

        ContainerNet playerNetInventoryContainer;

        // Takes one revive item from the sender's container, and hp is reset only when that
        // removal succeeds.
        if (ContainerManager.Instance.GetPlayerContainer(clientId, out playerNetInventoryContainer))
        {
            if (playerNetInventoryContainer.RemoveAmount(ItemManager.Instance.reviveItemData.id, 1))
            {
                PlayerNet player = players[clientId];
                player.hp.Value = player.reviveHp;
                player.ReviveClientRpc();
            }
        }            
    }

    public bool IsInPlayersView(Vector3 pos)
    {
        return false;
    }

    public float GetMinDistanceToPlayers(Vector3 pos)
    {
        // Returns 999 when there are no players, and also when every player is farther away;
        // distances 5 and 12 give 5.
        float minDistance = 999;

        foreach (var pv in players.Values)
        {
            float d = Vector3.Distance(pv.transform.position, pos);
            if (d < minDistance)
            {
                minDistance = d;
            }
        }

        return minDistance;
    }

    public float GetMaxDistanceToPlayers(Vector3 pos)
    {
        // Returns 0 when there are no players.
        float maxDistance = 0;

        foreach (var pv in players.Values)
        {
            float d = Vector3.Distance(pv.transform.position, pos);
            if (d > maxDistance)
            {
                maxDistance = d;
            }
        }

        return maxDistance;
    }

    public void Kick(ulong clientId, bool ban = false)
    {
        if (_debugLog == true) Debug.Log($"PlayerManager.Kick clientId={clientId}, localClientId={NetworkManager.Singleton.LocalClientId}");

        // Only the server may kick, and never its own local client.
        if (!NetworkManager.Singleton.IsServer || clientId == NetworkManager.Singleton.LocalClientId) return;

        ClientRpcParams clientRpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new List<ulong> { clientId }
            }
        };

        // The exit RPC is skipped while the play scene is quitting, but a ban still goes through.
        if (!Master.Instance.isPlaySceneQuitting)
        {
            KickClientRpc(clientRpcParams);
        }        

        //ban player
        if (ban && SteamManager.Instance != null && Master.Instance.clientPlatformIds.ContainsKey(clientId))
        {
            // A ban needs both a Steam manager and a known platform id, and it targets that
            // platform id.
            ulong platformId = Master.Instance.clientPlatformIds[clientId];
            SteamManager.Instance.Ban(platformId);
        }        

        if (_debugLog == true) Debug.Log($"- kicked clientId={clientId}");
    }

    //do kick on client side
    [ClientRpc]
    void KickClientRpc(ClientRpcParams clientRpcParams = default)
    {
        // Sent only to the kicked client, which leaves the game locally.
        Game.Instance.Exit();
    }

    public void SetMicVolume(ulong clientId, float v)
    {
        if (players.ContainsKey(clientId))
        {
            players[clientId].SetVoiceVolume(v);
        }
    }

    public float GetMicVolume(ulong clientId)
    {
        if (players.ContainsKey(clientId))
        {
            return players[clientId].GetVoiceVolume();
        }
        // An unknown client reports volume 0.
        return 0;
    }

    public string GetPlayerName(ulong clientId)
    {
        if (players.ContainsKey(clientId))
        {
            return players[clientId].nickname.Value.ToString();
        }

        // Unknown clients get the fallback name "Player".
        return "Player";
    }

    #endregion

}

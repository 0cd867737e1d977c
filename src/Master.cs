/*
 * Keeps one Master object alive across scene loads as a global entry point (Instance). It reads
 * command-line switches for logging, debug, console, cheats and network mode. After a start-up
 * delay it loads the network transport scene chosen by those switches or by the inspector value. A
 * sceneLoaded handler keeps the coarse game state in step with the active scene. It also holds
 * shared per-client dictionaries and a list of client ids that are still connecting; spawning code
 * checks that list before spawning network objects.
 */
using UnityEngine;
using System;
using Unity.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Collections;
using Unity.Netcode;
// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable Unity.NoNullPropagation
// ReSharper disable MethodOverloadWithOptionalParameter
// ReSharper disable CompareOfFloatsByEqualityOperator

public class Master : MonoBehaviour {
    /// <summary>
    /// Set by the first Master to run Awake; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static Master Instance;

    // DebugLog
    bool _debugLog;
    
    /// <summary>
    /// Seconds that Start waits before loading the transport scene; skipped entirely when isDebug
    /// is true.
    /// </summary>
    public float loadDelay = 3.0f;

    public string mainMenuSceneName = "MainMenu";
    public string gameSceneName = "Playtest";

    public string platformPlayerName = "Player";

    /// <summary>
    /// Ids of clients that are still connecting. Add does not check for duplicates, so an id added
    /// twice needs two removals before HasConnectingClients turns false.
    /// </summary>
    List<ulong> _connectingClients = new List<ulong>();

    /// <summary>
    /// True only on the instance that subscribed to sceneLoaded, so a destroyed duplicate does not
    /// unsubscribe the live instance's handler.
    /// </summary>
    bool _initialized;

    [NonSerialized] public bool isDebug;
    [HideInInspector] public bool isApplicationQuitting;
    [HideInInspector] public bool isPlaySceneQuitting;
    /// <summary>
    /// Set by LoadMenu and cleared when the menu scene finishes loading, so repeated LoadMenu calls
    /// during one load start only one scene load.
    /// </summary>
    bool _isLoadingMainMenu;

    public bool isPrologue;
    public bool isOffline;
    public bool isSteamDeck;

    public bool fCheats;

    [HideInInspector] public bool isGamepadActive = false;
    [HideInInspector] public bool isFirstLaunch;
    [HideInInspector] public bool isFirstLaunchAvatarRandomGenDone;
    
    [HideInInspector] public bool forbidClientsRemoveFurniture;

    /// <summary>
    /// These four maps are keyed by client id and are created only on the surviving instance in
    /// Awake.
    /// </summary>
    public Dictionary<ulong, ulong> clientPlatformIds;
    public Dictionary<ulong, string> clientNames;
    public Dictionary<ulong, byte> clientBodies;
    public Dictionary<ulong, byte[]> clientSkins;

    public enum State : int {
        Init = 0, MainMenu, GameAwake, Game, Loading
    }

    public State state;

    public enum NetTransportType : byte {
        LocalDev, Steam, Uip, Urelay, Steam480, SteamSolo
    }

    public NetTransportType netTransportType;

    [NonSerialized]
    public bool console;

    [NonSerialized]
    public bool debug;

    void Awake() {
        // Debug Log
        {
            // Master logging is on unless logNothing is set, and then only if logAll or the master
            // flag is set. The "log" argument below sets logAll after this point, so it does not
            // change this value for this object.
            _debugLog = !DebugLog.Instance.logNothing &&
                        (DebugLog.Instance.logAll || DebugLog.Instance.master);
        }
        // ~Debug Log

        if (Instance == null) {
            Instance = this;
            // Keeps the object, and so Instance and the client dictionaries, alive through every
            // later SceneManager.LoadScene.
            DontDestroyOnLoad(gameObject);
            
            SceneManager.sceneLoaded += OnSceneLoaded;

            clientPlatformIds = new Dictionary<ulong, ulong>();
            clientNames = new Dictionary<ulong, string>();
            clientSkins = new Dictionary<ulong, byte[]>();
            clientBodies = new Dictionary<ulong, byte>();

            Debug.Log("Master.Awake CommandLineArgs: " + string.Join(", ", Environment.GetCommandLineArgs()));
            if (HaveArg("log")) {
                DebugLog.Instance.logAll = true;
                Debug.Log("- LogAll");
            }
            debug = HaveArg("debug");
            console = HaveArg("console") || debug;

            _initialized = true;
        }
        else if (Instance != this) {
            Destroy(gameObject);
        }

        // The editor is always in debug mode. A player build needs both a development build and
        // the "debug" argument. This also runs on a duplicate that is being destroyed.
        isDebug = Application.isEditor || (Debug.isDebugBuild && debug);
        // Cheats are on with the "fcheats" argument or whenever isDebug is true.
        fCheats = HaveArg("fcheats") || isDebug;
        Debug.developerConsoleVisible = false;
    }

    IEnumerator Start() {
        Debug.Log($"Master.Start net={netTransportType}, debug={isDebug}");
        
        // Waits one frame before choosing a transport, so the rest of the first scene finishes
        // starting first.
        yield return null;
        if (!isDebug) yield return new WaitForSeconds(loadDelay);
        
        // Arguments are checked in a fixed order: uip, urelay, offline, steamsolo, then the
        // inspector value. For example, "urelay offline" loads Urelay and leaves isOffline false.
        // "offline" reuses the Uip transport and only adds the flag.
        if (HaveArg("uip")) {
            LoadNetScene(NetTransportType.Uip);
        } else if (HaveArg("urelay")) {
            LoadNetScene(NetTransportType.Urelay);
        } else if (HaveArg("offline")) {
            LoadNetScene(NetTransportType.Uip);
            isOffline = true;
        } else if (HaveArg("steamsolo")) {
            LoadNetScene(NetTransportType.SteamSolo);
            isOffline = true;
        } else {
            LoadNetScene(netTransportType);
        }
    }

    public void LoadMenu() {
        // Debug Log
        {
            if (_debugLog) {
                Debug.Log("Master.LoadMenu");
            }
        }
        // ~Debug Log
        
        if (state != State.MainMenu && !_isLoadingMainMenu) {
            // The scene loads on the next frame, and OnSceneLoaded later resets this flag.
            _isLoadingMainMenu = true;
            SceneManager.LoadScene(mainMenuSceneName);
        }
    }

    void OnDestroy() {
        if (!_initialized)
            return;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnApplicationQuit() {
        // Debug Log
        {
            if (_debugLog) {
                Debug.Log("Master.OnApplicationQuit");
            }
        }
        // ~Debug Log
        
        isApplicationQuitting = true;
    }
    
    public void Quit() {
        Application.Quit();
    }

    /// <summary>
    /// Returns the token after the first exact match of name, or null if name is absent or is the
    /// last token. For example, with arguments "map" "foo", GetArg("map") returns "foo".
    /// </summary>
    static string GetArg(string name) {
        var args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; ++i) {
            if (args[i] == name && args.Length > i + 1) {
                return args[i + 1];
            }
        }
        return null;
    }

    /// <summary>
    /// An exact, case-sensitive comparison against whole tokens, so "log" does not match "-log" or
    /// "Log".
    /// </summary>
    static bool HaveArg(string name) {
        string[] args = Environment.GetCommandLineArgs();
        foreach (var argument in args) {
            if (argument == name) {
                return true;
            }
        }
        return false;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
        // Any scene other than the main menu sets State.Game, including transport scenes such as
        // "Uip".
        if (scene.name == mainMenuSceneName) {
            state = State.MainMenu;
            _isLoadingMainMenu = false;
            isPlaySceneQuitting = false;
        } else {
            state = State.Game;
        }
    }

    public void SetState(State s) {
        state = s;
    }

    public void AddConnectingClientId(ulong id) {
        // Debug Log
        {
            if (_debugLog) {
                Debug.Log($"Master.AddConnectingClientId clientId={id}");
            }
        }
        // ~Debug Log        
        _connectingClients.Add(id);
    }

    public void RemoveConnectingClientId(ulong id) {
        // Debug Log
        {
            if (_debugLog) {
                Debug.Log($"Master.RemoveConnectingClientId clientId={id}");
            }
        }
        // ~Debug Log        
        if (!_connectingClients.Contains(id))
            return;
        // Remove drops only the first occurrence, so a duplicated id stays in the list once.
        _connectingClients.Remove(id);
    }

    public bool HasConnectingClients() {
        return _connectingClients.Count > 0;
    }

    public void ClearConnectingClients() {
        _connectingClients.Clear();
    }
    
    /// <summary>
    /// Maps the transport type to a scene name; LocalDev and any unlisted value load "LocalDebug".
    /// The chosen type is stored afterwards, so netTransportType reflects the command-line override
    /// rather than the inspector value.
    /// </summary>
    void LoadNetScene(NetTransportType t) {
        // Debug Log
        {
            if (_debugLog) {
                Debug.Log($"Master.LoadNetScene: {t}");
            }
        }
        // ~Debug Log        
        if (t == NetTransportType.Steam) {
            SceneManager.LoadScene("Steam");
        } else if (t == NetTransportType.Uip) {
            SceneManager.LoadScene("Uip");
        } else if (t == NetTransportType.Urelay) {
            SceneManager.LoadScene("Urelay");
        } else if (t == NetTransportType.Steam480) {
            SceneManager.LoadScene("Steam480");
        } else if (t == NetTransportType.SteamSolo) {
            SceneManager.LoadScene("SteamSolo");
        } else {
            SceneManager.LoadScene("LocalDebug");
        }

        netTransportType = t;
    }
}

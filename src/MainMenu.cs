/*
 * Drives the top-level menu as a state machine: SetState swaps which stateScreens entry is active
 * and selects that state's default control from stateSelectable. The Home screen has its own
 * gamepad navigation over _mmSelectables, pruned in Awake to the buttons that are shown. Host and
 * join actions pick a network backend by checking the UipManager, SteamManager and UrelayManager
 * singletons in that order. Connecting actions switch to the Loading screen through SetLoad, and
 * other screens such as LoadGameUI reach this class through the static Instance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using UnityEngine.UI;


public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance;

    private bool _debugLog = false;
    #region Home
    [SerializeField] private Toggle friendsOnlyNew;
    [SerializeField] private Toggle friendsOnlyLoad;
    [SerializeField] private Toggle friendsOnlyJoin;
    [SerializeField] private Toggle forbidClientsRemoveFurnitureToggle;
    #endregion

    #region NewGame
    [SerializeField] private TMP_InputField hostIP;
    [SerializeField] private TMP_InputField newGameNameText;
    [SerializeField] private Button newGameButton;
    #endregion

    #region LoadGame
    [SerializeField] private Button loadGameButton;
    [SerializeField] private Button joinGameButton;

    [SerializeField] private Transform savedGamesRoot;
    [SerializeField] private SavedGameElement savedGameElementPrefab;
    private string _loadGameName;
    #endregion

    #region Avatar
    [SerializeField] private GameObject _avatarExclMark;
    #endregion

    [SerializeField] private MainMenuStateUI stateScreens;

    public AppSettingsMenu appSettingsMenu;
    public AvatarUI avatarUI;

    private bool _canNewGame;
    private bool _canLoadGame;

    [SerializeField] TextMeshProUGUI errorText;
    [SerializeField] TextMeshProUGUI loadText;
    [SerializeField] TextMeshProUGUI versionText;

    [UDictionary.Split(50f, 50f)]
    [SerializeField] StateSelectable stateSelectable;

    [SerializeField] private List<Selectable> _mmSelectables;
    private int _mmSelectedIndex = 0;
    [SerializeField] Image newGameButtonImg;
    [SerializeField] TextMeshProUGUI newGameButtonText;
    [SerializeField] Image loadGameButtonImg;
    [SerializeField] TextMeshProUGUI loadGameButtonText;
    [SerializeField] GameObject wishlistButton;

    private State state;
    private State prvState;
    /// <summary>
    /// Returns early when the state is unchanged, so OnStateChanged, with its screen swap and click
    /// sound, runs only on real transitions.
    /// </summary>
    public void SetState(State s)
    {
        if (_debugLog) Debug.Log($"Menu.SetState {s}");
        if (state == s) return;
        prvState = state;
        state = s;
        OnStateChanged(s);
    }

    /// <summary>
    /// Serves UI events that pass an int; the cast follows the State declaration order from 0, so 2
    /// is Home and 11 is JoinIP.
    /// </summary>
    public void SetState(int s)
    {
        SetState((State)s);
    }

    private void OnStateChanged(State s)
    {
        // Hides the previous screen before showing the new one; both states need an entry in
        // stateScreens.
        stateScreens[prvState].gameObject.SetActive(false);
        stateScreens[state].gameObject.SetActive(true);
        switch (s)
        {
            case State.Home:
                // Home reselects the last remembered main-menu button, so returning keeps the
                // gamepad position.
                _mmSelectables[_mmSelectedIndex].Select();
                break;
            case State.NewGame:
                // The New Game screen shows Master's current furniture setting each time it opens.
                forbidClientsRemoveFurnitureToggle.isOn = Master.Instance.forbidClientsRemoveFurniture;
                break;
            case State.SteamConnect:
                break;
            case State.SteamError:
                break;
            case State.LoadGame:
                break;
            case State.JoinGame:
                break;
            case State.Avatar:
                break;
            case State.Error:
                break;
        }

        if (stateSelectable.ContainsKey(s)) stateSelectable[s].Select();
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.mainMenu);
        Instance = this;
        if (_debugLog) Debug.Log("Menu.Awake");
        // state starts at the enum default 0, SteamConnect, so this is a real transition: it hides
        // the SteamConnect screen, shows Home and plays the click sound.
        SetState(State.Home);

        appSettingsMenu.onClose += OnSettingsClose;
        appSettingsMenu.gameObject.SetActive(false);
        avatarUI.onClose += OnSettingsClose;
        avatarUI.gameObject.SetActive(false);

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        friendsOnlyNew.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
        friendsOnlyJoin.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
        friendsOnlyLoad.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
        forbidClientsRemoveFurnitureToggle.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });

        // Because the join button is hidden before the filter below runs, offline play also drops
        // it from gamepad navigation when it is one of _mmSelectables.
        if (Master.Instance.isOffline) joinGameButton.gameObject.SetActive(false);

        // Walks backwards so RemoveAt does not shift the indices still to be visited.
        for (int i = _mmSelectables.Count - 1; i >= 0; i--)
        {
            if (!_mmSelectables[i].gameObject.activeSelf) _mmSelectables.RemoveAt(i);
        }

        // The null check lets scenes without this button skip it.
        if (wishlistButton != null) wishlistButton.SetActive(Master.Instance.isPrologue);
    }

    public void OnValidateSaveName(string text)
    {
        // An empty name is rejected before SaveManager is asked.
        _canNewGame = text != "" && SaveManager.Instance.IsSaveNameAvailable(text);
        newGameButton.interactable = _canNewGame;

        Color myColor = Color.white;
        // Full alpha when a game can be created, 0.25 to dim the button otherwise.
        myColor.a = _canNewGame ? 1.0f : 0.25f;
        newGameButtonImg.color = myColor;
        newGameButtonText.color = myColor;
    }

    private string GenNewGameName()
    {
        string presetName = "Tavern";
        // Tries Tavern0, Tavern1 and so on up to Tavern9998, returning the first name SaveManager
        // reports free; if all 9999 are taken it returns the bare preset.
        for (int i = 0; i < 9999; i++)
        {
            string newName = presetName + i;
            if (SaveManager.Instance.IsSaveNameAvailable(newName)) return newName;
        }
        return presetName;
    }

    void Start()
    {
        // The avatar marker shows only on a first launch whose random avatar has not been
        // generated yet.
        _avatarExclMark.SetActive(Master.Instance.isFirstLaunch && !Master.Instance.isFirstLaunchAvatarRandomGenDone);
        newGameNameText.text = GenNewGameName();
        AppSettingsManager.Instance.UpdNameIfEmpty(Master.Instance.platformPlayerName);
        versionText.text = "Version: " + Application.version;
    }

    void OnDestroy()
    {
        // Matches the subscriptions made in Awake.
        appSettingsMenu.onClose -= OnSettingsClose;
        avatarUI.onClose -= OnSettingsClose;
    }

    private void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad) GamepadInput();
    }

    private void GamepadInput()
    {
        if (state == State.Home)
        {
            int nextSelectedIndex = _mmSelectedIndex;
            if (Gamepad.Instance.GetDpadDownDown() || Gamepad.Instance.GetLSDownDown())
            {
                _mmSelectedIndex++;
                if (_mmSelectedIndex >= _mmSelectables.Count) _mmSelectedIndex = 0;
            }
            else if (Gamepad.Instance.GetDpadUpDown() || Gamepad.Instance.GetLSUpDown())
            {
                _mmSelectedIndex--;
                if (_mmSelectedIndex < 0) _mmSelectedIndex = _mmSelectables.Count - 1;
            }
            // Uses the same wrap-around as the load screens; only Home reads the gamepad here, and
            // other states ignore it.
            if (nextSelectedIndex != _mmSelectedIndex) _mmSelectables[_mmSelectedIndex].Select();

            // A or Return fires the onClick of the selected object's Button component, so every
            // entry kept in _mmSelectables needs one.
            if (Input.GetButtonDown("A") || Input.GetKeyDown(KeyCode.Return))
                _mmSelectables[_mmSelectedIndex].GetComponent<Button>().onClick.Invoke();
        }
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void NewGame()
    {
        // editorFastStart skips the name check.
        if (!_canNewGame && !AppSettingsManager.Instance.appSettings.system.editorFastStart) return;
        // The save is created under the lower-cased name, so Tavern3 becomes tavern3.
        SaveManager.Instance.NewGame(newGameNameText.text.ToLower());
        bool fo = friendsOnlyNew.isOn;
        HostGame(fo);
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    public void OnSavedGameSelected(string s)
    {
        _loadGameName = s;
    }

    public void LoadGame()
    {
        if (!_canLoadGame) return;
        SaveManager.Instance.LoadGame(_loadGameName, "");
        bool fo = friendsOnlyLoad.isOn;
        HostGame(fo);
        SetLoad();
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    public void HostGame(bool fo)
    {
        // The first backend singleton found wins, in the order UipManager, SteamManager,
        // UrelayManager; if none exists an error is logged and nothing starts. fo reaches only the
        // Steam and relay backends.
        if (UipManager.Instance != null)
        {
            UipManager.Instance.StartHost(false);
            SetLoad();
        }
        else if (SteamManager.Instance != null)
        {
            SteamManager.Instance.StartHostAsync(fo);
            SetLoad();
        }
        else if (UrelayManager.Instance != null)
        {
            UrelayManager.Instance.StartHost(fo);
            SetLoad();
        }
        else
        {
            Debug.LogError("MainMenu.HostGame");
        }
    }

    public void JoinGame()
    {
        if (UipManager.Instance != null)
        {
            // With UipManager, LocalDev connects to the loopback address at once and Uip opens the
            // IP entry screen; any other transport type does nothing beyond the click sound.
            if (Master.Instance.netTransportType == Master.NetTransportType.LocalDev)
            {
                SetLoad();
                // The LocalDev transport always joins a host on the same machine.
                UipManager.Instance.StartClient("127.0.0.1");
            }
            else if (Master.Instance.netTransportType == Master.NetTransportType.Uip) SetState(State.JoinIP);
        }
        else if (SteamManager.Instance != null)
        {
            SetState(State.JoinGame);
        }
        else if (UrelayManager.Instance != null)
        {
            SetState(State.JoinRelay);
        }
        else
        {
            Debug.LogError("MainMenu.JoinGame");
        }

        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    public void SettingsOpen()
    {
    }

    private void OnSettingsClose()
    {
        // Both the settings menu and the avatar screen return to Home when closed.
        SetState(State.Home);
    }

    public void LocalHost()
    {
        UipManager.Instance.StartHost(false);
        SetLoad();
    }

    public void LocalJoin()
    {
        UipManager.Instance.StartClient("127.0.0.1");
        SetLoad();
    }

    public void SetError(string e)
    {
        errorText.text = e;
        SetState(State.Error);
    }

    public void SetLoad(string s = "")
    {
        // An empty message shows Connecting..., and the state check lets repeated calls just
        // update the text.
        loadText.text = s != "" ? s : "Connecting...";
        if(state != State.Loading) SetState(State.Loading);
    }

    public void SteamHost()
    {
        if (_debugLog) Debug.Log("Menu.SteamHost");
        NetManager.Instance.SteamHost();
    }

    public void UtpHost()
    {
        if (_debugLog) Debug.Log("Menu.UtpHost");
        UipManager.Instance.StartHost(false);
        SetLoad();
    }

    public void UtpJoin()
    {
        if (_debugLog) Debug.Log("Menu.UtpJoin");

        // The Loading screen is shown before the join starts.
        SetLoad();

        NetManager.Instance.UTPJoin(hostIP.text);
    }

    public void NewFriendsOnlyToggle()
    {
        friendsOnlyNew.isOn = !friendsOnlyNew.isOn;
    }

    public void Wishlist()
    {
        Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID/");
    }

    public void JoinIP()
    {
        SetLoad();
        UipManager.Instance.StartClient(hostIP.text);
    }

    public void ForbidClientsRemoveFurniture(bool v)
    {
        Master.Instance.forbidClientsRemoveFurniture = v;
    }

    public void ForbidClientsRemoveFurnitureToggle()
    {
        forbidClientsRemoveFurnitureToggle.isOn = !forbidClientsRemoveFurnitureToggle.isOn;
    }

    /// <summary>
    /// Non-generic subclasses give Unity's serializer a concrete type for these state-keyed maps.
    /// </summary>
    [System.Serializable] public class MainMenuStateUI : UDictionary<MainMenu.State, RectTransform> { }

    [System.Serializable] public class StateSelectable : UDictionary<MainMenu.State, Selectable> { }

    /// <summary>
    /// Values are numbered by position, so reordering them changes what SetState(int) selects for a
    /// given number.
    /// </summary>
    public enum State : byte
    {
        SteamConnect,
        SteamError,
        Home,
        Settings,
        NewGame,
        LoadGame,
        JoinGame,
        Avatar,
        Error,
        Loading,
        JoinRelay,
        JoinIP
    }
}

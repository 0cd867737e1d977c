/*
 * Drives the in-game pause menu as a singleton state machine. SetState records the previous state
 * and calls OnStateChanged, which hides all five panels, shows the one for the new state and sets
 * a matching PlayerInventory state. Each frame after the local player spawns, unless a minigame is
 * running, Escape or the gamepad Start button moves between gameplay, the home menu and its
 * submenus, and direction keys move a wrapping selection through the home menu's buttons. The
 * local-player-spawn event enters Game and starts listening for inventory returns to Play; on the
 * server, saves relabel the save button and a relay lobby code is shown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Unity.Netcode;
public class GameMenu : MonoBehaviour
{
    /// <summary>
    /// Set once by the first Awake; a later instance logs an error and leaves this reference
    /// unchanged.
    /// </summary>
    public static GameMenu Instance;
    private bool _debugLog = false;
    public enum State { Waiting, Game, MenuHome, MenuSettings, MenuPlayers, MenuConfirmExit }
    /// <summary>
    /// Starts as Waiting, the enum's first value, for which OnStateChanged shows no panel.
    /// </summary>
    private State state;
    private State prvState;
    [SerializeField] private GameObject uiGame;
    [SerializeField] private GameObject uiMenuHome;
    [SerializeField] private GameObject uiMenuSettings;
    [SerializeField] private GameObject uiMenuPlayers;
    [SerializeField] private GameObject uiMenuConfirmExit;

    /// <summary>
    /// Returns early when s equals the current state, so panels are not rebuilt and the home
    /// selection is not reset by a repeated call.
    /// </summary>
    public void SetState(State s)
    {
        if (_debugLog)
            Debug.Log(string.Format("GameMenu.SetState {0}", s));
        if (state == s)
            return;
        prvState = state;
        state = s;
        OnStateChanged(s);
    }
    private void OnStateChanged(State s)
    {
        // Every panel is hidden first, so exactly one is visible afterwards, or none for Waiting.
        uiGame.SetActive(false);
        uiMenuHome.SetActive(false);
        uiMenuSettings.SetActive(false);
        uiMenuPlayers.SetActive(false);
        uiMenuConfirmExit.SetActive(false);
        switch (s)
        {
            case State.Game:
                uiGame.SetActive(true);
                // A player at 0 hp returns to the Dead inventory state instead of Play.
                if (PlayerNet.Instance.hp.Value == 0)
                    PlayerInventory.Instance.SetState(PlayerInventory.State.Dead);
                else
                    PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
                break;
            case State.MenuHome:
                uiMenuHome.SetActive(true);
                // Entering the home menu always restarts the selection at the first remaining
                // button; this needs at least one active entry left in _gmSelectables after Awake.
                _gmSelectedIndex = 0;
                _gmSelectables[0].Select();
                // Restores the normal save label, which OnGameSaved replaces after a save.
                LocalizedString ls = new LocalizedString { TableReference = "UI", TableEntryReference = "Save" };
                saveGameButtonText.text = ls.GetLocalizedString();
                PlayerInventory.Instance.SetState(PlayerInventory.State.Menu);
                break;
            case State.MenuSettings:
                uiMenuSettings.SetActive(true);
                PlayerInventory.Instance.SetState(PlayerInventory.State.Menu);
                break;
            case State.MenuPlayers:
                uiMenuPlayers.SetActive(true);
                PlayerInventory.Instance.SetState(PlayerInventory.State.Menu);
                break;
            case State.MenuConfirmExit:
                uiMenuConfirmExit.SetActive(true);
                PlayerInventory.Instance.SetState(PlayerInventory.State.Menu);
                break;
        }
        // Menus unlock and show the cursor for mouse use; under gamepad the cursor stays as it
        // was. Entering Game does not change the cursor here.
        if (s != State.Game && !Master.Instance.isGamepadActive)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.gameMenu);
        if (_debugLog)
            Debug.Log("GameMenu.Awake");
        if (Instance != null) 
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
        // Only the host or server gets a save button.
        saveButton.gameObject.SetActive(NetworkManager.Singleton.IsServer);
        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        // Removing hidden buttons, including the save button on clients, keeps index wrapping on
        // visible entries only.
        for (int i = _gmSelectables.Count - 1; i >= 0; i--)
        {
            if (!_gmSelectables[i].gameObject.activeSelf)
                _gmSelectables.RemoveAt(i);
        }
        _playerUI = GetComponent<PlayerUI>();
    }
    private void Start()
    {
        if (_debugLog)
            Debug.Log(string.Format("GameMenu.Start {0}", state));
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        appSettingsMenu.onClose += ShowMenuHome;
        // Subscribes to save completion only on the server, matching the condition checked in
        // OnDestroy.
        if (NetworkManager.Singleton.IsServer)
            SaveManager.Instance.onGameSaved += OnGameSaved;
        // The lobby code and its copy button appear only for a server using the Urelay transport.
        if (Master.Instance.netTransportType == Master.NetTransportType.Urelay && NetworkManager.Singleton.IsServer)
        {
            _lobbyCodeTMP.text = UrelayManager.Instance.lobby.LobbyCode;
            _lobbyCodeButton.gameObject.SetActive(true);
        }
    }
    private void OnDestroy()
    {
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        appSettingsMenu.onClose -= ShowMenuHome;
        // onState is subscribed in OnLocalPlayerSpawn, so it is only removed if that spawn
        // happened.
        if (PlayerManager.Instance.isLocalPlayerSpawned)
            PlayerInventory.Instance.onState -= OnPlayerState;
        // Skipped while the application quits, and only unsubscribed where Start subscribed, that
        // is, on the server.
        if (!Master.Instance.isApplicationQuitting && NetworkManager.Singleton.IsServer)
            SaveManager.Instance.onGameSaved -= OnGameSaved;
    }
    
    [SerializeField] AppSettingsMenu appSettingsMenu;
    /// <summary>
    /// Objects switched on once the local player has spawned.
    /// </summary>
    public GameObject[] activateOnLocalPlayerSpawn;
    [SerializeField] KeyIcons keyIcons;
    [SerializeField] Button _lobbyCodeButton;
    [SerializeField] TextMeshProUGUI _lobbyCodeTMP;
    private void Update()
    {    
        // No menu input is handled before the local player exists or while a minigame owns input.
        if (!PlayerManager.Instance.isLocalPlayerSpawned)
            return;
        if (PlayerInventory.Instance.state == PlayerInventory.State.Minigame)
            return;
        KbmInput();
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
            GamepadInput();
    }
    private void KbmInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Pressing Escape marks keyboard and mouse as the active input again.
            Master.Instance.isGamepadActive = false;
            // Any inventory state other than Play, Menu or Dead, such as an open inventory panel,
            // is closed to Play first. OnPlayerState then switches this menu to Game, so one press
            // closes the panel without opening the menu.
            if (PlayerInventory.Instance.state != PlayerInventory.State.Play && PlayerInventory.Instance.state != PlayerInventory.State.Menu && PlayerInventory.Instance.state != PlayerInventory.State.Dead)
            {
                PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
                return;
            }
            if (state == State.Game)
            {
                SetState(State.MenuHome);
                return;
            }
            if (state == State.MenuHome)
            {
                SetState(State.Game);
                return;
            }
            // Submenus step back to the home menu. Waiting ignores Escape.
            if (state == State.MenuSettings || state == State.MenuPlayers || state == State.MenuConfirmExit)
                SetState(State.MenuHome);

        }
        // Home-menu navigation also runs on the same frame as an Escape press that led back to
        // MenuHome.
        if (state == State.MenuHome)
        {
            int curInd = _gmSelectedIndex;
            // Down moves forward with wrap: with 4 buttons, index 3 goes to 0, and Up from 0 goes
            // to 3. The configured backward and forward movement keys double as down and up.
            if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.backward) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                _gmSelectedIndex++;
                if (_gmSelectedIndex >= _gmSelectables.Count)
                    _gmSelectedIndex = 0;
            }
            else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.forward) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                _gmSelectedIndex--;
                if (_gmSelectedIndex < 0)
                    _gmSelectedIndex = _gmSelectables.Count - 1;
            }
            // Select is only called when the index changed, so the highlight is not reapplied
            // every frame.
            if (curInd != _gmSelectedIndex)
                _gmSelectables[_gmSelectedIndex].Select();
            // Return activates the selected entry by invoking its Button's onClick, so each entry
            // needs a Button component.
            if (Input.GetKeyDown(KeyCode.Return))
                _gmSelectables[_gmSelectedIndex].GetComponent<Button>().onClick.Invoke();
        }
    }
    private void GamepadInput()
    {
        // Mirrors the Escape handling for the Start button, but does not change Master's gamepad
        // flag.
        if (Input.GetButtonDown("Start"))
        {
            if (PlayerInventory.Instance.state != PlayerInventory.State.Play && PlayerInventory.Instance.state != PlayerInventory.State.Menu && PlayerInventory.Instance.state != PlayerInventory.State.Dead)
            {
                PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
                return;
            }
            if (state == State.Game)
            {
                SetState(State.MenuHome);
                return;
            }
            if (state == State.MenuHome)
            {
                SetState(State.Game);
                return;
            }
            if (state == State.MenuSettings || state == State.MenuPlayers || state == State.MenuConfirmExit)
                SetState(State.MenuHome);

        }
        if (state == State.MenuHome)
        {
            int curInd = _gmSelectedIndex;
            if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
            {
                _gmSelectedIndex++;
                if (_gmSelectedIndex >= _gmSelectables.Count)
                    _gmSelectedIndex = 0;
            }
            else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
            {
                _gmSelectedIndex--;
                if (_gmSelectedIndex < 0)
                    _gmSelectedIndex = _gmSelectables.Count - 1;
            }
            if (curInd != _gmSelectedIndex)
                _gmSelectables[_gmSelectedIndex].Select();
            if (Input.GetButtonDown("A"))
                _gmSelectables[_gmSelectedIndex].GetComponent<Button>().onClick.Invoke();
            // In the home menu, B closes the menu straight back to gameplay.
            if (Input.GetButtonDown("B"))
                SetState(State.Game);
        }
    }

    public void ShowGame()
    {
        SetState(State.Game);
    }
    public void ShowMenuHome()
    {
        SetState(State.MenuHome);
    }
    public void ShowMenuSettings()
    {
        SetState(State.MenuSettings);
    }
    public void ShowMenuPlayers()
    {
        SetState(State.MenuPlayers);
    }
    public void ShowMenuConfirmExit()
    {
        // Only the server is asked to confirm; a client leaves at once.
        if (NetworkManager.Singleton.IsServer)
            SetState(State.MenuConfirmExit);
        else
            Game.Instance.Exit();
    }
    public void Exit()
    {
        Game.Instance.Exit();
    }

    /// <summary>
    /// Called when PlayerManager reports the local player spawn. It enables PlayerUI, enters
    /// gameplay and starts following inventory state changes.
    /// </summary>
    private void OnLocalPlayerSpawn()
    {
        _playerUI.enabled = true;
        SetState(State.Game);
        PlayerInventory.Instance.onState += OnPlayerState;
        foreach (GameObject go in activateOnLocalPlayerSpawn)
            go.SetActive(true);
    }
    /// <summary>
    /// Only a return to Play forces the menu into Game; other inventory states leave the menu state
    /// unchanged.
    /// </summary>
    private void OnPlayerState(PlayerInventory.State s)
    {
        if (s == PlayerInventory.State.Play)
            SetState(State.Game);
    }

    public void SaveGame()
    {
        SaveManager.Instance.SaveGame();
    }

    PlayerUI _playerUI = null;
    [SerializeField] TextMeshProUGUI saveGameButtonText;
    [SerializeField] Button saveButton;

    [SerializeField] List<Selectable> _gmSelectables;
    int _gmSelectedIndex;
    /// <summary>
    /// Looks up the key bound to the action in keyIcons.keyPress. With hold set, holdIndexOffset is
    /// added: an entry of 12 with an offset of 40 gives 52. An unmapped key returns 0.
    /// </summary>
    public int GetKeyAtlasIndex(AppSettings.Key key, bool hold = false)
    {
        KeyCode keyCode = AppSettingsManager.Instance.GetKeyCode(key);
        if (keyIcons.keyPress.ContainsKey(keyCode))
        {
            if (hold)
                return keyIcons.keyPress[keyCode] + keyIcons.holdIndexOffset;
            else
                return keyIcons.keyPress[keyCode];
        }
        return 0;
    }
    /// <summary>
    /// Returns the sprite at that position in the sprite asset's glyph table and true, or null and
    /// false when the index is at or past the table's count. If the glyph's own index differs from
    /// its position, an error is logged but the sprite is still returned.
    /// </summary>
    public bool TryGetKeySpriteByIndex(int index, out Sprite s)
    {
        if (index < keyIcons.spriteAsset.spriteGlyphTable.Count)
        {
            s = keyIcons.spriteAsset.spriteGlyphTable[index].sprite;
            if (keyIcons.spriteAsset.spriteGlyphTable[index].index != index)
                Debug.LogError(string.Format("GameMenu.TryGetKeySpriteByIndex index req={0}, real={1}", index, keyIcons.spriteAsset.spriteGlyphTable[index].index));
            return true;
        }
        s = null;
        return false;
    }
    public void CopyLobbyCode()
    {
        // Copies the displayed lobby code to the system clipboard.
        GUIUtility.systemCopyBuffer = _lobbyCodeTMP.text;
    }
    /// <summary>
    /// After a save, the save button shows the GameSave entry until MenuHome is entered again.
    /// </summary>
    private void OnGameSaved()
    {
        LocalizedString ls = new LocalizedString { TableReference = "UI", TableEntryReference = "GameSave" };
        saveGameButtonText.text = ls.GetLocalizedString();
    }
}

/*
 * Rebuilds one SavedGameElement row per save listed by SaveManager and tracks which save is
 * chosen. From there the save can be loaded, deleted after a confirmation overlay, or opened in
 * the backup panel. The static Instance and public gameName let the backup panel read the chosen
 * save and close itself. Load, Delete and Backups stay disabled and dimmed until
 * OnSavedGameSelected reports a row. Two overlay flags make gamepad input modal: the confirm
 * overlay takes only A and B, and the backup panel takes it all.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class LoadGameUI : MonoBehaviour
{
    public static LoadGameUI Instance;

    private bool _debugLog = false;
    [SerializeField] private Toggle friendsOnlyLoad;

    [SerializeField] private Button loadGameButton;
    [SerializeField] private Image loadGameButtonImg;
    [SerializeField] private TextMeshProUGUI loadGameButtonText;

    [SerializeField] private Button deleteGameButton;
    [SerializeField] private Image deleteGameButtonImg;
    [SerializeField] private TextMeshProUGUI deleteGameButtonText;

    [SerializeField] private GameObject confirmDeleteUI;
    [SerializeField] TextMeshProUGUI confirmDeleteText;

    [SerializeField] private GameObject loadBackupUI;

    [SerializeField] private Button backupsButton;
    [SerializeField] private Image backupsButtonImg;
    [SerializeField] private TextMeshProUGUI backupsButtonText;

    [SerializeField] private Toggle forbidClientsRemoveFurnitureToggle;

    [SerializeField] private Transform savedGamesRoot;
    [SerializeField] private SavedGameElement savedGameElementPrefab;
    private Dictionary<string, SavedGameElement> savedGameElements;
    [System.NonSerialized] public string gameName;
    private bool _canLoadGame;
    private bool _isConfirmDeleteScreen;
    private bool _isLoadBackupScreen;

    [SerializeField] private List<Selectable> _selectables;
    private int _selectedIndex = 0;

    private string _nextSelected = "";

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.mainMenu);
        // Last Awake wins; the backup panel reaches this screen only through this field.
        Instance = this;
        savedGameElements = new Dictionary<string, SavedGameElement>();
        _selectables = new List<Selectable>();
        forbidClientsRemoveFurnitureToggle.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
    }

    private void OnEnable()
    {
        // Rebuilds the list first; each Hide call then closes its overlay, clears its flag and
        // queues a reselection of the first record, so the screen opens with no overlay up.
        UpdSavedGames();
        HideConfirmDelete();
        HideLoadBackup();

        forbidClientsRemoveFurnitureToggle.isOn = Master.Instance.forbidClientsRemoveFurniture;
    }

    private void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad) GamepadInput();
    }

    private void GamepadInput()
    {
        // While the confirm overlay is up only A (delete) and B (cancel) are read; returning keeps
        // the same press from also loading or going home.
        if (_isConfirmDeleteScreen)
        {
            if (Input.GetButtonDown("A")) DeleteSelectedGameSave();
            if (Input.GetButtonDown("B")) HideConfirmDelete();
            return;
        }

        // The backup panel handles its own input while open, so this screen reads none.
        if (_isLoadBackupScreen) return;

        if (_selectables.Count > 0)
        {
            int nextSelectedIndex = _selectedIndex;
            if (Gamepad.Instance.GetDpadDownDown() || Gamepad.Instance.GetLSDownDown())
            {
                _selectedIndex++;
                if (_selectedIndex >= _selectables.Count) _selectedIndex = 0;
            }
            else if (Gamepad.Instance.GetDpadUpDown() || Gamepad.Instance.GetLSUpDown())
            {
                _selectedIndex--;
                if (_selectedIndex < 0) _selectedIndex = _selectables.Count - 1;
            }
            // Index wraps at both ends: Up from 0 with four rows lands on 3.
            if (nextSelectedIndex != _selectedIndex) _selectables[_selectedIndex].Select();
        }

        if (Input.GetButtonDown("A")) LoadGame();
        if (Input.GetButtonDown("B")) MainMenu.Instance.SetState(MainMenu.State.Home);
        // A, X and R1 do nothing until a save is chosen, since LoadGame, ShowConfirmDelete and
        // ShowLoadBackup each check _canLoadGame first.
        if (Input.GetButtonDown("X")) ShowConfirmDelete();
        if (Input.GetButtonDown("Y")) FriendsOnlyToggle();
        if (Input.GetButtonDown("R1")) ShowLoadBackup();
        if (Input.GetButtonDown("L1")) ForbidClientsRemoveFurnitureToggle();
    }

    public void UpdSavedGames()
    {
        if (_debugLog) Debug.Log("LoadGameUI.UpdSavedGames");
        // SaveManager refreshes its savedGames list here, before it is enumerated below.
        SaveManager.Instance.UpdSaveGames();
        savedGameElements.Clear();
        _selectables.Clear();
        _selectedIndex = 0;
        // Nothing is selected until a record is: Load, Delete and Backups wait for it.
        gameName = "";
        _canLoadGame = false;
        loadGameButton.interactable = deleteGameButton.interactable = backupsButton.interactable = false;
        Color offColor = Color.white;
        offColor.a = 0.25f;
        loadGameButtonImg.color = loadGameButtonText.color = deleteGameButtonImg.color = deleteGameButtonText.color = backupsButtonImg.color = backupsButtonText.color = offColor;

        foreach (Transform box in savedGamesRoot) Destroy(box.gameObject);

        bool first = true;
        foreach (string sgn in SaveManager.Instance.savedGames)
        {
            SavedGameElement sgo = Instantiate(savedGameElementPrefab, savedGamesRoot, false);
            sgo.Set(sgn, OnSavedGameSelected);
            savedGameElements.Add(sgn, sgo);
            _selectables.Add(sgo.selectable);
            if (first)
            {
                // Only the first save's name is kept; SelectRecord later selects its row.
                _nextSelected = sgn;
                first = false;
            }
            if (_debugLog) Debug.Log("- " + sgn);
        }

        if (_debugLog) Debug.Log($"- first={first}, _nextSelected={_nextSelected}");
        if (!first) StartCoroutine(SelectRecord());
    }

    IEnumerator SelectRecord()
    {
        // Runs after Unity's deferred destroys of the old rows. When the stored name is no longer
        // in the dictionary, as after deleting the last save, nothing is selected.
        yield return new WaitForEndOfFrame();
        if (savedGameElements.ContainsKey(_nextSelected))
        {
            savedGameElements[_nextSelected].Select();
        }
    }

    public void OnSavedGameSelected(string s)
    {
        if (_debugLog) Debug.Log("LoadGameUI.OnSavedGameSelected " + s);
        gameName = s;
        _canLoadGame = true;
        Color myColor = Color.white;
        myColor.a = _canLoadGame ? 1.0f : 0.25f;
        loadGameButton.interactable = _canLoadGame;
        loadGameButtonImg.color = myColor;
        loadGameButtonText.color = myColor;
        deleteGameButton.interactable = _canLoadGame;
        deleteGameButtonImg.color = myColor;
        deleteGameButtonText.color = myColor;
        backupsButton.interactable = _canLoadGame;
        backupsButtonImg.color = myColor;
        backupsButtonText.color = myColor;
        // Syncs the gamepad index with a row chosen by other means; an unknown name falls back to
        // 0.
        _selectedIndex = savedGameElements.ContainsKey(s) ? _selectables.IndexOf(savedGameElements[s].selectable) : 0;
    }

    public void LoadGame()
    {
        if (!_canLoadGame) return;
        if (_debugLog) Debug.Log("LoadGameUI.LoadGame");
        // This screen passes an empty second argument for the chosen save itself; the backup panel
        // passes a backup key there instead.
        SaveManager.Instance.LoadGame(gameName, "");
        // The toggle value is copied into Master only when a game is actually loaded.
        Master.Instance.forbidClientsRemoveFurniture = forbidClientsRemoveFurnitureToggle.isOn;
        bool fo = friendsOnlyLoad.isOn;
        MainMenu.Instance.HostGame(fo);
        MainMenu.Instance.SetLoad();
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    public void FriendsOnlyToggle()
    {
        friendsOnlyLoad.isOn = !friendsOnlyLoad.isOn;
    }

    public void ForbidClientsRemoveFurnitureToggle()
    {
        forbidClientsRemoveFurnitureToggle.isOn = !forbidClientsRemoveFurnitureToggle.isOn;
    }

    public void ShowConfirmDelete()
    {
        if (!_canLoadGame) return;
        if (_debugLog) Debug.Log("LoadGameUI.ShowConfirmDelete " + gameName);
        // The save name is passed as the format argument of the ConfirmDelete entry in the UI
        // table.
        LocalizedString localiz = new LocalizedString("UI", "ConfirmDelete");
        localiz.Arguments = new object[] { gameName };
        confirmDeleteText.text = localiz.GetLocalizedString();
        confirmDeleteUI.SetActive(true);
        _isConfirmDeleteScreen = true;
    }

    public void HideConfirmDelete()
    {
        confirmDeleteUI.SetActive(false);
        _isConfirmDeleteScreen = false;
        StartCoroutine(SelectRecord());
    }

    public void DeleteSelectedGameSave()
    {
        if (_debugLog) Debug.Log("LoadGameUI.DeleteSelectedGameSave " + gameName);
        // Order matters: the save is deleted and the list is rebuilt from SaveManager, which also
        // clears gameName and dims the buttons. Only then is the overlay hidden and the new first
        // row reselected.
        SaveManager.Instance.Delete(gameName, true);
        UpdSavedGames();
        HideConfirmDelete();
    }

    public void ShowLoadBackup()
    {
        // Requires a chosen save, since the backup panel rebuilds from gameName.
        if (!_canLoadGame) return;
        if (_debugLog) Debug.Log("LoadGameUI.ShowLoadBackup " + gameName);
        loadBackupUI.SetActive(true);
        _isLoadBackupScreen = true;
    }

    public void HideLoadBackup()
    {
        // Called by the backup panel's B button as well as OnEnable; it clears the flag that
        // blocks this screen's input and reselects the stored first row.
        loadBackupUI.SetActive(false);
        _isLoadBackupScreen = false;
        StartCoroutine(SelectRecord());
    }
}

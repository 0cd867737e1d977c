/*
 * Lists the backups SaveManager holds for the save chosen in LoadGameUI, one SavedGameElement row
 * each, and loads the picked backup as a hosted game. The save name is read from
 * LoadGameUI.Instance on every rebuild, so it must be set before this panel is enabled. Picking a
 * row stores its backup key and unlocks Load. LoadGame then hands the name and key to SaveManager,
 * copies the furniture toggle into Master and starts hosting. Gamepad input is polled each frame
 * and moves through the rows with wrap-around.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadBackupUI : MonoBehaviour
{
    private bool _debugLog = false;
    [SerializeField] private Toggle friendsOnlyLoad;

    [SerializeField] private Button loadGameButton;
    [SerializeField] private Image loadGameButtonImg;
    [SerializeField] private TextMeshProUGUI loadGameButtonText;

    [SerializeField] private Toggle forbidClientsRemoveFurnitureToggle;

    [SerializeField] private Transform savedGamesRoot;
    [SerializeField] private SavedGameElement savedGameElementPrefab;
    private Dictionary<string, SavedGameElement> savedGameElements;
    private string _selectedBackupDate;
    private bool _canLoadGame;
    private bool _isConfirmDeleteScreen;

    [SerializeField] private List<Selectable> _selectables;
    private int _selectedIndex = 0;

    private string _nextSelected = "";

    private void Awake()
    {
        // Logging is on only when logNothing is false and either logAll or the mainMenu category
        // is set.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.mainMenu);
        savedGameElements = new Dictionary<string, SavedGameElement>();
        _selectables = new List<Selectable>();
        friendsOnlyLoad.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
        forbidClientsRemoveFurnitureToggle.onValueChanged.AddListener(delegate { FmodManager.Instance.Play(SoundEvent.UICheck); });
    }

    private void OnEnable()
    {
        // Starts from the value in Master; assigning isOn fires onValueChanged, so a changed value
        // also plays the click sound.
        forbidClientsRemoveFurnitureToggle.isOn = Master.Instance.forbidClientsRemoveFurniture;
        UpdSavedGames();
    }

    private void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad) GamepadInput();
    }


    private void GamepadInput() 
    {
        if (_selectables.Count > 0)
        {
            int nextSelectedIndex = _selectedIndex;
            if (Gamepad.Instance.GetDpadDownDown() || Gamepad.Instance.GetLSDownDown())
            {
                _selectedIndex++;
                // Wraps at both ends: with three rows, Down from index 2 gives 3, which resets to
                // 0; Up from 0 gives -1, which becomes 2.
                if (_selectedIndex >= _selectables.Count) _selectedIndex = 0;
            }
            else if (Gamepad.Instance.GetDpadUpDown() || Gamepad.Instance.GetLSUpDown())
            {
                _selectedIndex--;
                if (_selectedIndex < 0) _selectedIndex = _selectables.Count - 1;
            }
            if (nextSelectedIndex != _selectedIndex) _selectables[_selectedIndex].Select();
        }

        if (Input.GetButtonDown("A")) LoadGame();
        // B closes this panel through LoadGameUI, which also clears the flag that keeps that
        // screen from reading input meanwhile.
        if (Input.GetButtonDown("B")) LoadGameUI.Instance.HideLoadBackup();
        if (Input.GetButtonDown("Y")) FriendsOnlyToggle();
        if (Input.GetButtonDown("L1")) ForbidClientsRemoveFurnitureToggle();
    }

    public void UpdSavedGames()
    {
        if(_debugLog) Debug.Log("LoadBackupUI.UpdSavedGames " + LoadGameUI.Instance.gameName);
        var backups = SaveManager.Instance.GetBackups(LoadGameUI.Instance.gameName);
        savedGameElements.Clear();
        _selectables.Clear();
        _selectedIndex = 0;

        // Unity defers Destroy, so the old rows stay in the hierarchy until the frame ends; the
        // dictionary and list were already emptied above.
        foreach (Transform box in savedGamesRoot) Destroy(box.gameObject);

        bool first = true;
        foreach (string sgn in backups)
        {
            SavedGameElement sgo = Instantiate(savedGameElementPrefab, savedGamesRoot, false);
            sgo.Set(sgn, OnSavedGameSelected);
            // Dictionary.Add throws if the same backup name appears twice.
            savedGameElements.Add(sgn, sgo);
            _selectables.Add(sgo.selectable);
            if (first)
            {
                _nextSelected = sgn;
                first = false;
            }
            if (_debugLog) Debug.Log("- " + sgn);
        }

        if (_debugLog) Debug.Log($"- first={first}, _nextSelected={_nextSelected}");
        // Runs only when at least one row was built; with no backups nothing is selected.
        if (!first) StartCoroutine(SelectRecord());
    }

    IEnumerator SelectRecord()
    {
        // Waiting to the end of the frame lets the deferred destroys finish before the first row
        // is selected.
        yield return new WaitForEndOfFrame();
        if (savedGameElements.ContainsKey(_nextSelected))
        {
            savedGameElements[_nextSelected].Select();
        }
    }

    public void OnSavedGameSelected(string s)
    {
        if (_debugLog) Debug.Log("LoadBackupUI.OnSavedGameSelected " + s);
        _selectedBackupDate = s;
        _canLoadGame = true;
        Color myColor = Color.white;
        myColor.a = _canLoadGame ? 1.0f : 0.25f;
        loadGameButton.interactable = _canLoadGame;
        loadGameButtonImg.color = myColor;
        loadGameButtonText.color = myColor;
        // Keeps the gamepad index in step with rows picked by other means, so the next D-pad press
        // moves from the picked row; an unknown key falls back to index 0.
        _selectedIndex = savedGameElements.ContainsKey(s) ? _selectables.IndexOf(savedGameElements[s].selectable) : 0;
    }

    public void LoadGame()
    {
        if (!_canLoadGame) return;
        if (_debugLog) Debug.Log("LoadBackupUI.LoadGame");
        // Unlike LoadGameUI, which passes an empty string here, this passes the chosen backup key
        // as the second argument.
        SaveManager.Instance.LoadGame(LoadGameUI.Instance.gameName, _selectedBackupDate);
        Master.Instance.forbidClientsRemoveFurniture = forbidClientsRemoveFurnitureToggle.isOn;
        bool fo = friendsOnlyLoad.isOn;
        // HostGame already switches to the loading screen; SetLoad afterwards only resets the
        // status text, because it skips SetState when the state is already Loading.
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
}

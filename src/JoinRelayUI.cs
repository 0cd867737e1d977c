/*
 * Drives the join panel for relay lobbies, which offers two routes: typing a six-character lobby
 * code, or picking from a queried lobby list. Refresh clears the old rows and asks UrelayManager
 * for lobbies. Results come back later through the onLobbyQuery event, and OnLobbyQuery turns them
 * into rows and auto-selects the first. A click on a row calls back into OnLobbySelect, which
 * records that lobby and enables joining only when it has a free slot. While the list tab is
 * active and gamepad input is allowed, the d-pad or left stick cycles focus through the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

public class JoinRelayUI : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake from the shared DebugLog flags, and gates every Debug.Log in this class.
    /// </summary>
    private bool _debugLog;

    [SerializeField] private GameObject _lobbyListEmpty;
    [SerializeField] private GameObject _hostListContainer;
    [SerializeField] private UnityLobbyListElement _unityLobbyListElementPrefab;
    [SerializeField] private Button _lobbyRefresh;
    /// <summary>
    /// Rows currently shown, keyed by lobby Id; Add throws if one query returns the same Id twice.
    /// </summary>
    private Dictionary<string, UnityLobbyListElement> _hostListElements = new();
    private float _waitTimeLobbyRequest = 3.0f;
    private float _lastTimeLobbyRequest;

    [SerializeField] private Button _joinByCodeButton;
    private bool _canJoinByCode;
    [SerializeField] private Image _joinByCodeButtonImg;
    [SerializeField] private TextMeshProUGUI _joinByCodeButtonText;

    [SerializeField] private Button _joinSelectedButton;
    private bool _canJoinSelected;
    [SerializeField] private Image _joinSelectedButtonImg;
    [SerializeField] private TextMeshProUGUI _joinSelectedButtonText;

    [SerializeField] private TMP_InputField _lobbyCodeTMP;
    private Lobby _selectedLobby;
    private bool _hasSelectedLobby;
    private bool _isListTab;

    /// <summary>
    /// Focus order for gamepad navigation, with one entry per row in creation order. Awake
    /// reassigns it, so any Inspector contents are discarded.
    /// </summary>
    [SerializeField] private List<Selectable> _selectables;
    private int _selectedIndex;

    private void Awake()
    {
        _debugLog = (!DebugLog.Instance.logNothing) && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);
        _selectables = new List<Selectable>();
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so query results are handled even while
        // the panel is disabled.
        UrelayManager.Instance.onLobbyQuery += OnLobbyQuery;
    }

    private void OnEnable()
    {
        _lobbyCodeTMP.Select();
    }

    private void OnDestroy()
    {
        UrelayManager.Instance.onLobbyQuery -= OnLobbyQuery;
    }

    private void Update()
    {
        if (AppSettingsManager.Instance.appSettings.input.disableGamepad == false)
        {
            GamepadInput();
        }
    }

    /// <summary>
    /// Moves focus one row with wraparound: with 3 rows, down from index 2 goes to 0 and up from 0
    /// goes to 2. Select runs only when the index changed.
    /// </summary>
    private void GamepadInput()
    {
        if (_isListTab && _selectables.Count > 0)
        {
            var prev = _selectedIndex;
            if (Gamepad.Instance.GetDpadDownDown() || Gamepad.Instance.GetLSDownDown())
            {
                _selectedIndex += 1;
                if (_selectedIndex >= _selectables.Count)
                {
                    _selectedIndex = 0;
                }
            }
            else if (Gamepad.Instance.GetDpadUpDown() || Gamepad.Instance.GetLSUpDown())
            {
                _selectedIndex -= 1;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = _selectables.Count - 1;
                }
            }
            if (prev != _selectedIndex)
            {
                _selectables[_selectedIndex].Select();
            }
        }
    }

    /// <summary>
    /// Resets the selection and the join button, destroys the old rows, then requests a new list;
    /// the rows are rebuilt later in OnLobbyQuery, not here.
    /// </summary>
    public void Refresh()
    {
        if (_debugLog)
        {
            Debug.Log("JoinRelayUI.Refresh");
        }
        _lobbyRefresh.interactable = false;
        _hasSelectedLobby = false;
        _canJoinSelected = false;
        _joinSelectedButton.interactable = _canJoinSelected;
        // Alpha 1.0 marks a usable button and 0.25 dims it; here the value is always 0.25, because
        // _canJoinSelected was just cleared.
        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
        _joinSelectedButtonImg.color = c;
        _joinSelectedButtonText.color = c;
        _lastTimeLobbyRequest = Time.time;

        foreach(KeyValuePair<string, UnityLobbyListElement> kv in _hostListElements)
        {
            Destroy(kv.Value.gameObject);
        }
        _hostListElements.Clear();

        _selectables.Clear();
        _selectedIndex = 0;

        _lobbyListEmpty.SetActive(false);
        UrelayManager.Instance.RefreshLobbiesAsync();
        // Stops any earlier RefreshWaitC, so an older timer cannot re-enable the refresh button
        // before the full wait for this request has passed.
        StopAllCoroutines();
        StartCoroutine(RefreshWaitC());
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    private IEnumerator RefreshWaitC()
    {
        yield return new WaitForSeconds(_waitTimeLobbyRequest);
        _lobbyRefresh.interactable = true;
    }

    /// <summary>
    /// Builds one row per returned lobby, wires each row to OnLobbySelect, and registers it for
    /// lookup and gamepad focus. Only the first lobby is auto-selected. Its join button is enabled
    /// only when Players.Count &lt; MaxPlayers: 3 of 4 enables it, while 4 of 4 leaves it dimmed
    /// from Refresh.
    /// </summary>
    private void OnLobbyQuery(QueryResponse qr)
    {
        if (_debugLog)
        {
            Debug.Log($"JoinRelayUI.OnLobbyQuery count={qr.Results.Count}");
        }

        if (qr.Results.Count == 0)
        {
            _lobbyListEmpty.SetActive(true);
        }
        else
        {
            var selected = true;

            foreach(Lobby lobby in qr.Results)
            {
                var le = Instantiate(_unityLobbyListElementPrefab);
                le.transform.SetParent(_hostListContainer.transform);
                // Reset after reparenting so the row keeps its prefab size whatever the
                // container's scale.
                le.transform.localScale = Vector3.one;
                le.Set(lobby, OnLobbySelect);

                _hostListElements.Add(lobby.Id, le);

                _selectables.Add(le.selectable);

                if (selected)
                {
                    le.SetSelected(true);

                    _selectedLobby = lobby;
                    _hasSelectedLobby = true;
                    if (lobby.Players.Count < lobby.MaxPlayers)
                    {
                        _canJoinSelected = true;
                        _joinSelectedButton.interactable = _canJoinSelected;
                        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
                        _joinSelectedButtonImg.color = c;
                        _joinSelectedButtonText.color = c;
                    }

                    selected = false;
                    if (_debugLog)
                    {
                        Debug.Log($"- selected id=" + lobby.Id + ", code = " + lobby.LobbyCode);
                    }
                }
            }
        }
    }

    private void OnLobbySelect(Lobby lobby)
    {
        if (_debugLog)
        {
            Debug.Log($"JoinRelayUI.OnLobbySelect " + lobby.Id);
        }
        _hasSelectedLobby = true;
        _selectedLobby = lobby;
        _canJoinSelected = lobby.Players.Count < lobby.MaxPlayers;
        _joinSelectedButton.interactable = _canJoinSelected;
        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
        _joinSelectedButtonImg.color = c;
        _joinSelectedButtonText.color = c;

        // Moves gamepad focus to the clicked row. It falls back to 0 for a lobby that has no row,
        // and IndexOf yields -1 if the row's selectable isn't registered.
        _selectedIndex = _hostListElements.ContainsKey(lobby.Id) ? _selectables.IndexOf(_hostListElements[lobby.Id].selectable) : 0;

        if (_debugLog)
        {
            Debug.Log($"- selected id=" + lobby.Id + ", code = " + lobby.LobbyCode);
        }
    }

    /// <summary>
    /// Rejects only an empty field; the six-character rule lives in the button state set by
    /// OnLobbyCodeValidate.
    /// </summary>
    public void JoinByCode()
    {
        if (_lobbyCodeTMP.text == "") { return; }
        if (_debugLog)
        {
            Debug.Log("JoinRelayUI.JoinByCode code=" + _lobbyCodeTMP.text);
        }
        MainMenu.Instance.SetLoad("");
        UrelayManager.Instance.JoinLobbyByCode(_lobbyCodeTMP.text);
    }

    public void JoinSelectedLobby()
    {
        if (_debugLog)
        {
            Debug.Log($"JoinRelayUI.JoinSelectedLobby has={_hasSelectedLobby}, code={_selectedLobby.LobbyCode}");
        }
        if (_hasSelectedLobby == false)
        {
            _canJoinSelected = false;
            _joinSelectedButton.interactable = _canJoinSelected;
            Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
            _joinSelectedButtonImg.color = c;
            _joinSelectedButtonText.color = c;
            return;
        }
        MainMenu.Instance.SetLoad("");
        UrelayManager.Instance.JoinLobbyById(_selectedLobby.Id);
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    /// <summary>
    /// Tab 1 is the lobby list, and it re-queries only when rows already exist. In every other case
    /// focus goes to the code field. _isListTab then gates gamepad navigation.
    /// </summary>
    public void OnTab(int t)
    {
        if (t == 1 && _hostListContainer.transform.childCount > 0) { Refresh(); }
        else { _lobbyCodeTMP.Select(); }

        _isListTab = t == 1;
    }

    /// <summary>
    /// Runs on code field edits: it forces upper case and allows joining only at exactly six
    /// characters. For example, "ab12c" becomes "AB12C", which has length 5, so the button stays
    /// dimmed.
    /// </summary>
    public void OnLobbyCodeValidate()
    {
        _lobbyCodeTMP.text = _lobbyCodeTMP.text.ToUpper();

        _canJoinByCode = _lobbyCodeTMP.text.Length == 6;
        _joinByCodeButton.interactable = _canJoinByCode;
        Color c = Color.white; c.a = _canJoinByCode ? 1.0f : 0.25f;
        _joinByCodeButtonImg.color = c;
        _joinByCodeButtonText.color = c;
    }
}

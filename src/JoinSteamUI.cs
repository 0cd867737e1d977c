/*
 * Lists Steam lobbies in a menu panel and joins the chosen one by connecting to its owner's Steam
 * id. Refresh runs on every enable; it clears the old rows and asks SteamManager for friends'
 * lobbies or for a general search, depending on the friends-only toggle. Results arrive through
 * the onLobbyList event, which OnLobbyList handles. A lobby whose owner id is still 0 gets a row
 * in loading state plus a LobbyRefreshC coroutine. That coroutine re-requests the lobby's data
 * until the owner is known, then hands the lobby to OnLobbyRefresh to update the row and possibly
 * enable joining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using Lobby = Steamworks.Data.Lobby;

public class JoinSteamUI : MonoBehaviour
{
    private bool _debugLog;

    [SerializeField] private GameObject _lobbyListEmpty;
    [SerializeField] private GameObject _hostListContainer;
    [SerializeField] private SteamLobbyListElement _lobbyListElementPrefab;
    [SerializeField] private Button _lobbyRefresh;
    /// <summary>
    /// Rows currently shown, keyed by Steam lobby id; Add throws if a result list repeats an id.
    /// </summary>
    private Dictionary<ulong, SteamLobbyListElement> _hostListElements = new();
    private float _waitTimeLobbyRequest = 3.0f;
    private float _lastTimeLobbyRequest;

    [SerializeField] private Button _lobbyJoinButton;
    private bool _canJoinSelected;
    [SerializeField] private Image _lobbyJoinButtonImg;
    [SerializeField] private TextMeshProUGUI _lobbyJoinButtonText;

    [SerializeField] private Toggle friendsOnlyJoin;

    /// <summary>
    /// Lobbies that have a running LobbyRefreshC, keyed by lobby id, so one lobby is not polled
    /// twice. The map is cleared together with StopAllCoroutines whenever the list is reset.
    /// </summary>
    private Dictionary<ulong, Coroutine> _lobbyRefreshCoroutines = new();
    /// <summary>
    /// An unset value has Id 0, which the join methods treat as no selection.
    /// </summary>
    private Lobby _selectedLobby;
    private bool _hasSelectedLobby;

    [SerializeField] private List<Selectable> _selectables;
    private int _selectedIndex;

    private void Awake()
    {
        _debugLog = (!DebugLog.Instance.logNothing) && (DebugLog.Instance.logAll || DebugLog.Instance.netManager);
        // Subscribed in Awake and only when a SteamManager exists; without one, no results are
        // ever received.
        if (SteamManager.Instance != null) { SteamManager.Instance.onLobbyList += OnLobbyList; }
        _selectables = new List<Selectable>();
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        // Each time the panel is shown, the list is reloaded from scratch.
        Refresh();
    }

    private void OnDestroy()
    {
        if (SteamManager.Instance != null) { SteamManager.Instance.onLobbyList -= OnLobbyList; }
    }

    private void Update()
    {
        if (AppSettingsManager.Instance.appSettings.input.disableGamepad == false)
        {
            GamepadInput();
        }
    }

    /// <summary>
    /// Same wraparound focus cycling as the relay panel, but without a tab check: with 4 rows, up
    /// from index 0 lands on 3.
    /// </summary>
    private void GamepadInput()
    {
        if (_selectables.Count > 0)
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
    /// Resets the join button and destroys all rows and pending polls, then starts a new query;
    /// OnLobbyList rebuilds the rows when Steam answers.
    /// </summary>
    public void Refresh()
    {
        if (_debugLog)
        {
            Debug.Log("Menu.Refresh");
        }
        _lobbyRefresh.interactable = false;
        _canJoinSelected = false;
        _lobbyJoinButton.interactable = _canJoinSelected;
        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
        _lobbyJoinButtonImg.color = c;
        _lobbyJoinButtonText.color = c;
        _lastTimeLobbyRequest = Time.time;

        foreach(KeyValuePair<ulong, SteamLobbyListElement> kv in _hostListElements)
        {
            Destroy(kv.Value.gameObject);
        }
        _hostListElements.Clear();

        _selectables.Clear();
        _selectedIndex = 0;

        // Must run before the new RefreshWaitC starts. It also ends every LobbyRefreshC for
        // lobbies whose rows were just destroyed.
        StopAllCoroutines();
        _lobbyRefreshCoroutines.Clear();
        var fo = friendsOnlyJoin.isOn;
        _lobbyListEmpty.SetActive(false);
        if (fo)
        {
            SteamManager.Instance.RefreshFriendLobbies();
        }
        else
        {
            SteamManager.Instance.RefreshLobbiesAsync(20);
        }
        StartCoroutine(RefreshWaitC());
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    private IEnumerator RefreshWaitC()
    {
        yield return new WaitForSeconds(_waitTimeLobbyRequest);
        _lobbyRefresh.interactable = true;
    }


    /// <summary>
    /// Creates one row per lobby and marks it loading when the owner id is 0 or the lobby is full,
    /// e.g. 8 of 8 members. A poll starts for each ownerless lobby that isn't already tracked, and
    /// a known-owner lobby drops any tracking entry. The first lobby gets focus and becomes the
    /// selection. Joining is enabled only if its owner is known and a slot is free.
    /// </summary>
    private void OnLobbyList(List<Lobby> lobbies)
    {
        if (_debugLog)
        {
            Debug.Log($"Menu.OnLobbyList {lobbies.Count}");
        }

        if (lobbies.Count == 0)
        {
            _lobbyListEmpty.SetActive(true);
        }
        else
        {
            var selected = true;

            foreach(Lobby lobby in lobbies)
            {
                var le = Instantiate(_lobbyListElementPrefab);
                le.transform.SetParent(_hostListContainer.transform);
                le.transform.localScale = Vector3.one;
                le.Set(lobby, OnLobbySelect);
                le.SetLoading(lobby.Owner.Id == 0 || lobby.MemberCount == lobby.MaxMembers);

                _hostListElements.Add(lobby.Id, le);

                _selectables.Add(le.selectable);

                if (lobby.Owner.Id == 0 && _lobbyRefreshCoroutines.ContainsKey(lobby.Id) == false)
                {
                    var co = StartCoroutine(LobbyRefreshC(lobby));
                    _lobbyRefreshCoroutines.Add(lobby.Id, co);
                }
                else if (lobby.Owner.Id != 0 && _lobbyRefreshCoroutines.ContainsKey(lobby.Id))
                {
                    _lobbyRefreshCoroutines.Remove(lobby.Id);
                }

                if (selected)
                {
                    le.selectable.Select();
                    _selectedLobby = lobby;
                    if (lobby.Owner.Id != 0 && lobby.MemberCount < lobby.MaxMembers)
                    {
                        _canJoinSelected = true;
                        _lobbyJoinButton.interactable = _canJoinSelected;
                        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
                        _lobbyJoinButtonImg.color = c;
                        _lobbyJoinButtonText.color = c;
                    }

                    selected = false;
                }
            }
        }
    }

    private void OnLobbySelect(Lobby lobby)
    {
        if (_debugLog)
        {
            Debug.Log($"Menu.OnLobbySelect {lobby.Id}, {lobby.Owner.Id}, {lobby.Owner.Name}");
        }
        _selectedLobby = lobby;
        _canJoinSelected = (lobby.Owner.Id != 0 && lobby.MemberCount < lobby.MaxMembers);
        _lobbyJoinButton.interactable = _canJoinSelected;
        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
        _lobbyJoinButtonImg.color = c;
        _lobbyJoinButtonText.color = c;

        // Moves gamepad focus to the clicked row: 0 when the lobby has no row, -1 if its
        // selectable isn't registered.
        _selectedIndex = _hostListElements.ContainsKey(lobby.Id) ? _selectables.IndexOf(_hostListElements[lobby.Id].selectable) : 0;
    }

    /// <summary>
    /// Polls one lobby until Steam reports an owner. It refreshes once, then adds up frame time and
    /// refreshes again each time the total passes 5 seconds, which is about every 300 frames at 60
    /// frames per second. It ends only when the owner id turns nonzero, or when a list reset stops
    /// all coroutines.
    /// </summary>
    private IEnumerator LobbyRefreshC(Lobby lobby)
    {
        if (_debugLog)
        {
            Debug.Log($"Menu.LobbyRefreshC {lobby.Id}");
        }
        float t = 0;
        lobby.Refresh();
        byte tries = 1;
        while (lobby.Owner.Id == 0)
        {
            t += Time.deltaTime;
            if (t > 5.0f)
            {
                t = 0;
                lobby.Refresh();
                tries++;
            }
            yield return null;
        }
        // Reached only once an owner id is known, so OnLobbyRefresh takes its update branch here.
        OnLobbyRefresh(lobby);

        if (_lobbyRefreshCoroutines.ContainsKey(lobby.Id))
        {
            _lobbyRefreshCoroutines.Remove(lobby.Id);
        }
    }

    /// <summary>
    /// With owner id 0, the row is destroyed and unregistered. Otherwise the row is filled again
    /// and its loading state cleared, and joining is enabled when this is the selected lobby and it
    /// has room.
    /// </summary>
    private void OnLobbyRefresh(Lobby lobby)
    {
        if (_debugLog)
        {
            Debug.Log($"Menu.OnLobbyRefresh {lobby.Id}, {lobby.Owner.Id}");
        }
        if (lobby.Owner.Id == 0)
        {
            if (_hostListElements.ContainsKey(lobby.Id))
            {
                if (_debugLog)
                {
                    Debug.Log($"- rem {lobby.Id}");
                }
                Destroy(_hostListElements[lobby.Id].gameObject);
                _hostListElements.Remove(lobby.Id);
            }
        }
        else
        {
            if (_debugLog)
            {
                Debug.Log($"- selected={_selectedLobby.Id == lobby.Id}, {lobby.MemberCount}/{lobby.MaxMembers}");
            }
            _hostListElements[lobby.Id].Set(lobby);
            _hostListElements[lobby.Id].SetLoading(false);
            if (_selectedLobby.Id == lobby.Id && lobby.MemberCount < lobby.MaxMembers)
            {
                _canJoinSelected = true;
                _lobbyJoinButton.interactable = _canJoinSelected;
                Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
                _lobbyJoinButtonImg.color = c;
                _lobbyJoinButtonText.color = c;
            }
        }
    }

    /// <summary>
    /// Connects through SteamManager to the selected lobby's owner, not to the lobby id. With no
    /// selection, the button is dimmed and nothing else happens.
    /// </summary>
    public void JoinSelectedLobby()
    {
        if (_debugLog)
        {
            Debug.Log($"JoinSteamUI.JoinSelectedLobby has={_hasSelectedLobby}, code={_selectedLobby.Id}");
        }
        if (_selectedLobby.Id == 0)
        {
            _canJoinSelected = false;
            _lobbyJoinButton.interactable = _canJoinSelected;
            Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
            _lobbyJoinButtonImg.color = c;
            _lobbyJoinButtonText.color = c;
            return;
        }
        MainMenu.Instance.SetLoad("");
        SteamManager.Instance.StartClient(_selectedLobby.Owner.Id);
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    /// <summary>
    /// Same reset as Refresh, but the query goes through NetManager with the friends-only flag, and
    /// no button sound plays.
    /// </summary>
    public void SteamRefreshLobbies()
    {
        if (_debugLog)
        {
            Debug.Log("Menu.SteamRefreshLobbies");
        }
        _lobbyRefresh.interactable = false;
        _canJoinSelected = false;
        _lobbyJoinButton.interactable = _canJoinSelected;
        Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
        _lobbyJoinButtonImg.color = c;
        _lobbyJoinButtonText.color = c;
        _lastTimeLobbyRequest = Time.time;

        foreach(KeyValuePair<ulong, SteamLobbyListElement> kv in _hostListElements)
        {
            Destroy(kv.Value.gameObject);
        }
        _hostListElements.Clear();

        _selectables.Clear();
        _selectedIndex = 0;

        StopAllCoroutines();
        _lobbyRefreshCoroutines.Clear();
        var fo = friendsOnlyJoin.isOn;
        _lobbyListEmpty.SetActive(false);
        NetManager.Instance.SteamRefreshLobbies(fo);
        StartCoroutine(RefreshWaitC());
    }

    /// <summary>
    /// Same guard as JoinSelectedLobby, but it joins through NetManager and plays no sound.
    /// </summary>
    public void SteamJoin()
    {
        if (_debugLog)
        {
            Debug.Log("Menu.SteamJoin");
        }
        if (_selectedLobby.Id == 0)
        {
            _canJoinSelected = false;
            _lobbyJoinButton.interactable = _canJoinSelected;
            Color c = Color.white; c.a = _canJoinSelected ? 1.0f : 0.25f;
            _lobbyJoinButtonImg.color = c;
            _lobbyJoinButtonText.color = c;
            return;
        }
        MainMenu.Instance.SetLoad("");
        NetManager.Instance.SteamJoin(_selectedLobby.Owner.Id);
    }

    /// <summary>
    /// Only flips the toggle; the new value takes effect at the next Refresh or
    /// SteamRefreshLobbies, since both read isOn.
    /// </summary>
    public void JoinFriendsOnlyToggle()
    {
        friendsOnlyJoin.isOn = !friendsOnlyJoin.isOn;
    }
}

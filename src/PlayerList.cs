/*
 * Lists players in a fixed set of PlayerListElement rows and lets a gamepad move through them,
 * change a row's mic volume, kick a player and flip the furniture-removal toggle. Refresh fills
 * the rows from PlayerManager.players on enable and whenever a player despawns, resetting the
 * selection to the first row. Only the server sees the kick hint and can use the toggle; clients
 * get a non-interactable one. ForbidClientsRemoveFurniture writes the chosen value both to Master
 * and to the FurnitureManager network variable.
 */
#pragma warning disable 0168

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Unity.Netcode;

public class PlayerList : MonoBehaviour
{
    [FormerlySerializedAs("_players")] [SerializeField] private PlayerListElement[] _ples;

    private int _selectedPle;
    private int _activePlayers;
    [SerializeField] private GameObject _gHintKick;
    [SerializeField] private Toggle forbidClientsRemoveFurnitureToggle;
    
    private void Awake()
    {
        PlayerManager.Instance.onPlayerDespawn += OnPlayerDespawn;
        _gHintKick.SetActive(NetworkManager.Singleton.IsServer);
        if (NetworkManager.Singleton.IsServer)
        {
            // On the server this listener only plays a click sound; it does not write the value
            // itself.
            forbidClientsRemoveFurnitureToggle.onValueChanged.AddListener(v => FmodManager.Instance.Play(SoundEvent.UICheck));
        }
        else
        {
            forbidClientsRemoveFurnitureToggle.interactable = false;
        }
    }

    void OnEnable()
    {
        // Syncs the toggle to the networked value each time the list opens.
        forbidClientsRemoveFurnitureToggle.isOn = FurnitureManager.Instance.forbidClientsRemoveFurniture.Value;
        Refresh();
    }

    void OnDisable()
    {
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        PlayerManager.Instance.onPlayerDespawn -= OnPlayerDespawn;
    }

    void Update()
    {
        // With the gamepad disabled in settings, the list ignores all pad input.
        if (AppSettingsManager.Instance.appSettings.input.disableGamepad)
            return;
        GamepadInput();
    }

    void GamepadInput()
    {
        int oldPle = _selectedPle;
        if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
        {
            // Wraps around: with 3 active players, down from index 2 goes to 0 and up from 0 goes
            // to 2.
            _selectedPle++;
            if (_selectedPle >= _activePlayers)
                _selectedPle = 0;
        }
        else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
        {
            _selectedPle--;
            if (_selectedPle < 0)
                _selectedPle = _activePlayers-1;
        }
        // Selects a row only when the index changed, so an idle frame does not reselect.
        if (oldPle != _selectedPle)
        {
            _ples[_selectedPle].Select();
        }
        if (PlayerInput.Instance.GetDpadLeftDown() || PlayerInput.Instance.GetLSLeftDown())
        {
            _ples[_selectedPle].VolumeUp();
        }
        else if (PlayerInput.Instance.GetDpadRightDown() || PlayerInput.Instance.GetLSRightDown())
        {
            _ples[_selectedPle].VolumeDown();
        }
        // Changing the toggle's isOn through ForbidClientsRemoveFurnitureToggle fires its
        // value-changed listeners just as a click would.
        if (Input.GetButtonDown("X"))
        {
            _ples[_selectedPle].Kick();
        }
        if (Input.GetButtonDown("L1"))
        {
            ForbidClientsRemoveFurnitureToggle();
        }
    }

    void Refresh()
    {
        // Hides every row first so rows for players who left do not stay visible.
        foreach (var p in _ples)
            p.gameObject.SetActive(false);
        int i = 0;
        foreach (var kvp in PlayerManager.Instance.players)
        {
            // Filling stops at index 4; on reaching it, the player map and each client's
            // connection state are logged as errors instead.
            if (i == 4)
            {
                Debug.LogError($"PlayerList.Refresh playerCount={PlayerManager.Instance.players}, clientCount={NetworkManager.Singleton.ConnectedClients.Count}");
                foreach (var kvp2 in PlayerManager.Instance.players)
                {
                    Debug.LogError($"- clientId={kvp2.Key}, name={kvp2.Value.nickname}({kvp2.Value.pname}), isConnected={NetworkManager.Singleton.ConnectedClients.ContainsKey(kvp2.Key)}");
                }
                break;
            }
            _ples[i].Set(kvp.Key, kvp.Value.nickname.Value.ToString());
            _ples[i].gameObject.SetActive(true);
            i++;
        }
        _activePlayers = PlayerManager.Instance.players.Count;
        // Resetting to 0 keeps the index within range after a player leaves.
        _selectedPle = 0;
    }

    void OnPlayerDespawn(PlayerNet p)
    {
        Refresh();
    }

    public void ForbidClientsRemoveFurniture(bool v)
    {
        Master.Instance.forbidClientsRemoveFurniture = v;
        FurnitureManager.Instance.forbidClientsRemoveFurniture.Value = v;
    }

    public void ForbidClientsRemoveFurnitureToggle()
    {
        forbidClientsRemoveFurnitureToggle.isOn = ! forbidClientsRemoveFurnitureToggle.isOn;
    }
}

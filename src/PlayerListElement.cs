/*
 * One row of the player list. Set shows a client's nickname and hides the controls group on the
 * local player's own row. The mic volume slider and the kick and ban buttons act on that client
 * through PlayerManager. OnEnable loads the stored mic volume and hides kick and ban for
 * non-servers and while a gamepad is active. VolumeUp and VolumeDown step the slider by 0.1 within
 * 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;


public class PlayerListElement : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _tmpName;
    [SerializeField] private Slider _micVolumeSlider;
    [SerializeField] private Button _bKick;
    [SerializeField] private Button _bBan;
    [SerializeField] private GameObject _group;
    
    private Selectable _selectable;

    private float _volDelta = 0.1f;
    private int _connID;
    private ulong _steamID;
    private string _steamName;
    private ulong _clientId;
    private string _name;
    private bool _isServer;

    void Awake()
    {
        _isServer = NetworkManager.Singleton.IsServer;
        _selectable = GetComponent<Selectable>();
    }

    void OnEnable()
    {
        // Uses whatever _clientId the last Set(ulong, string) stored; before any such call it is
        // 0.
        _micVolumeSlider.value = PlayerManager.Instance.GetMicVolume(_clientId);
        if (! _isServer || PlayerInput.Instance.isGamepadActive)
        {
            _bKick.gameObject.SetActive(false);
            _bBan.gameObject.SetActive(false);
        }

    }

    public void Set(ulong clientId, string name)
    {
        _clientId = clientId;
        _name = name;
        _tmpName.text = name;
        _group.SetActive(NetworkManager.Singleton.LocalClientId != clientId);
    }
    
    /// <summary>
    /// This overload stores connection and Steam identity but leaves _clientId, which the volume,
    /// kick and ban calls use, unchanged.
    /// </summary>
    public void Set(int connID, ulong steamID, string steamName)
    {
        _connID = connID;
        _steamID = steamID;
        // An empty steamName is stored as "Player".
        _steamName = steamName!="" ? steamName : "Player";
        _tmpName.text = steamName;
    }

    public void OnVolume(float v)
    {
        PlayerManager.Instance.SetMicVolume(_clientId, v);
    }

    public void Kick()
    {
        PlayerManager.Instance.Kick(_clientId);
    }

    public void Ban()
    {
        // Ban goes through Kick with its second argument true.
        PlayerManager.Instance.Kick(_clientId, true);
    }

    public void SetVolume(float v)
    {
        _micVolumeSlider.value = v;
    }

    public void VolumeUp()
    {
        float v = _micVolumeSlider.value;
        // Example: 0.95 + 0.1 = 1.05, clamped to 1.0.
        v += _volDelta;
        if (v > 1.0f) v = 1.0f;
        _micVolumeSlider.value = v;
    }

    public void VolumeDown()
    {
        float v = _micVolumeSlider.value;
        v -= _volDelta;
        if (v < 0.0f) v = 0.0f;
        _micVolumeSlider.value = v;
    }

    public void Select()
    {
        _selectable.Select();
    }
}

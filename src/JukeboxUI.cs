using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Jukebox panel: a row per track (checked tracks make the playlist, locked ones can't be checked),
/// play, stop, next, previous, loop, sync and volume. Every change goes to the jukebox on the
/// server; the rows follow its current and checked tracks.
/// </summary>
public class JukeboxUI : MonoBehaviour
{
    private bool _debugLog;

    /// <summary>
    /// Set by PlayerInventory.SetJukebox before the panel opens.
    /// </summary>
    public Jukebox jukebox;

    [SerializeField] private Transform _trackListView;
    [SerializeField] private MusicTrackElement _trackElementPrefab;
    [SerializeField] private Button _playButton;
    [SerializeField] private Button _stopButton;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _previousButton;
    [SerializeField] private Toggle _loopToggle;
    [SerializeField] private Toggle _syncToggle;
    [SerializeField] private Slider _volumeSlider; // 0..100

    private Dictionary<byte, MusicTrackElement> _elements;
    private byte _selectedTrackId;

    private void Awake()
    {
        // Read only once, so changing the DebugLog flags later has no effect until the panel is
        // created again.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.jukebox);

        _elements = new Dictionary<byte, MusicTrackElement>();

        // Play takes the selected row; with none selected (0) the jukebox picks the first checked
        // or unlocked track.
        _playButton.onClick.AddListener(() => PlayerPlay(_selectedTrackId));
        _stopButton.onClick.AddListener(() => jukebox.PlayerStopServerRpc());
        _nextButton.onClick.AddListener(() => jukebox.PlayerNextServerRpc());
        _previousButton.onClick.AddListener(() => jukebox.PlayerPreviousServerRpc());
        _loopToggle.onValueChanged.AddListener(v => jukebox.PlayerLoopServerRpc(v));
        _syncToggle.onValueChanged.AddListener(v => jukebox.PlayerSyncServerRpc(v));
        // The slider's 0..100 fits a byte. The cast drops any fraction, so 49.9 sends 49.
        _volumeSlider.onValueChanged.AddListener(v => jukebox.PlayerVolumeServerRpc((byte)v));
    }

    private void OnEnable()
    {
        if (_debugLog) Debug.Log($"JukeboxUI.OnEnable furnitureId={jukebox.furniture.id.Value}");

        // Each opening starts with no row selected, so Play lets the jukebox choose.
        _selectedTrackId = 0;

        // Rows are rebuilt on every opening and destroyed in OnDisable. jukebox must already be
        // set at this point.
        foreach (JukeboxTrack track in JukeboxManager.Instance.tracks.Values)
        {
            MusicTrackElement element = Instantiate(_trackElementPrefab, _trackListView);
            bool isLocked = !JukeboxManager.Instance.openTracks.Contains(track.id);
            element.SetItem(track, jukebox.IsTrackChecked(track.id), isLocked, this);
            element.SetCurrent(track.id == jukebox.currentTrackId.Value);
            // Add throws if two tracks share an id.
            _elements.Add(track.id, element);
        }

        _loopToggle.SetIsOnWithoutNotify(jukebox.loop.Value);
        _syncToggle.SetIsOnWithoutNotify(JukeboxManager.Instance.syncToFurnitureId.Value == jukebox.furniture.id.Value);
        // Unlike the toggles, this assignment raises onValueChanged when the slider held another
        // value, and that sends the volume to the server.
        _volumeSlider.value = jukebox.volume.Value;

        // Subscribed only after the rows exist, because both handlers walk _elements.
        jukebox.currentTrackId.OnValueChanged += OnCurrentTrackChanged;
        jukebox.checkedMusicTracks.OnListChanged += OnCheckedTracksChanged;
    }

    private void OnDisable()
    {
        // This must detach from the same jukebox that OnEnable attached to. Reassigning jukebox
        // while the panel is open leaves the handlers on the old one.
        jukebox.currentTrackId.OnValueChanged -= OnCurrentTrackChanged;
        jukebox.checkedMusicTracks.OnListChanged -= OnCheckedTracksChanged;

        foreach (MusicTrackElement element in _elements.Values)
        {
            Destroy(element.gameObject);
        }
        _elements.Clear();
    }

    private void OnCurrentTrackChanged(byte previousValue, byte newValue)
    {
        foreach (KeyValuePair<byte, MusicTrackElement> kv in _elements)
        {
            kv.Value.SetCurrent(kv.Key == newValue);
        }
    }

    /// <summary>
    /// The event's detail is ignored. Every row is re-read from the list, so adds, removals and
    /// clears are all handled the same way.
    /// </summary>
    private void OnCheckedTracksChanged(NetworkListEvent<byte> changeEvent)
    {
        foreach (KeyValuePair<byte, MusicTrackElement> kv in _elements)
        {
            kv.Value.SetToggle(jukebox.IsTrackChecked(kv.Key));
        }
    }

    public void SetTrackChecked(byte id, bool isOn)
    {
        if (_debugLog) Debug.Log($"JukeboxUI.SetTrackChecked {id}, {isOn}");
        // Only the request is sent. The row's check changes once checkedMusicTracks changes.
        jukebox.SetCheckedMusicTrackServerRpc(id, isOn);
    }

    public void OnElementSelect(byte id)
    {
        _selectedTrackId = id;
    }

    public void PlayerPlay(byte id)
    {
        if (_debugLog) Debug.Log($"JukeboxUI.PlayerPlay {id}");
        jukebox.PlayerPlayServerRpc(id);
    }
}

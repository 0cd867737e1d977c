/*
 * A jukebox track row. SetItem fills it with a track's name and checked state and links it to the
 * JukeboxUI, whose SetTrackChecked, OnElementSelect and PlayerPlay it calls with the track id.
 * _toggleValue holds the value the row last accepted, so changes made through SetItem or SetToggle
 * are recognised in OnToggle and not reported back. A user change is passed on only while the row
 * is set and PlayerUI allows clicks; otherwise the toggle is put back. Disabling the row clears
 * both the set flag and the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MusicTrackElement : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerClickHandler
{
    /// <summary>
    /// True only when logNothing is off and either logAll or jukebox is set.
    /// </summary>
    private bool                _debugLog;
    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private Toggle _toggle;
    private bool                _toggleValue;
    
    public Selectable selectable;
    [SerializeField] private GameObject selectedGO;
    public bool selected;

    // jukebox
    private JukeboxUI _jukeboxUI;
    private JukeboxTrack _jukeboxTrackData;
    private bool _isSet;

    private void Awake()
    {
        _debugLog = ! DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.jukebox);

        _toggle.onValueChanged.AddListener(OnToggle);
        
        selectable = GetComponent<Selectable>();
    }

    void OnDisable()
    {
        // Until SetItem runs again, OnToggle reverts user changes instead of reporting them.
        _isSet = false;
        SetSelected(false);
    }

    //### JUKEBOX ###

    public void SetItem(JukeboxTrack jukeboxTrackData, bool isOn, bool isLocked, JukeboxUI jui)
    {
        _jukeboxTrackData = jukeboxTrackData;

        _name.text = jukeboxTrackData.name;

        // Updating _toggleValue before isOn makes the resulting OnToggle call see equal values and
        // return at once, so JukeboxUI is not told again.
        _toggleValue = isOn;    // no sound event
        _toggle.isOn = _toggleValue;

        _toggle.interactable = !isLocked;

        _jukeboxUI = jui;
        
        _name.color = Color.white;
        
        _isSet = true;
    }

    public void SetToggle(bool isOn)
    {
        _toggleValue = isOn;    // no sound event
        _toggle.isOn = _toggleValue;
    }

    // Called by playe from UI(sound)
    private void OnToggle(bool isOn)
    {
        bool canClick = PlayerUI.Instance.CanClick();
        
        // Equal values mean the change came from SetItem, SetToggle or the restore below, so
        // nothing is reported.
        if (isOn == _toggleValue)
            return;

        if (_isSet && canClick)
        {
            // change SV
            _toggleValue = isOn;
            _jukeboxUI.SetTrackChecked(_jukeboxTrackData.id, isOn);
        }
        else
        {
            // restore toggle
            _toggle.isOn = _toggleValue;
        }

        // The sound plays for both accepted and reverted changes, but only while the row is active
        // in the hierarchy.
        if (gameObject.activeInHierarchy)
            SoundManager.Instance.Play(SoundEvent.UICheck);
    }

    public void SetSelected(bool s)
    {
        // Skips redundant updates of the highlight object.
        if (s == selected)
            return;
        
        selected = s;
        selectedGO.SetActive(selected);
    }

    // interface ISelectHandler
    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
        _jukeboxUI.OnElementSelect(_jukeboxTrackData.id);
    }
    
    // interface IDeselectHandler
    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }

    // interface IPointerClickHandler
    public void OnPointerClick(PointerEventData eventData)
    {
        // Because clickCount must be above 1, only the second or a later left click in a quick
        // series starts playback.
        if (eventData.button == PointerEventData.InputButton.Left && eventData.clickCount > 1)
        {
            _jukeboxUI.PlayerPlay(_jukeboxTrackData.id);
        }
    }

    public void SetCurrent(bool v)
    {
        // Yellow marks the current track; SetItem resets it to white.
        _name.color = v ? Color.yellow : Color.white;
    }

    public void ToggleCkeck()
    {
        // Goes through OnToggle, so it faces the same set and CanClick checks as a user click.
        _toggle.isOn = ! _toggle.isOn;
    }
}

/*
 * A settings row that rebinds one AppSettings key. When enabled it shows the current binding from
 * AppSettingsManager. A left click, or Return while the row is selected, puts it in listen mode,
 * and the next key pressed is bound through TryBindKey; Escape cancels and restores the old label.
 * EventSystem selection events tint the label and decide whether Return can start listening.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Keybind : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    private TextMeshProUGUI _keyText;
    public string name;
    public AppSettings.Key key;
    public KeyCode keyCode = KeyCode.None;
    private bool listen;
    public bool selected;

    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _selectedColor = Color.yellow;
    private bool _canListen = true;
    /// <summary>
    /// Seconds left before listening may restart after a bind. DetectInput sets it to 0.1, so the
    /// key press that was just bound cannot at once reopen listen mode.
    /// </summary>
    private float _listenCooldown;

    private void Awake()
    {
        _keyText = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        Upd();
    }

    private void OnDisable()
    {
        SetSelected(false);
    }

    private void Update()
    {
        if (_listenCooldown > 0)
        {
            _listenCooldown -= Time.deltaTime;
            if (_listenCooldown <= 0)
            {
                _canListen = true;
            }
        }
        if (listen)
        {
            // Checked before anyKeyDown, so Escape always cancels and can never be bound.
            if (Input.GetKey(KeyCode.Escape))
            {
                listen = false;
                _keyText.text = keyCode.ToString();
            }
            else if (Input.anyKeyDown)
            {
                DetectInput();
            }
        }
        else
        {
            if (_canListen && selected)
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    listen = true;
                    _keyText.text = "";
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log($"Keybind.OnPointerClick listen={listen}");
        if (_canListen && listen == false && eventData.button == PointerEventData.InputButton.Left)
        {
            listen = true;
            _keyText.text = "";
        }
    }

    public void DetectInput()
    {
        Debug.Log($"Keybind.DetectInput listen={listen}");
        // Scans every KeyCode for keys held this frame, and each held key is bound in turn. With
        // several keys down, the last one in enum order is the one left shown.
        foreach(KeyCode keyReleased in System.Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKey(keyReleased))
            {
                _listenCooldown = 0.1f;
                _canListen = false;
                listen = false;

                keyCode = keyReleased;
                _keyText.text = keyCode.ToString();
                AppSettingsManager.Instance.TryBindKey(key, keyCode);
            }
        }
    }

    public void Upd()
    {
        keyCode = AppSettingsManager.Instance.GetKeyCode(key);
        _keyText.text = keyCode.ToString();
    }

    /// <summary>
    /// Returns early on a repeated value, so the color changes only on a real transition; OnDisable
    /// clears the flag, so a re-enabled row starts unselected.
    /// </summary>
    public void SetSelected(bool s)
    {
        if (s == selected) { return; }
        selected = s;
        _keyText.color = s ? _selectedColor : _normalColor;
    }

    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }
}

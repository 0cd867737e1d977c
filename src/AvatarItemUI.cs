/*
 * Lets the player step one avatar item index through 0 to maxValue with wraparound, using the
 * less/more buttons or, while the row is selected, gamepad left/right. Each change updates the
 * 1-based label, reports the new index to AvatarUI.Instance.OnItemChanged and plays a click.
 * EventSystem select and deselect events control the highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class AvatarItemUI : MonoBehaviour,
    ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI itemIndexText;
    [SerializeField] private Button lessButton;
    [SerializeField] private Button moreButton;
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _selectedColor = Color.yellow;

    private byte value;
    private byte maxValue;
    public byte minValue;

    public PlayerAvatar.ItemType itemType;

    public System.Action<PlayerAvatar.ItemType, byte> onValueChanged;
    
    public bool selected;


    private void Awake()
    {
        lessButton.onClick.AddListener(Less);
        moreButton.onClick.AddListener(More);
    }

    private void OnEnable()
    {
        // Syncs the highlight with whatever the EventSystem already has selected when the row
        // becomes active.
        SetSelected(EventSystem.current.currentSelectedGameObject == gameObject);
    }

    private void OnDisable()
    {
        SetSelected(false);
    }

    private void Update() {
        // Stepping by gamepad requires this row to be selected and the gamepad not to be disabled
        // in the stored settings.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad) {
            if (selected) {
                if (Gamepad.Instance.GetDpadRightDown() || Gamepad.Instance.GetLSRightDown()) {
                    More();
                } else if (Gamepad.Instance.GetDpadLeftDown() || Gamepad.Instance.GetLSLeftDown()) {
                    Less();
                }
            }
        }
    }

    public void Set(string n, byte mv, byte cv = 0)
    {
        // Sets the range and current index. The label is 1-based, so with mv 3 and cv 0 it shows
        // 1, and the values 0 to 3 show as 1 to 4.
        maxValue = mv;
        value = cv;
        itemIndexText.text = (cv + 1).ToString();
    }

    private void More()
    {
        // Wraps from maxValue back to 0, while Less wraps from 0 to maxValue.
        value = (value == maxValue) ? (byte)0 : (byte)(value + 1);
        OnValueChanged(value);
    }

    private void Less()
    {
        value = (value == 0 ) ? maxValue : (byte)(value - 1);
        OnValueChanged(value);
    }

    private void OnValueChanged(byte v)
    {
        itemIndexText.text = (v + 1).ToString();
        AvatarUI.Instance.OnItemChanged(itemType, v);
        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    public void SetSelected(bool s)
    {
        // Skips repeated calls, so the color is written only on a real change.
        if (s == selected) return;

        selected = s;
        itemIndexText.color = s ? _selectedColor : _normalColor;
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

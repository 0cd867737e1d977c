/*
 * Shows an input prompt that matches the current device: gamepad, or keyboard and mouse. Start
 * subscribes to the gamepad-state event straight away if the local player already exists, and
 * otherwise waits for the local-player spawn event and subscribes then. Each switch hides the
 * shared image and text, swaps which of the two object groups is active, and, if that device's
 * prompt is enabled, fills the image with a sprite and the text with a localized "UI" string.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class InputHint : MonoBehaviour
{
    [SerializeField] AppSettings.Key action;
    [SerializeField] bool hold = false;
    [Space]
    [SerializeField] bool showKeyboardMouse;
    [SerializeField] bool showGamepad = false;
    [Space]
    [SerializeField] string textKey;
    [SerializeField] byte gamepadAtlasIndex;
    [SerializeField] Sprite spriteKM;
    /// <summary>
    /// The _has flags are set once in Awake, so each later null check is a plain bool test.
    /// </summary>
    bool _hasSpriteKM;
    [SerializeField] Sprite spriteG;
    bool _hasSpriteG;
    [SerializeField] TextMeshProUGUI textField;
    bool _hasTextField;
    [SerializeField] Image imageField;
    bool _hasImageField;
    [SerializeField] GameObject[] kmObjects;
    [SerializeField] GameObject[] gObjects;
    /// <summary>
    /// Becomes true once the gamepad-state subscription exists, and only then does OnEnable refresh
    /// the prompt.
    /// </summary>
    bool _isLocalPlayerSpawned = false;

    private void Awake()
    {
        _hasTextField = textField != null;
        _hasImageField = imageField != null;
        _hasSpriteKM = spriteKM != null;
        _hasSpriteG = spriteG != null;
    }
    /// <summary>
    /// On the first enable this runs before Start, while the flag is still false, so the initial
    /// display comes from Start instead.
    /// </summary>
    private void OnEnable()
    {
        if (_isLocalPlayerSpawned)
            OnGamepadActive(Master.Instance.isGamepadActive);
    }
    private void Start()
    {
        if (!PlayerManager.Instance.isLocalPlayerSpawned)
        {
            PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        }
        else
        {
            _isLocalPlayerSpawned = true;
            PlayerInput.Instance.onGamepadActive += OnGamepadActive;
            OnGamepadActive(Master.Instance.isGamepadActive);
        }
    }
    private void OnDestroy()
    {
        PlayerInput.Instance.onGamepadActive -= OnGamepadActive;
    }
    /// <summary>
    /// Removes itself so it runs only once. It does not apply the current device, so the prompt
    /// updates on the next gamepad-state event or the next re-enable.
    /// </summary>
    void OnLocalPlayerSpawn()
    {
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        _isLocalPlayerSpawned = true;
        PlayerInput.Instance.onGamepadActive += OnGamepadActive;
    }
    void OnGamepadActive(bool g)
    {
        // Both branches hide the image and text first, so a device whose prompt is turned off, or
        // has nothing to show, leaves both hidden.
        if (g)
        {
            if (_hasImageField)
                if (imageField.gameObject.activeSelf)
                    imageField.gameObject.SetActive(false);
            if (_hasTextField)
                if (textField.gameObject.activeSelf) textField.gameObject.SetActive(false);

            foreach (var kmObj in kmObjects)
                kmObj.SetActive(false);
            foreach (var gObj in gObjects)
                gObj.SetActive(true);

            
            if (showGamepad)
            {
                if (_hasImageField)
                {
                    if (_hasSpriteG)
                    {
                        imageField.sprite = spriteG;
                        imageField.gameObject.SetActive(true);
                    }
                }
                if (_hasTextField && textKey.Length > 0)
                {
                    LocalizedString locString = new LocalizedString("UI", textKey);
                    // An index of 0 means no format argument; for example, 5 is passed as the
                    // string's only argument.
                    if (gamepadAtlasIndex != 0)
                        locString.Arguments = new object[] { gamepadAtlasIndex };
                    textField.text = locString.GetLocalizedString();
                    textField.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            if (_hasImageField)
                if (imageField.gameObject.activeSelf)
                    imageField.gameObject.SetActive(false);
            if (_hasTextField)
                if (textField.gameObject.activeSelf) textField.gameObject.SetActive(false);

            foreach (var gObj in gObjects)
                gObj.SetActive(false);
            foreach (var kmObj in kmObjects)
                kmObj.SetActive(true);
            

            if (showKeyboardMouse)
            {
                if (_hasImageField)
                {
                    // An assigned keyboard sprite takes priority over a lookup of the bound key.
                    if (_hasSpriteKM)
                    {
                        imageField.sprite = spriteKM;
                        imageField.gameObject.SetActive(true);
                    }
                    else
                    {
                        // With no sprite assigned, the sprite comes from GameMenu's key atlas
                        // index for the action and hold mode. If the action is none or the lookup
                        // fails, the image stays hidden.
                        if (action != AppSettings.Key.none 
                            && GameMenu.Instance.TryGetKeySpriteByIndex(GameMenu.Instance.GetKeyAtlasIndex(action, hold), out var spr))
                        {
                            imageField.sprite = spr;
                            imageField.gameObject.SetActive(true);
                        }
                    }
                }
                if (_hasTextField && textKey.Length > 0)
                {
                    LocalizedString locString = new LocalizedString("UI", textKey);
                    // Uses the same atlas index as the sprite lookup. With action none, the string
                    // is localized with no arguments.
                    if (action != AppSettings.Key.none)
                        locString.Arguments = new object[] { GameMenu.Instance.GetKeyAtlasIndex(action, hold) };
                    textField.text = locString.GetLocalizedString();
                    textField.gameObject.SetActive(true);
                }
            }
        }
    }
    
}

/*
 * Drives a tabbed settings screen in which Unity UI callbacks write each edit into
 * AppSettingsManager.Instance.newAppSettings and then call InvokeSettingsChange. The Upd*View
 * methods copy stored values, mostly from appSettings, back into the controls each time the object
 * is enabled. SetState switches tabs by showing one panel, marking its button and moving an
 * underline. A gamepad can cycle tabs with R1/L1 and walk each tab's selectable list with the
 * d-pad or left stick. Manager events drive the apply/reset buttons, the keybind rows and a
 * countdown panel for testing video changes, while ApplySettings, the video test buttons,
 * CancelSettings and Close finish or discard the edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;


public class AppSettingsMenu : MonoBehaviour
{
    /// <summary>
    /// Frame-rate choices in carousel order: OnFpsLimitDD stores fpsLimitArray[v] and
    /// GetFpsLimitIndexOfValue maps a stored value back to its position, so both rely on the fps
    /// carousel indices lining up with this array.
    /// </summary>
    public static readonly ushort[] fpsLimitArray = new ushort[] { 0, 30, 60, 75, 90, 120, 144, 240, 360 };

    /// <summary>
    /// Indexed by the State value, so element i of statePanels, stateButtons and stateButtonTexts
    /// must belong to the same tab; OnState reads indices 0 to 4 of each.
    /// </summary>
    [SerializeField] private RectTransform[] statePanels;
    [SerializeField] private Button[] stateButtons;
    [SerializeField] private TextMeshProUGUI[] stateButtonTexts;
    [SerializeField] private Color buttonFontColor;
    [SerializeField] private Color buttonSelFontColor;
    [SerializeField] private RectTransform selUnderline;
    [SerializeField] private Button applyButton;
    [SerializeField] private Button resetButton;

    // Game
    [Header("Game")]
    [SerializeField] private CarouselList langCL;
    [SerializeField] private Toggle autosaveToggle;
    [SerializeField] private Slider autosaveSlider;
    [SerializeField] private Toggle dishwasherAssistToggle;


    // Video
    [Header("Video")]
    [SerializeField] private CarouselList scrResCL;
    [SerializeField] private CarouselList scrModeCL;
    /// <summary>
    /// The last screen mode and resolution indices shown by UpdVideoView; apart from that they
    /// appear only in debug log lines.
    /// </summary>
    private int scrModeDDVal;
    private int scrResDDVal;
    [SerializeField] private CarouselList qualityCL;
    [SerializeField] private CarouselList fpsLimitCL;
    [SerializeField] private RectTransform videoTestPanel;
    [SerializeField] private Image videoTestProgress;
    [SerializeField] private Toggle vsyncToggle;
    [SerializeField] private Toggle bloomToggle;
    [SerializeField] private Toggle chromaticAberrationToggle;
    [SerializeField] private Toggle depthOfFieldToggle;
    [SerializeField] private Slider fovSlider;
    [SerializeField] private Slider postExposureSlider;

    // Sound
    [Header("Sound")]
    [SerializeField] private Slider musicVolSlider;
    [SerializeField] private Slider soundVolSlider;
    [SerializeField] private Slider voiceVolSlider;
    [SerializeField] private Toggle useVoiceChat;
    [SerializeField] private Toggle usePushToTalk;

    // Input
    [Header("Input")]
    [SerializeField] private Slider mouseSensitivitySlider;
    [SerializeField] private Toggle invertYToggle;
    [SerializeField] private Toggle alwaysRunToggle;
    [SerializeField] private Toggle autoSlotItemUseToggle;
    [SerializeField] private Slider gamepadSensitivitySlider;
    [SerializeField] private Slider gamepadDeadzoneSlider;
    [SerializeField] private Toggle disableGamepadToggle;

    // Keybinds
    [Header("Keybinds")]
    [SerializeField] private Keybind[] keybinds;
    /// <summary>
    /// Built in Awake from keybinds and keyed by each entry's key, so OnKeyBind can refresh the row
    /// for the binding that changed.
    /// </summary>
    private Dictionary<AppSettings.Key, Keybind> _keybinds;


    [SerializeField] private MenuSwitcher _menuSwitcher;
    /// <summary>
    /// Raised by Close, by ApplySettings when no video test is needed, and by VideoTestConfirm.
    /// </summary>
    public Action onClose;


    /// <summary>
    /// Position within the current tab's selectables list; OnState resets it to 0 and GamepadInput
    /// wraps it at both ends.
    /// </summary>
    private int _selectableIndex;
    private bool _isInGame;
    /// <summary>
    /// Latches for the edge detectors at the end of the class: each stays true while its direction
    /// is held, so a held stick or d-pad counts once.
    /// </summary>
    private bool isDpadUpDown;
    private bool isDpadDownDown;
    private bool isLSUpDown;
    private bool isLSDownDown;
    private bool _debugLog;

    public enum State : byte { Game, Video, Sound, Input, Keybinds }
    public State state;

    /// <summary>
    /// Inspector-editable pairing of a tab with the selectables the gamepad walks through, in
    /// order; Awake turns the list into _stateSelectables with one entry per tab.
    /// </summary>
    [Serializable]
    public class SettingsStateSelectables
    {
        public State state;
        public UnityEngine.UI.Selectable[] selectables;
    }

    [SerializeField] private List<SettingsStateSelectables> stateSelectables;
    private Dictionary<State, UnityEngine.UI.Selectable[]> _stateSelectables;
    

    /// <summary>
    /// Linear search for v; a value not in the array falls back to index 0. Example: 144 gives 6,
    /// while 100 gives 0.
    /// </summary>
    public static int GetFpsLimitIndexOfValue(int v)
    {
        for (int i = 0; i < fpsLimitArray.Length; i++)
            if (fpsLimitArray[i] == v) return i;

        return 0;
    }

    public void SetState(State s) {
        state = s;
        OnState(state);
    }
    /// <summary>
    /// Overload for UI events that pass an int; the cast goes through byte, so 3 becomes
    /// State.Input.
    /// </summary>
    public void SetState(int s) {
        state = (State)((byte)s);
        OnState(state);
    }

    private void OnState(State s)
    {
        // The underline keeps its own y and first takes the first tab button's x, then the loop
        // moves it to the selected button's x.
        var pos = selUnderline.position;
        pos.x = stateButtons[0].transform.position.x;
        selUnderline.position = pos;

        // Walks all five states: the chosen tab's panel is shown and its button made
        // non-interactable with the selected font color, while every other panel is hidden and its
        // button made clickable again.
        for (byte i = 0; i < 5; i++) {
            if ((State)i == s) {
                statePanels[i].gameObject.SetActive(true);
                stateButtons[i].interactable = false;
                stateButtonTexts[i].color = buttonSelFontColor;

                pos.x = stateButtons[i].transform.position.x;
                selUnderline.position = pos;
            } else {
                statePanels[i].gameObject.SetActive(false);
                stateButtons[i].interactable = true;
                stateButtonTexts[i].color = buttonFontColor;
            }
        }

        // Selection restarts at the first selectable of the new tab, if the tab has any.
        _selectableIndex = 0;
        if (_stateSelectables.ContainsKey(s) && _stateSelectables[s].Length > 0) {
            _stateSelectables[s][0].Select();
        }

        // Resetting keybinds is offered only on the Keybinds tab, and the button is hidden while
        // the menu switcher reports the gamepad as active.
        resetButton.gameObject.SetActive(state == State.Keybinds && !_menuSwitcher.isGamepadActive);

        FmodManager.Instance.Play(SoundEvent.Page);
    }

    private void Awake()
    {
        // Computed once: logging is off when logNothing is set, and otherwise on only if logAll or
        // the appSettingsMenu flag is set.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.appSettingsMenu);

        // Dictionary.Add throws on a repeated key, so each Keybind key and each tab in
        // stateSelectables may appear only once.
        _keybinds = new Dictionary<AppSettings.Key, Keybind>();
        for (int i = 0; i < keybinds.Length; i++)
            _keybinds.Add(keybinds[i].key, keybinds[i]);

        _stateSelectables = new Dictionary<State, UnityEngine.UI.Selectable[]>();
        foreach (var s in stateSelectables)
            _stateSelectables.Add(s.state, s.selectables);

        // These four toggles only get a click sound here; the values they control are written by
        // the On* handlers further down.
        alwaysRunToggle.onValueChanged.AddListener((v) => { FmodManager.Instance.Play(SoundEvent.UICheck); });
        usePushToTalk.onValueChanged.AddListener((v) => { FmodManager.Instance.Play(SoundEvent.UICheck); });
        useVoiceChat.onValueChanged.AddListener((v) => { FmodManager.Instance.Play(SoundEvent.UICheck); });
        autoSlotItemUseToggle.onValueChanged.AddListener((v) => { FmodManager.Instance.Play(SoundEvent.UICheck); });

        _isInGame = PlayerManager.Instance != null;

        // Options are added in AvailableLocales order, so a carousel index equals the locale index
        // that OnLangDD and UpdGameView use.
        langCL.ClearOptions();
        foreach (var l in LocalizationSettings.AvailableLocales.Locales)
            langCL.options.Add(l.LocaleName);
    }

    private void OnEnable()
    {
        // The manager's and then the local resolution options are prepared before the Upd*View
        // calls, so UpdVideoView sets scrResCL against a filled option list.
        AppSettingsManager.Instance.PrepareVideo();
        PrepareVideo();

        UpdGameView();
        UpdSoundView();
        UpdVideoView();
        UpdInputView();

        // Every opening starts on the Game tab.
        SetState(0);

        // Apply starts disabled until OnSettingsChange reports a change, and Reset is enabled only
        // while the pending keybinds differ from the defaults.
        applyButton.interactable = false;
        resetButton.interactable = !AppSettingsManager.Instance.newAppSettings.keybinds.Equals(AppSettingsManager.Instance.defaultKeybinds);
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the handlers stay attached while the
        // menu is disabled; OnVideoTest checks activeSelf for that reason.
        AppSettingsManager.Instance.onVideoTest += OnVideoTest;
        AppSettingsManager.Instance.onKeyBind += OnKeyBind;
        AppSettingsManager.Instance.onSettingsChange += OnSettingsChange;

        var pos = selUnderline.position;
        pos.x = stateButtons[0].transform.position.x;
        selUnderline.position = pos;
    }

    private void OnDestroy()
    {
        AppSettingsManager.Instance.onVideoTest -= OnVideoTest;
        AppSettingsManager.Instance.onKeyBind -= OnKeyBind;
        AppSettingsManager.Instance.onSettingsChange -= OnSettingsChange;
    }

    private void Update()
    {
        // Gamepad navigation follows the stored appSettings value, so a pending change to the
        // disable-gamepad toggle doesn't affect navigation yet.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
            GamepadInput();
        
        // Escape closes the menu from any tab, with or without a gamepad.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Close();
        }
    }
    private void GamepadInput()
    {
        // R1 and L1 step through the tabs with wraparound based on statePanels.Length: from the
        // last tab R1 goes to Game, and from Game L1 goes to the last tab.
        if (Input.GetButtonDown("R1"))
        {
            int idx = (byte)state;
            idx++;
            if (idx > statePanels.Length - 1) idx = 0;
            SetState(idx);
        }
        else if (Input.GetButtonDown("L1"))
        {
            int idx = (byte)state;
            idx--;
            if (idx < 0) idx = statePanels.Length - 1;
            SetState(idx);
        }

        // si keeps the index from before this frame, so Select is called only when the index
        // actually moved.
        int si = _selectableIndex;
        int length = 0;
        // length holds the last valid index, or 0 when the tab has no selectables. Example with
        // four selectables: length is 3, down from 3 gives 0, and up from 0 gives 3.
        if (GetDpadDownDown() || GetLSDownDown())
        {
            if (_stateSelectables.ContainsKey(state) && _stateSelectables[state].Length > 0)
                length = _stateSelectables[state].Length - 1;
            _selectableIndex++;
            if (_selectableIndex > length) _selectableIndex = 0;
        }
        else if (GetDpadUpDown() || GetLSUpDown()) {
            if (_stateSelectables.ContainsKey(state) && _stateSelectables[state].Length > 0)
                length = _stateSelectables[state].Length - 1;
            _selectableIndex--;
            if (_selectableIndex < 0) _selectableIndex = length;
        }

        // With no selectables the index wraps straight back to 0, si equals it, and the lookup is
        // skipped.
        if (si != _selectableIndex) _stateSelectables[state][_selectableIndex].Select();
    }
    public void Close()
    {
        // onClose is raised first, then the pending sound and game edits are cancelled and the new
        // settings are reset; pending video edits are not cancelled here.
        onClose?.Invoke();
        AppSettingsManager.Instance.CancelSoundSettings();
        AppSettingsManager.Instance.CancelGameSettings();
        AppSettingsManager.Instance.ResetNew();

        FmodManager.Instance.Play(SoundEvent.UIButton);
    }


    // Game
    public void OnLangDD(int v)
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.OnLangDD v={v}, {langCL.options[v]}");

        // The locale switches at once, and only its code is kept in newAppSettings; v is an index
        // into the same list langCL was filled from.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[v];
        AppSettingsManager.Instance.newAppSettings.game.lang = LocalizationSettings.SelectedLocale.Identifier.Code;

        if (_debugLog)
            Debug.Log($"- v={AppSettingsManager.Instance.appSettings.game.lang}->{AppSettingsManager.Instance.newAppSettings.game.lang}");

        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnAutosaveToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.game.autoSave = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnAutosaveSlider(float v)
    {
        // The float is truncated to a byte, so 4.7 becomes 4.
        AppSettingsManager.Instance.newAppSettings.game.autoSavePeriod = (byte)v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnDishwasherAssistToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.game.dishwasherAssist = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    private void UpdGameView()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.UpdGameView");

        for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; ++i) {
            Locale locale = LocalizationSettings.AvailableLocales.Locales[i];
            // The language view reads the pending lang, while the other game controls below read
            // stored appSettings values. If no locale code matches, langCL keeps its current
            // value.
            if (locale.Identifier.Code == AppSettingsManager.Instance.newAppSettings.game.lang) {
                if (_debugLog)
                    Debug.Log($"- {locale.Identifier.Code}=={ AppSettingsManager.Instance.newAppSettings.game.lang}");

                langCL.Value = i;
                break;
            }
        }

        autosaveToggle.isOn = AppSettingsManager.Instance.appSettings.game.autoSave;
        autosaveSlider.value = AppSettingsManager.Instance.appSettings.game.autoSavePeriod;
        dishwasherAssistToggle.isOn = AppSettingsManager.Instance.appSettings.game.dishwasherAssist;
    }


    // Video
    private void PrepareVideo()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.PrepareVideo");

        // screen resolutions
        List<string> options = new List<string>();
        // Each resolution becomes a "width x height" label, so a carousel index is the position in
        // scrResolutions that SetResolution later receives.
        foreach (Vector2Int item in AppSettingsManager.Instance.scrResolutions) {
            options.Add($"{item.x} x {item.y}");
        }

        // Cleared first so repeated OnEnable calls don't stack duplicate options.
        scrResCL.ClearOptions();
        foreach (var o in options) scrResCL.options.Add(o);
    }

    public void OnScrResDD(int v) {
        AppSettingsManager.Instance.SetResolution(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnScrModeDD(int v) {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.OnScrModeDD v={v}");

        AppSettingsManager.Instance.newAppSettings.video.screenMode = (byte)v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnQualityDD(int v) {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.OnQualityDD v={v}");

        AppSettingsManager.Instance.newAppSettings.video.quality = (byte)v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnFpsLimitDD(int v) {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.OnFpsLimitDD v={v}");

        // v indexes fpsLimitArray directly, so an option index past its nine entries throws
        // IndexOutOfRangeException.
        AppSettingsManager.Instance.newAppSettings.video.fpsLimit = fpsLimitArray[v];
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnShadowModeDD(int v) {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.OnShadowModeDD v={v}");

        AppSettingsManager.Instance.newAppSettings.video.shadowMode = (byte)v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    private void OnVideoTest(int i)
    {
        // Progress callback from the manager's video test. A value of 10 opens the panel and
        // suspends menu switching, and 0 closes it, resumes switching and schedules a view
        // refresh. The bar fills to i/10, so 5 gives 0.5, but the 0 branch returns before the fill
        // when the object is inactive.
        if (i == 0) {

            if (_debugLog)
                Debug.Log($"AppSettingsMenu.OnVideoTest scrResDD.value={scrResCL.Value}, scrResDDVal={scrResDDVal}");

            videoTestPanel.gameObject.SetActive(false);
            _menuSwitcher.isSuspended = false;

            // StartCoroutine can't run on an inactive GameObject, so the delayed refresh is
            // skipped while the menu is hidden.
            if (!gameObject.activeSelf) return;

            StartCoroutine(UpdViewC());

            if (_debugLog)
                Debug.Log($"- scrResDD.value={scrResCL.Value}, scrResDDVal={scrResDDVal}");

        } else if (i == 10) {
            videoTestPanel.gameObject.SetActive(true);
            _menuSwitcher.isSuspended = true;
        }

        videoTestProgress.fillAmount = (i*1f)/10;
    }

    public void VideoTestCancel()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.VideoTestCancel");

        // Closes the panel and resumes menu switching before asking the manager to undo the video
        // change; the menu itself stays open.
        videoTestPanel.gameObject.SetActive(false);
        _menuSwitcher.isSuspended = false;

        AppSettingsManager.Instance.CancelVideoSettings();
    }

    public void VideoTestConfirm()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.VideoTestConfirm");

        videoTestPanel.gameObject.SetActive(false);
        _menuSwitcher.isSuspended = false;

        // Unlike cancelling, confirming refreshes the video controls from the stored values and
        // raises onClose.
        AppSettingsManager.Instance.ConfirmVideoSettings();
        UpdVideoView();
        onClose?.Invoke();
    }

    public void ApplySettings()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.ApplySettings scrResDD.value={scrResCL.Value}, scrResDDVal={scrResDDVal}");

        // Resolution and screen mode are read from the carousels at apply time rather than in
        // their change handlers. TrySettings reports whether a video test started: if it did, the
        // menu stays open for the test panel, and onClose then comes from VideoTestConfirm.
        int resCLVal = scrResCL.Value;
        int scrModeCLVal = scrModeCL.Value;

        AppSettingsManager.Instance.SetResolution(resCLVal);
        AppSettingsManager.Instance.newAppSettings.video.screenMode = (byte)scrModeCLVal;
        AppSettingsManager.Instance.TrySettings(out bool doVideoTest);

        FmodManager.Instance.Play(SoundEvent.UIButton);

        if (!doVideoTest)
            onClose?.Invoke();
    }
    public void CancelSettings()
    {
        if (_debugLog)
            Debug.Log($"AppSettingsMenu.CancelSettings scrResDD.value={scrResCL.Value}, scrResDDVal={scrResDDVal}");

        // Discards pending video and sound edits without closing the menu.
        AppSettingsManager.Instance.CancelVideoSettings();
        AppSettingsManager.Instance.CancelSoundSettings();

        FmodManager.Instance.Play(SoundEvent.UIButton);
    }

    /// <summary>
    /// This reads the live Screen state, not the stored settings, with the numbering the settings
    /// store: FullScreenWindow maps to 1, Windowed to 2, and any other mode (Exclusive) to 0.
    /// </summary>
    private void UpdVideoView()
    {
        // GetResolutionIndex maps the current window size to a position in the same list scrResCL
        // shows.
        scrResDDVal = AppSettingsManager.Instance.GetResolutionIndex(Screen.width, Screen.height);
        scrResCL.Value = scrResDDVal;
        scrModeDDVal = 0;
        if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow) scrModeDDVal = 1;
        else if (Screen.fullScreenMode == FullScreenMode.Windowed) scrModeDDVal = 2;
        scrModeCL.Value = scrModeDDVal;

        if (_debugLog)
            Debug.Log($"AppSettingsMenu.UpdVideoView {AppSettingsManager.Instance.appSettings.video.quality}");

        // Quality is used directly as a carousel index, while fps goes through
        // GetFpsLimitIndexOfValue.
        qualityCL.Value = AppSettingsManager.Instance.appSettings.video.quality;
        fpsLimitCL.Value = GetFpsLimitIndexOfValue(AppSettingsManager.Instance.appSettings.video.fpsLimit);
        vsyncToggle.isOn = AppSettingsManager.Instance.appSettings.video.vsync;
        bloomToggle.isOn = AppSettingsManager.Instance.appSettings.video.bloom;
        chromaticAberrationToggle.isOn = AppSettingsManager.Instance.appSettings.video.chromaticAberration;
        depthOfFieldToggle.isOn = AppSettingsManager.Instance.appSettings.video.depthOfField;
        fovSlider.value = AppSettingsManager.Instance.appSettings.video.fov;
        postExposureSlider.value = AppSettingsManager.Instance.appSettings.video.postExposure;
    }

    private IEnumerator UpdViewC() {
        // Waits a quarter second before UpdVideoView rereads the live Screen values.
        yield return new WaitForSeconds(.25f);
        UpdVideoView();
    }
    public void OnBloomToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.video.bloom = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnVsyncToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.video.vsync = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnChromaticAberrationToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.video.chromaticAberration = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnDOFAberrationToggle(bool v) {
        AppSettingsManager.Instance.newAppSettings.video.depthOfField = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnFovSlider(float v) {
        // Truncated to a byte, so 90.6 becomes 90.
        AppSettingsManager.Instance.newAppSettings.video.fov = (byte)v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnPostExposureSlider(float v) {
        AppSettingsManager.Instance.newAppSettings.video.postExposure = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }



    // Sound
    public void OnMusicVolSlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.sound.musicVolume = v;
        // The volume is pushed to FMOD immediately, so the change is audible while it is still
        // pending.
        FmodManager.Instance.SetMusicVolume(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnSoundVolSlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.sound.soundVolume = v;
        FmodManager.Instance.SetSoundVolume(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnVoiceVolSlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.sound.voiceVolume = v;
        FmodManager.Instance.SetVoiceVolume(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    private void UpdSoundView()
    {
        musicVolSlider.value = AppSettingsManager.Instance.appSettings.sound.musicVolume;
        soundVolSlider.value = AppSettingsManager.Instance.appSettings.sound.soundVolume;
        voiceVolSlider.value = AppSettingsManager.Instance.appSettings.sound.voiceVolume;

        usePushToTalk.isOn = AppSettingsManager.Instance.appSettings.sound.usePushToTalk;
        useVoiceChat.isOn = AppSettingsManager.Instance.appSettings.sound.useVoiceChat;
    }

    // Input
    public void OnMouseSensitivitySlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.input.mouseSensitivity = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnInvertY(bool v)
    {
        AppSettingsManager.Instance.newAppSettings.input.invertMouseY = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnAlwaysRun(bool v)
    {
        AppSettingsManager.Instance.newAppSettings.input.alwaysRun = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnAutoSlotItemUse(bool v) {
        AppSettingsManager.Instance.newAppSettings.input.autoSlotItemUse = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnGamepadSensitivitySlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.input.gamepadSensitivity = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnGamepadDeadzoneSlider(float v)
    {
        AppSettingsManager.Instance.newAppSettings.input.gamepadDeadZone = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnDisableGamepad(bool v)
    {
        AppSettingsManager.Instance.newAppSettings.input.disableGamepad = v;
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    private void UpdInputView()
    {
        mouseSensitivitySlider.value = AppSettingsManager.Instance.appSettings.input.mouseSensitivity;
        invertYToggle.isOn = AppSettingsManager.Instance.appSettings.input.invertMouseY;
        alwaysRunToggle.isOn = AppSettingsManager.Instance.appSettings.input.alwaysRun;
        autoSlotItemUseToggle.isOn = AppSettingsManager.Instance.appSettings.input.autoSlotItemUse;
        disableGamepadToggle.isOn = AppSettingsManager.Instance.appSettings.input.disableGamepad;
        gamepadSensitivitySlider.value = AppSettingsManager.Instance.appSettings.input.gamepadSensitivity;
        gamepadDeadzoneSlider.value = AppSettingsManager.Instance.appSettings.input.gamepadDeadZone;
    }

    private void OnKeyBind(AppSettings.Key key) {
        // Raised by the manager when a binding changes; the indexer throws KeyNotFoundException if
        // no Keybind row was registered for that key.
        _keybinds[key].Upd();
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnUseVoiceChatToggle(bool v) {
        // Voice chat options go through manager setters instead of writing newAppSettings
        // directly.
        AppSettingsManager.Instance.SetUseVoiceChat(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    public void OnUsePushToTalkToggle(bool v) {
        AppSettingsManager.Instance.SetUsePushToTalk(v);
        AppSettingsManager.Instance.InvokeSettingsChange();
    }
    

    private void OnSettingsChange(bool obj)
    {
        // obj comes from the manager's change event and decides whether Apply is clickable, while
        // Reset uses the same keybind comparison as OnEnable.
        applyButton.interactable = obj;
        resetButton.interactable = !AppSettingsManager.Instance.newAppSettings.keybinds.Equals(AppSettingsManager.Instance.defaultKeybinds);
    }

    public void Reset()
    {
        // The pending keybinds are replaced by a freshly constructed Keybinds, every row is
        // refreshed to show it, and the change event then updates both buttons.
        AppSettingsManager.Instance.newAppSettings.keybinds = new AppSettings.Keybinds();
        foreach (Keybind item in keybinds) item.Upd();
        AppSettingsManager.Instance.InvokeSettingsChange();
    }

    /// <summary>
    /// Edge detector that returns true only on the first frame the d-pad axis goes past 0.5 and
    /// rearms once the axis drops back. Clearing the opposite latch lets a direct flip to down
    /// register at once. Example: 0.8 gives true, 0.9 on the next frame gives false, 0.2 rearms,
    /// and 0.7 gives true again.
    /// </summary>
    public bool GetDpadUpDown() {
        if (Input.GetAxis("DpadVertical") > 0.5f) {
            if (!isDpadUpDown) {
                isDpadUpDown = true;
                isDpadDownDown = false;
                return true;
            }
        } else isDpadUpDown = false;
        return false;
    }
    /// <summary>
    /// Mirror of GetDpadUpDown for axis values below -0.5.
    /// </summary>
    public bool GetDpadDownDown() {
        if (Input.GetAxis("DpadVertical") < -0.5f) {
            if (!isDpadDownDown) {
                isDpadDownDown = true;
                isDpadUpDown = false;
                return true;
            }
        } else isDpadDownDown = false;
        return false;
    }

    /// <summary>
    /// The same edge logic on the LeftVertical axis, with its own pair of latches.
    /// </summary>
    public bool GetLSUpDown()
    {
        if (Input.GetAxis("LeftVertical") > 0.5f) {
            if (!isLSUpDown) {
                isLSUpDown = true;
                isLSDownDown = false;
                return true;
            }
        } else isLSUpDown = false;
        return false;
    }
    public bool GetLSDownDown()
    {
        if (Input.GetAxis("LeftVertical") < -0.5f) {
            if (!isLSDownDown) {
                isLSDownDown = true;
                isLSUpDown = false;
                return true;
            }
        } else isLSDownDown = false;
        return false;
    }
}

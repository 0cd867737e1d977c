/*
 * Loads the app settings from a pretty-printed JSON file next to the data folder and keeps two
 * copies of them. `appSettings` is the committed copy that is applied and saved; `newAppSettings`
 * is a working copy that the settings UI edits through the setters, the key binding methods and
 * `SetResolution`. `TrySettings` commits and applies every section except video at once. A change
 * of resolution or screen mode is first tried for ten seconds and then rolled back, unless
 * `ConfirmVideoSettings` commits it or `CancelVideoSettings` drops it sooner. Events tell
 * listeners about pending changes, test ticks, key binds and applied video.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IngameDebugConsole;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class AppSettingsManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set by the first instance to run Awake; later instances destroy their GameObject.
    /// </summary>
    public static AppSettingsManager Instance;
    private bool _debugLog;
    /// <summary>
    /// Full path of settings.json, set in Awake before the first SaveToFile.
    /// </summary>
    string filePath;
    /// <summary>
    /// Committed settings: what is applied and what SaveToFile writes.
    /// </summary>
    [NonSerialized] public AppSettings appSettings;
    /// <summary>
    /// Working copy edited by the UI; ResetNew rebuilds it from appSettings, and
    /// InvokeSettingsChange compares the two copies.
    /// </summary>
    [NonSerialized] public AppSettings newAppSettings;

    /// <summary>
    /// Handle of the running video test coroutine, kept so Cancel and Confirm can stop it before it
    /// rolls back.
    /// </summary>
    Coroutine test;
    /// <summary>
    /// Seconds left in the video test, counting down from 10 to 0.
    /// </summary>
    [NonSerialized] public int testCountdown;
    /// <summary>
    /// Resolutions offered to the UI, built by PrepareVideo; SetResolution and GetResolutionIndex
    /// index into it.
    /// </summary>
    public List<Vector2Int> scrResolutions = new List<Vector2Int>();
    
    /// <summary>
    /// 0 here means no fixed cap: ApplyVideoSettings then uses the monitor refresh rate.
    /// </summary>
    public ushort[] fpsLimitValues = new ushort[] {0, 30, 60, 75, 90, 120, 144, 240, 360};
    
    public Action<bool> onSettingsChange;
    public Action<int> onVideoTest;
    public Action<AppSettings.Key> onKeyBind;
    public Action<AppSettings.Video> onVideoApply;
    
    public Action<bool> onUseVoiceChat;
    public Action<bool> onUsePushToTalk;
    
    public UniversalRenderPipelineAsset urpAsset;
    public VolumeProfile volumeProfile;
    public AppSettings.Keybinds defaultKeybinds;
    
    private void Awake()
    {
        // Per-class logging switch: off when logNothing is set, otherwise on if logAll or this
        // class's own flag is set.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.appSettingsManager);
        

        if (Instance == null)
        {
            Instance = this;
            // Keeps the settings object alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            // Built before the file is read, so the resolution list is ready when the UI opens.
            PrepareVideo();
            
            filePath = Application.dataPath + "/settings.json";
            
            if (System.IO.File.Exists(filePath))
            {
                string json = System.IO.File.ReadAllText(filePath);
                appSettings = JsonUtility.FromJson<AppSettings>(json);
                
                // Validate if the saved resolution is within the allowed range

                int width = appSettings.video.resolution.x;
                int height = appSettings.video.resolution.y;
                int displayWidth = Screen.currentResolution.width;
                int displayHeight = Screen.currentResolution.height;
                float displayRatio = displayWidth * 1.0f / displayHeight;
                // An aspect ratio that differs from the monitor's is rejected only in the two
                // fullscreen modes (0 and 1); a window may have any shape. E.g. 1280x1024 (1.25)
                // on a 2560x1440 (1.78) monitor in mode 0 is reset.
                var isBadRes = !Mathf.Approximately(width * 1.0f / height, displayRatio) && appSettings.video.screenMode < 2;
                // A resolution bigger than the monitor in either dimension is reset in any mode,
                // e.g. 3840x2160 on 2560x1440.
                var isHighRes = displayWidth < width || displayHeight < height;
                
                if (isBadRes || isHighRes)
                {
                    appSettings.video.resolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
                    appSettings.video.screenMode = 0; // fullscreen
                    // Writes the corrected values back so the bad resolution is not read again.
                    SaveToFile();
                }
                
                // A zero FOV is treated as unset and replaced with 75.
                if (appSettings.video.fov == 0)
                {
                    appSettings.video.fov = 75;
                }

                // A zero postExposure is treated as unset and replaced with 1.
                if (appSettings.video.postExposure == 0)
                {
                    appSettings.video.postExposure = 1;
                }
            }
            else
            {
                // No file yet: defaults are built from the current monitor resolution and saved at
                // once.
                appSettings = new AppSettings(Screen.currentResolution);
                SaveToFile();
                Master.Instance.isFirstLaunch = true;
            }
            
            defaultKeybinds = new AppSettings.Keybinds();

            DebugLogManager.Instance.toggleWithKey = Master.Instance.isDebug || Master.Instance.console;
            
            // Starts the working copy equal to the committed settings, so nothing counts as
            // changed.
            ResetNew();
        }
        else if (Instance != this)
            Destroy(gameObject);
    }

    void Start()
    {
        // Runs after Awake and applies everything, including a forced video apply, so the window
        // matches the saved settings.
        ApplySettings();
    }
    
    public void PrepareVideo()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.PrepareVideo current={Screen.currentResolution.width}x{Screen.currentResolution.height}");
        scrResolutions.Clear();
        Resolution[] resolutions = Screen.resolutions;
        if (_debugLog)
        {
            foreach (Resolution res in resolutions)
            {
                Debug.Log($"- {res.width}x{res.height}");
            }
        }
        
        Vector2Int currentMmonitorRes = GetCurrentDisplayResolutions();
        if (_debugLog) Debug.Log($"- currentMmonitorRes={currentMmonitorRes}");
        float aspectRatio = currentMmonitorRes.x * 1.0f / currentMmonitorRes.y;

        // Keeps only modes at least 720 px tall that have the monitor's aspect ratio and its
        // current refresh rate. The Any check drops sizes already added, so a size listed at
        // several rates appears once.
        for (int i = resolutions.Length - 1; i >= 0; i--)
        {
            var res = resolutions[i];
            if (res.height >= 720 && Mathf.Approximately(res.width * 1.0f / res.height, aspectRatio))
            {
                if (res.refreshRate == Screen.currentResolution.refreshRate)
                {
                    if (!scrResolutions.Any(r => r.x == res.width && r.y == res.height))
                    {
                        var resV = new Vector2Int(res.width, res.height);
                        scrResolutions.Add(resV);
                    }
                }
            }
        }

        // For monitors wider than 16:9, a 16:9 size at full monitor height is added, e.g.
        // 2560x1080 gives (int)(1.778*1080) = 1920x1080.
        float ratio = 16f / 9f;
        if (!Mathf.Approximately(aspectRatio, ratio))
        {
            if (aspectRatio > ratio)
            {
                var fittedRes16 = new Vector2Int((int)(ratio * currentMmonitorRes.y), currentMmonitorRes.y);
                scrResolutions.Add(fittedRes16);
            }
        }
        
        // Same for 4:3: 2560x1080 also gets 1440x1080. A monitor narrower than 4:3 gets neither
        // extra size.
        ratio = 4f / 3f;
        if (!Mathf.Approximately(aspectRatio, ratio))
        {
            if (aspectRatio > ratio)
            {
                var fittedRes4 = new Vector2Int((int)(ratio * currentMmonitorRes.y), currentMmonitorRes.y);
                scrResolutions.Add(fittedRes4);
            }
        }
    }
    
    /// <summary>
    /// Position of the display that holds the main window in Unity's display layout list.
    /// </summary>
    public int GetCurrentDisplayNumber()
    {
        List<DisplayInfo> displays = new List<DisplayInfo>();

        Screen.GetDisplayLayout(displays);

        return displays.IndexOf(Screen.mainWindowDisplayInfo);
    }
    
    /// <summary>
    /// Pixel size of the monitor that holds the main window, not the window's own size.
    /// </summary>
    public Vector2Int GetCurrentDisplayResolutions()
    {
        List<DisplayInfo> displays = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displays);
        int i = displays.IndexOf(Screen.mainWindowDisplayInfo);
        var c = displays[i];
        
        var res = new Vector2Int(c.width, c.height);
        return res;
    }

    /// <summary>
    /// Only changes the working copy; nothing is applied until TrySettings.
    /// </summary>
    public void SetResolution(int v)
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.SerResolution v={v}, {scrResolutions[v]}");
        if (v < scrResolutions.Count) 
            newAppSettings.video.resolution = scrResolutions[v];
    }
    
    /// <summary>
    /// Falls back to index 0 when the size is not in the list, so the UI then shows the first
    /// entry.
    /// </summary>
    public int GetResolutionIndex(int w, int h)
    {
        for (int i = 0; i < scrResolutions.Count; i++)
        {
            var r = scrResolutions[i];
            if (r.x == w && r.y == h) return i;
        }

        return 0;
    }

    /// <summary>
    /// Reads the live window into a Video: size, screenMode code (0 exclusive, 1 fullscreen window,
    /// 2 windowed) and the current frame-rate target.
    /// </summary>
    private AppSettings.Video GetCurrentVideo()
    {
        AppSettings.Video video = new AppSettings.Video(Screen.width, Screen.height);
        if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            video.screenMode = 0;
        else if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow)
            video.screenMode = 1;
        else if(Screen.fullScreenMode == FullScreenMode.Windowed)
            video.screenMode = 2;

        video.fpsLimit = (ushort)Application.targetFrameRate;

        return video;
    }
    
    /// <summary>
    /// Overwrites the whole file with the committed settings, pretty-printed.
    /// </summary>
    void SaveToFile()
    {
        string json = JsonUtility.ToJson(appSettings, true);
        System.IO.File.WriteAllText(filePath, json);
    }
    
    public void TrySettings(out bool needTest)
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.TrySettings");
        
        // Copy constructors give appSettings its own section objects, so later UI edits to the
        // working copy do not reach the committed copy.
        appSettings.game = new AppSettings.Game(newAppSettings.game);
        appSettings.sound = new AppSettings.Sound(newAppSettings.sound);
        appSettings.input = new AppSettings.Input(newAppSettings.input);
        appSettings.keybinds = new AppSettings.Keybinds(newAppSettings.keybinds);
        appSettings.avatar = new AppSettings.Avatar(newAppSettings.avatar);
        
        SaveToFile();
        
        // Video is skipped here; it is handled below through the test or the direct apply.
        ApplySettings(ignoreVideo: true);

        // Decided before appSettings.video changes, so it compares the old committed values with
        // the new ones.
        needTest = NeedVideoTest();
        
        if (_debugLog) Debug.Log($"-TrySettings: needTest={needTest} = {appSettings.video.resolution}, {appSettings.video.screenMode} == {newAppSettings.video.resolution}, {newAppSettings.video.screenMode}");
        if (needTest)
        {
            test = StartCoroutine(TestVideoSettings());
        }
        else
        {
            // Changes that only touch fps, vsync or quality are committed and applied at once,
            // with no test.
            appSettings.video = new AppSettings.Video(newAppSettings.video);
            ApplyVideoSettings(newAppSettings.video);
            SaveToFile();
        }
    }
    
    /// <summary>
    /// Pushes the committed settings to the engine, audio, localization and input, then saves;
    /// forced makes Screen.SetResolution run even if the window already matches.
    /// </summary>
    void ApplySettings(bool ignoreVideo = false)
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.ApplySettings");
        
        if(!ignoreVideo)
            ApplyVideoSettings(appSettings.video, true);
        
        ApplySoundSettings();
        ApplyGameSettings();
        ApplyInputSettings();

        SaveToFile();
    }

    /// <summary>
    /// Selects the first locale whose code matches the saved language; if none matches, the current
    /// locale stays.
    /// </summary>
    void ApplyGameSettings()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.ApplyGameSettings {appSettings.game.lang}, {newAppSettings.game.lang}");
        foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (locale.Identifier.Code == appSettings.game.lang)
            {
                if(_debugLog) Debug.Log($"- {locale.Identifier.Code}=={appSettings.game.lang}");
                LocalizationSettings.SelectedLocale = locale;
                break;
            }
        }
    }
    

    /// <summary>
    /// Applies the trial video, then calls onVideoTest with 10, 9 … 1, one per second. After that
    /// it restores the committed video and sends 0. ConfirmVideoSettings must stop it first to keep
    /// the trial.
    /// </summary>
    IEnumerator TestVideoSettings()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.TestVideoSettings");
        ApplyVideoSettings(newAppSettings.video);
        
        testCountdown = 10;
        while (testCountdown > 0)
        {
            onVideoTest?.Invoke(testCountdown);
            yield return new WaitForSeconds(1);
            testCountdown--;
        }
        
        ApplyVideoSettings(appSettings.video, true);
        onVideoTest?.Invoke(testCountdown);
    }
    
    public void CancelVideoSettings()
    {
        if(_debugLog) Debug.Log($"AppSettingsManager.CancelVideoSettings");
        // Stops the countdown so it cannot roll back again later.
        if (test != null) StopCoroutine(test);

        ApplyVideoSettings(appSettings.video, true);
        // Drops all pending edits in the working copy, not only the video ones.
        ResetNew();
        
        // Sends 0, the same value the test sends when it ends, so listeners can close the prompt.
        onVideoTest?.Invoke(0);
    }

    /// <summary>
    /// The trial video is already on screen; this only stops the rollback, commits and saves it,
    /// and resets the working copy.
    /// </summary>
    public void ConfirmVideoSettings()
    {
        if(_debugLog) Debug.Log($"AppSettingsManager.ConfirmVideoSettings");
        if (test != null) StopCoroutine(test);
        
        appSettings.video = new AppSettings.Video(newAppSettings.video);
        SaveToFile();
        
        ResetNew();
    }

    void ApplyVideoSettings(AppSettings.Video video, bool forced = false)
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.ApplyVideoSettings r1={appSettings.video.resolution}, m1={appSettings.video.screenMode}, r2={video.resolution}, m2={video.screenMode}");
        
        // screenMode 1 maps to a fullscreen window, 2 to windowed, and any other value to
        // exclusive fullscreen.
        var mode = FullScreenMode.ExclusiveFullScreen;
        if (video.screenMode == 1) mode = FullScreenMode.FullScreenWindow;
        else if (video.screenMode == 2) mode = FullScreenMode.Windowed;

        var curVideo = GetCurrentVideo();
        
        // Skips the resize when the live window already has this size and mode, unless forced.
        if (curVideo.resolution != video.resolution || curVideo.screenMode != video.screenMode || forced)
        {
            Screen.SetResolution(video.resolution.x, video.resolution.y, mode);
        }
        
        // fpsLimit 0 follows the monitor: a 144 Hz display gives a target of 144, and a 59.94 Hz
        // display is cut to 59 by the int cast.
        Application.targetFrameRate = video.fpsLimit == 0 ? (int)Screen.currentResolution.refreshRateRatio.value : video.fpsLimit;
        QualitySettings.vSyncCount = video.vsync ? 1 : 0;
        
        if (_debugLog) Debug.Log($"- {Screen.width} x {Screen.height}, {Screen.fullScreenMode}, {Application.targetFrameRate}Hz");
        
        // Passing true also applies quality changes that are costly to switch.
        QualitySettings.SetQualityLevel((int)video.quality, true);
        
        onVideoApply?.Invoke(video);
    }
    
    /// <summary>
    /// A test is needed when the new resolution differs from the live window, or the new screen
    /// mode differs from the committed one.
    /// </summary>
    private bool NeedVideoTest()
    {
        return GetCurrentVideo().resolution != newAppSettings.video.resolution ||
               appSettings.video.screenMode != newAppSettings.video.screenMode;
    }
    
    /// <summary>
    /// Fills the avatar name only when the given name is non-empty and no name is stored. Both
    /// copies are written, so the working copy does not show up as a pending change.
    /// </summary>
    public void UpdNameIfEmpty(string name)
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.UpdNameIfEmpty name={name}, appSettings.avatar.name={appSettings.avatar.name}, ");
        
        if(name == "" || appSettings.avatar.name != "") return;

        appSettings.avatar.name = newAppSettings.avatar.name = name;
        SaveToFile();
    }
    
    public void ResetNew()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.ResetNew");
        // The working copy is rebuilt with AppSettings' copy constructor from the committed
        // settings.
        newAppSettings = new AppSettings(appSettings);
    }
    
    /// <summary>
    /// Puts back the committed language, undoing any locale preview selected while editing.
    /// </summary>
    public void CancelGameSettings()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.CancelGameSettings");
        foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (locale.Identifier.Code == appSettings.game.lang)
            {
                if(_debugLog) Debug.Log($"- {locale.Identifier.Code}=={appSettings.game.lang}");
                LocalizationSettings.SelectedLocale = locale;
                break;
            }
        }
    }
    
    /// <summary>
    /// Sends the committed volumes to the audio manager.
    /// </summary>
    public void ApplySoundSettings()
    {
        FmodManager.Instance.SetMusicVolume(appSettings.sound.musicVolume);
        FmodManager.Instance.SetSoundVolume(appSettings.sound.soundVolume);
        FmodManager.Instance.SetVoiceVolume(appSettings.sound.voiceVolume);
    }
    
    /// <summary>
    /// Same calls as ApplySoundSettings, used to undo volume previews made from the working copy.
    /// </summary>
    public void CancelSoundSettings()
    {
        FmodManager.Instance.SetMusicVolume(appSettings.sound.musicVolume);
        FmodManager.Instance.SetSoundVolume(appSettings.sound.soundVolume);
        FmodManager.Instance.SetVoiceVolume(appSettings.sound.voiceVolume);
    }
    
    void ApplyInputSettings()
    {
        // The stored sensitivity is divided by ten, e.g. 25 becomes a LookSensitivity of 2.5.
        PlayerInput.LookSensitivity = appSettings.input.mouseSensitivity / 10f;
        PlayerInput.InvertYAxis = appSettings.input.invertMouseY;
        if (_debugLog) Debug.Log($"AppSettingsManager.ApplyInputSettings MSence={PlayerInput.LookSensitivity}, InvY={PlayerInput.InvertYAxis}");
    }
    
    void CancelInputSettings()
    {
    }
    

    public void ResetKeybinds()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.ResetKeybinds");
        // This resets newAppSettings, the working copy that the UI edits and that GetKeyCode
        // reads.
        newAppSettings.keybinds = new AppSettings.Keybinds();
    }
    
    /// <summary>
    /// Reads the working copy, so the UI shows bindings that are not yet committed. Any value with
    /// no case, such as none, returns the use binding.
    /// </summary>
    public KeyCode GetKeyCode(AppSettings.Key key)
    {
        switch (key)
        {
            case AppSettings.Key.forward: return newAppSettings.keybinds.forward;
            case AppSettings.Key.backward: return newAppSettings.keybinds.backward;
            case AppSettings.Key.left: return newAppSettings.keybinds.left;
            case AppSettings.Key.right: return newAppSettings.keybinds.right;
            case AppSettings.Key.run: return newAppSettings.keybinds.run;
            case AppSettings.Key.crouch: return newAppSettings.keybinds.crouch;
            case AppSettings.Key.jump: return newAppSettings.keybinds.jump;
            case AppSettings.Key.fire: return newAppSettings.keybinds.fire;
            case AppSettings.Key.reload: return newAppSettings.keybinds.reload;
            case AppSettings.Key.use: return newAppSettings.keybinds.use;
            case AppSettings.Key.drop: return newAppSettings.keybinds.drop;
            case AppSettings.Key.inventory: return newAppSettings.keybinds.inventory;
            case AppSettings.Key.recipes: return newAppSettings.keybinds.recipes;
            case AppSettings.Key.quests: return newAppSettings.keybinds.quests;
            case AppSettings.Key.status: return newAppSettings.keybinds.status;
            case AppSettings.Key.remove: return newAppSettings.keybinds.remove;
            case AppSettings.Key.voiceChat: return newAppSettings.keybinds.voiceChat;
            case AppSettings.Key.locator: return newAppSettings.keybinds.locator;
            default: return newAppSettings.keybinds.use;
        }
    }
    
    /// <summary>
    /// Swaps bindings on conflict: if keyCode already belongs to another action, that action gets
    /// key's current code. E.g. jump=Space and run=LeftShift; binding run to Space gives jump
    /// LeftShift and run Space. With key none, the other action keeps its code.
    /// </summary>
    public void TryBindKey(AppSettings.Key key, KeyCode keyCode)
    {
        if (GetNewKeyByKeyCode(keyCode, out var newKey))
        {
            if(key != AppSettings.Key.none)
                BindKey(newKey, GetKeyCode(key));
        }
        BindKey(key, keyCode);
    }
    
    /// <summary>
    /// Writes only the working copy. onKeyBind fires even when key matches no case, such as none.
    /// </summary>
    public void BindKey(AppSettings.Key key, KeyCode keyCode)
    {
        switch (key)
        {
            case AppSettings.Key.forward: newAppSettings.keybinds.forward = keyCode; break;
            case AppSettings.Key.backward: newAppSettings.keybinds.backward = keyCode; break;
            case AppSettings.Key.left: newAppSettings.keybinds.left = keyCode; break;
            case AppSettings.Key.right: newAppSettings.keybinds.right = keyCode; break;
            case AppSettings.Key.run: newAppSettings.keybinds.run = keyCode; break;
            case AppSettings.Key.crouch: newAppSettings.keybinds.crouch = keyCode; break;
            case AppSettings.Key.jump: newAppSettings.keybinds.jump = keyCode; break;
            case AppSettings.Key.fire: newAppSettings.keybinds.fire = keyCode; break;
            case AppSettings.Key.reload: newAppSettings.keybinds.reload = keyCode; break;
            case AppSettings.Key.use: newAppSettings.keybinds.use = keyCode; break;
            case AppSettings.Key.drop: newAppSettings.keybinds.drop = keyCode; break;
            case AppSettings.Key.inventory: newAppSettings.keybinds.inventory = keyCode; break;
            case AppSettings.Key.recipes: newAppSettings.keybinds.recipes = keyCode; break;
            case AppSettings.Key.quests: newAppSettings.keybinds.quests = keyCode; break;
            case AppSettings.Key.status: newAppSettings.keybinds.status = keyCode; break;
            case AppSettings.Key.remove: newAppSettings.keybinds.remove = keyCode; break;
            case AppSettings.Key.voiceChat: newAppSettings.keybinds.voiceChat = keyCode; break;
            case AppSettings.Key.locator: newAppSettings.keybinds.locator = keyCode; break;
        }
        onKeyBind?.Invoke(key);
    }

    /// <summary>
    /// Checks the actions in a fixed order and reports the first one bound to keyCode. Returns
    /// false with none when no action uses it.
    /// </summary>
    public bool GetNewKeyByKeyCode(KeyCode keyCode, out AppSettings.Key key)
    {
        if (newAppSettings.keybinds.forward == keyCode)
        {
            key = AppSettings.Key.forward;
            return true;
        }
        if (newAppSettings.keybinds.backward == keyCode)
        {
            key = AppSettings.Key.backward;
            return true;
        }
        if (newAppSettings.keybinds.left == keyCode)
        {
            key = AppSettings.Key.left;
            return true;
        }
        if (newAppSettings.keybinds.right == keyCode)
        {
            key = AppSettings.Key.right;
            return true;
        }
        if (newAppSettings.keybinds.run == keyCode)
        {
            key = AppSettings.Key.run;
            return true;
        }
        if (newAppSettings.keybinds.crouch == keyCode)
        {
            key = AppSettings.Key.crouch;
            return true;
        }
        if (newAppSettings.keybinds.jump == keyCode)
        {
            key = AppSettings.Key.jump;
            return true;
        }
        if (newAppSettings.keybinds.fire == keyCode)
        {
            key = AppSettings.Key.fire;
            return true;
        }
        if (newAppSettings.keybinds.reload == keyCode)
        {
            key = AppSettings.Key.reload;
            return true;
        }
        if (newAppSettings.keybinds.use == keyCode)
        {
            key = AppSettings.Key.use;
            return true;
        }
        if (newAppSettings.keybinds.drop == keyCode)
        {
            key = AppSettings.Key.drop;
            return true;
        }
        if (newAppSettings.keybinds.inventory == keyCode)
        {
            key = AppSettings.Key.inventory;
            return true;
        }
        if (newAppSettings.keybinds.recipes == keyCode)
        {
            key = AppSettings.Key.recipes;
            return true;
        }
        if (newAppSettings.keybinds.quests == keyCode)
        {
            key = AppSettings.Key.quests;
            return true;
        }
        if (newAppSettings.keybinds.status == keyCode)
        {
            key = AppSettings.Key.status;
            return true;
        }
        if (newAppSettings.keybinds.remove == keyCode)
        {
            key = AppSettings.Key.remove;
            return true;
        }
        if (newAppSettings.keybinds.voiceChat == keyCode)
        {
            key = AppSettings.Key.voiceChat;
            return true;
        }
        if (newAppSettings.keybinds.locator == keyCode)
        {
            key = AppSettings.Key.locator;
            return true;
        }

        key = AppSettings.Key.none;
        return false;
    }

    /// <summary>
    /// Updates the working copy and tells listeners at once, before any commit.
    /// </summary>
    public void SetUseVoiceChat(bool v)
    {
        newAppSettings.sound.useVoiceChat = v;
        onUseVoiceChat?.Invoke(v);
    }
    
    public void SetUsePushToTalk(bool v)
    {
        newAppSettings.sound.usePushToTalk = v;
        onUsePushToTalk?.Invoke(v);
    }
    
    public void InvokeSettingsChange()
    {
        if (_debugLog) Debug.Log($"AppSettingsManager.InvokeSettingsChange");
        // Sends true when the working copy differs from the committed one, as decided by
        // AppSettings.Equals.
        onSettingsChange?.Invoke(!appSettings.Equals(newAppSettings));
    }
}

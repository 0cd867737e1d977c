/*
 * Keeps one persistent FMOD audio controller across scene loads, holding music, sound and voice
 * buses and a lookup from SoundEvent to FMOD event references. Awake builds the lookup from the
 * hub's lists, Start fetches the buses and applies saved volumes, and each scene load cuts all
 * playing events on the three buses. Play fires a one-shot for a mapped event.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

public class FmodManager : MonoBehaviour
{
    public static FmodManager Instance;
    public bool musicEnabled = true;
    public bool soundEnabled = true;
    public bool voiceEnabled = true;
    private float _musicVolume = 0.8f;
    private float _soundVolume = 0.8f;
    private float _voiceVolume = 0.8f;
    private FMOD.Studio.Bus musicBus;
    private FMOD.Studio.Bus soundBus;
    private FMOD.Studio.Bus voiceBus;
    private bool _debugLog;

    [SerializeField]
    private SoundEventHub _hub;

    /// <summary>
    /// Filled in Awake from every list in _hub; the first entry for an event wins and later
    /// duplicates are logged as errors.
    /// </summary>
    private Dictionary<SoundEvent, EventReference> _sounds;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);
        if (_debugLog)
            Debug.Log("FmodManager.Awake");
        // The first instance becomes the singleton and survives scene changes; any later copy
        // destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        
        _sounds = new Dictionary<SoundEvent, EventReference>();
        // With no hub or empty lists the lookup stays empty and Play does nothing.
        if (_hub != null && _hub.soundEventLists != null && _hub.soundEventLists.Length > 0)
            foreach (var l in _hub.soundEventLists)
                foreach (var s in l.soundEvents)
                {
                    if (!_sounds.ContainsKey(s.soundEvent))
                        _sounds.Add(s.soundEvent, s.eventRef);
                    else
                        Debug.LogError($"SoundManager.Awake duplicate event={s.soundEvent} in list={l.name}");
                }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        // Buses are fetched in Start rather than Awake, so volume setters called before Start act
        // on unset bus handles.
        musicBus = RuntimeManager.GetBus("bus:/Music");
        soundBus = RuntimeManager.GetBus("bus:/Sound");
        voiceBus = RuntimeManager.GetBus("bus:/Voice");

        SetMusicVolume(AppSettingsManager.Instance.appSettings.sound.musicVolume);
        SetSoundVolume(AppSettingsManager.Instance.appSettings.sound.soundVolume);
        SetVoiceVolume(AppSettingsManager.Instance.appSettings.sound.voiceVolume);
        
        // The enabled flags override the stored volume. Example: musicEnabled false with a saved
        // 0.5 gives bus volume 0 while _musicVolume keeps 0.5.
        musicBus.setVolume(musicEnabled ? _musicVolume : 0f);
        soundBus.setVolume(soundEnabled ? _soundVolume : 0f);
        voiceBus.setVolume(voiceEnabled ? _voiceVolume : 0f);
    }
    
    private void OnSceneLoaded(Scene scene, LoadSceneMode arg1)
    {
        // IMMEDIATE cuts events without fade so no sound from the previous scene carries over.
        musicBus.stopAllEvents(STOP_MODE.IMMEDIATE);
        soundBus.stopAllEvents(STOP_MODE.IMMEDIATE);
        voiceBus.stopAllEvents(STOP_MODE.IMMEDIATE);
    }

    /// <summary>
    /// Stores the value and applies it to the bus right away, ignoring musicEnabled; the other two
    /// setters work the same way.
    /// </summary>
    public void SetMusicVolume(float v)
    {
        _musicVolume = v;
        musicBus.setVolume(v);
    }
    
    public void SetSoundVolume(float v)
    {
        _soundVolume = v;
        soundBus.setVolume(v);
    }

    public void SetVoiceVolume(float v)
    {
        _voiceVolume = v;
        voiceBus.setVolume(v);
    }

    public void Play(SoundEvent soundEvent)
    {
        // None and events missing from the lookup are skipped silently.
        if (soundEvent == SoundEvent.None)
            return;
        if (_sounds.ContainsKey(soundEvent))
        {
            if (_debugLog)
                Debug.Log($"SoundManager.Play {soundEvent}");
            RuntimeManager.PlayOneShot(_sounds[soundEvent]);
        }
    }
}

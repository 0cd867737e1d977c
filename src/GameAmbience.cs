/*
 * Drives one ambience emitter through a global FMOD parameter so the ambience can change without
 * restarting the event.
 */
using FMODUnity;
using UnityEngine;

public class GameAmbience : MonoBehaviour
{
    public enum Ambience : byte {
        None = 0,
        Forest = 1,
        Field = 2,
        Lake = 3,
        Swamp = 4,
        DarkForest = 5,
        EmptyTavern = 10,
        CrowdedTavern = 11
    }
    /// <summary>
    /// Set by every Awake, so the last GameAmbience to wake becomes the instance.
    /// </summary>
    public static GameAmbience Instance;
    [SerializeField] private StudioEventEmitter _ambienceSrc;
    private bool _debugLog;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);
        Instance = this;
        if (_debugLog)
            Debug.Log("GameAmbience.Awake");
    }

    private void Start()
    {
        // Each scene starts on Forest until something calls SetAmbience.
        SetAmbience(Ambience.Forest);
    }

    public void SetAmbience(Ambience a)
    {
        if (a == Ambience.None)
            _ambienceSrc.Stop();
        else
        {
            // The enum's byte value becomes the parameter value, e.g. Lake gives 3.0 and
            // CrowdedTavern gives 11.0.
            RuntimeManager.StudioSystem.setParameterByName("ambience", (float)a);
            // Play is only called when stopped, so switching between non-None values only moves
            // the parameter.
            if (!_ambienceSrc.IsPlaying())
                _ambienceSrc.Play();
        }
    }
}

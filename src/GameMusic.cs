/*
 * Drives background music from one coroutine that wakes every second and picks between calm day,
 * night or cave tracks, battle music and silence. Battle state comes from the local player's
 * danger event, which is subscribed only after that player spawns. Suspension comes from the
 * jukebox count event or SetSuspended, and both write the same flag. The coroutine holds a single
 * FMOD event instance at a time, polls its playback state, and waits a random pause between calm
 * tracks.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class GameMusic : MonoBehaviour
{
    public enum Area : byte
    {
        None,
        Tavern,
        Forest,
        DarkForest,
        Field,
        Lake,
        Cave,
    }


    public static GameMusic Instance;

    private bool _debugLog;

    [SerializeField] private FMODUnity.EventReference _dayMusic;
    [SerializeField] private FMODUnity.EventReference _nightMusic;
    [SerializeField] private FMODUnity.EventReference _battleMusic;
    [SerializeField] private FMODUnity.EventReference _caveMusic;

    /// <summary>
    /// Range in seconds, x to y, of silence between calm tracks; with the defaults a new calm track
    /// starts 60 to 120 one-second ticks after the last one stops.
    /// </summary>
    [SerializeField] private Vector2 _calmMusicPause = new Vector2(60, 120);

    private bool _isInBattle;
    /// <summary>
    /// Written by both OnJukeboxesAround and SetSuspended, so whichever call comes last decides.
    /// </summary>
    private bool _suspend;

    public Area area;


    

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.gameMusic);

        Instance = this;
    }

    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        JukeboxManager.Instance.onJukeboxesAround += OnJukeboxesAround;

        StartCoroutine(PlayMusicC());
    }

    private void OnDestroy()
    {
        JukeboxManager.Instance.onJukeboxesAround -= OnJukeboxesAround;

        if (PlayerManager.Instance.isLocalPlayerSpawned)
        {
            // The danger handler is only added in OnLocalPlayerSpawn, so it is removed only when
            // that spawn has happened.
            PlayerNet.Instance.onDanger -= OnDanger;
        }
    }

    private void OnLocalPlayerSpawn()
    {
        // Unsubscribes itself so the danger handler is added once.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;

        PlayerNet.Instance.onDanger += OnDanger;
    }

    private void OnDanger(int enemyCount)
    {
        if (_debugLog)
        {
            Debug.Log($"GameMusic.OnDanger {enemyCount}");
        }


        _isInBattle = enemyCount > 0;


    }

    private void OnJukeboxesAround(int v)
    {
        _suspend = v > 0;
    }

    public void SetSuspended(bool v)
    {
        _suspend = v;
    }

    public EventInstance Play(EventReference musicEventRef)
    {
        if (_debugLog)
        {
            Debug.Log("GameMusic.Play " + musicEventRef.ToString());
        }

        // Releasing right after start lets FMOD free the instance once it stops; the returned
        // handle is what PlayMusicC polls.
        EventInstance i = RuntimeManager.CreateInstance(musicEventRef);
        i.start();
        i.release();
        return i;
    }



    private System.Collections.IEnumerator PlayMusicC()
    {
        // Day is strictly between hours 6 and 18: 12 counts as day, while 6 and 18 count as night.
        bool isDayTime = DayNight.Instance.dayTime > 6 & DayNight.Instance.dayTime < 18;
        
        EventInstance eventInstance = Play(isDayTime ? _dayMusic : _nightMusic);

        float silenceTime = UnityEngine.Random.Range(_calmMusicPause.x, _calmMusicPause.y);

        bool isBallteMusicPlaying = false;
        
        while (true)
        {
            eventInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
            if (state != PLAYBACK_STATE.STOPPED)
            {
                // While suspended, a playing track is cut at once and the stopped branch below
                // does nothing, so the silence countdown also pauses.
                if (_suspend)
                {
                    eventInstance.stop(STOP_MODE.IMMEDIATE);
                }    
                else if (_isInBattle) 
                {
                    // Battle music is swapped in once per battle, and the pause is re-rolled so a
                    // fresh wait follows the battle.
                    if (!isBallteMusicPlaying)
                    {
                        eventInstance.stop(STOP_MODE.IMMEDIATE);
                        eventInstance = Play(_battleMusic);
                        silenceTime = UnityEngine.Random.Range(_calmMusicPause.x, _calmMusicPause.y);
                        isBallteMusicPlaying = true;

                        if (_debugLog)
                        {
                            Debug.Log($"- start battle");
                        }
                    }
                }
                else if (!_isInBattle & isBallteMusicPlaying)
                {
                    eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    isBallteMusicPlaying = false;

                    if (_debugLog)
                    {
                        Debug.Log($"- stop battle");
                    }
                }
            }
            else if (!_suspend)
            {
                if (_isInBattle)
                {
                    // Stopped battle music restarts at once while the battle lasts, so it repeats
                    // with no pause.
                    eventInstance = Play(_battleMusic);
                    isBallteMusicPlaying = true;

                    if (_debugLog)
                    {
                        Debug.Log($"- continue battle");
                    }
                }
                else if (silenceTime <= 0)
                {
                    isDayTime = DayNight.Instance.dayTime > 6 & DayNight.Instance.dayTime < 18;
                    // Area is read only here, so SetArea changes the music only when the next calm
                    // track starts.
                    if (area == Area.Cave)
                    {
                        eventInstance = Play(_caveMusic);
                    }
                    else
                    {
                        eventInstance = Play(isDayTime ? _dayMusic : _nightMusic);
                    }
                    
                    isBallteMusicPlaying = false;
                    silenceTime = UnityEngine.Random.Range(_calmMusicPause.x, _calmMusicPause.y);


                    if (_debugLog)
                    {
                        Debug.Log($"- start calm");
                    }
                }
                else
                {
                    // One step per pass, matching the one-second wait, so silenceTime counts down
                    // in seconds.
                    silenceTime -= 1;
                }
            }




            yield return new WaitForSeconds(1f);
        }
    }

    public void SetArea(Area a)
    {
        area = a;
    }

}

/*
 * Runs a networked jukebox whose playback state lives in replicated variables: the current track,
 * the loop flag, the volume and an ordered list of checked tracks. Player requests arrive as
 * server RPCs. These either write this jukebox's own variables or, when JukeboxManager has a sync
 * master furniture id, go through the manager so every synced jukebox changes together. Each peer
 * reacts to variable changes by starting or stopping its own FMOD event instance attached to this
 * transform. FixedUpdate notices when local playback ends, then replays or advances tracks, and
 * tells the manager when the local player comes within range. Awake must run before OnNetworkSpawn
 * because it creates the track list and the interaction subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// This class handles the playback and interaction logic for a Jukebox object in the game.
/// </summary>
public class Jukebox : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake from the DebugLog singleton; either this or the inspector flag below turns on
    /// the Debug.Log calls in this class.
    /// </summary>
    private bool _debugLog;
    [SerializeField] private bool _localDebugLog;

    private Interactive _interactive;
    public Furniture furniture;
    public JukeboxView jukeboxView;

    /// <summary>
    /// 0 means no track; any change to a nonzero value makes every peer call PlayTrack through
    /// OnCurrentTrackIdChanged.
    /// </summary>
    [NonSerialized] public NetworkVariable<byte> currentTrackId = new();
    [NonSerialized] public NetworkVariable<bool> loop = new(false);
    /// <summary>
    /// Treated as a percentage and divided by 100 before reaching FMOD, so 50 becomes a volume of
    /// 0.5.
    /// </summary>
    [NonSerialized] public NetworkVariable<byte> volume = new(0);
    /// <summary>
    /// The list order is the playlist order used by GetNextMusicTrackId and
    /// GetPreviousMusicTrackId; it has no initializer and is created in Awake.
    /// </summary>
    [NonSerialized] public NetworkList<byte> checkedMusicTracks;
    /// <summary>
    /// Holds a default handle until the first PlayTrack; every playback-state check in this class
    /// treats a non-OK result as not playing.
    /// </summary>
    private EventInstance _eventInstance;

    /// <summary>
    /// Variable to store the player around checker 
    /// </summary>
    private bool _isPlayerAround;

    /// <summary>
    /// A distance within jukebox player around or not
    /// </summary>
    private float _suspendMusicDist = 20f;

    /// <summary>
    /// The jukebox is locally playing by the player with or without the sound sounding
    /// </summary>
    public bool isLocallyPlaying;

    /// <summary>
    /// The saved data of the jukebox device (for loading the game)
    /// </summary>
    [NonSerialized] public SavedDevice.Jukebox savedJukebox;

    /// <summary>
    /// Initializes the jukebox state and event listeners when the object awakens.
    /// </summary>
    private void Awake()
    {
        // logNothing wins over both logAll and the jukebox flag.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.jukebox);
        _interactive = GetComponent<Interactive>();
        // Removed again in OnNetworkDespawn.
        _interactive.onInteract += Interact;
        // get furniture
        furniture = GetComponent<Furniture>();
        // create new singular instance of the checkedMusicTracks
        checkedMusicTracks = new NetworkList<byte>();
    }

    /// <summary>
    /// This method is called when the jukebox is spawned on the network.
    /// Initializes the jukebox state and event listeners when the object is spawned.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        // Spawn order: restore saved settings or the server default volume, subscribe to changes,
        // register with the manager under the furniture id, and then, if another jukebox is the
        // sync master and is playing, start its track at its current timeline position so this
        // jukebox joins mid-song.
        base.OnNetworkSpawn();

        // load saved jukebox settings
        if (SaveManager.Instance.isLoadingGame && savedJukebox != null)
        {
            // set saved loop
            loop.Value = savedJukebox.loop;
            // set saved volume
            volume.Value = savedJukebox.volume;
            // set saved checked music tracks
            if (savedJukebox.checkedMusicTracks != null && savedJukebox.checkedMusicTracks.Length > 0)
                // foreach byte in the saved checked music tracks
                foreach (var b in savedJukebox.checkedMusicTracks)
                    // add the track to be checked 
                    checkedMusicTracks.Add(b);
        }
        else
        {
            // Only the server sets the default, and clients receive it through replication.
            if (IsServer)
            {
                // set default volume to 50%
                volume.Value = 50;
            }
        }

        // subscribing to the jukebox manager for syncing across all other jukeboxes
        JukeboxManager.Instance.syncToFurnitureId.OnValueChanged += OnsyncToFurnitureIdChanged;
        // subcribing self property for listening for changes
        currentTrackId.OnValueChanged += OnCurrentTrackIdChanged;
        // Subscribing after the initial values are set means the assignments above raise no
        // callbacks here; PlayTrack applies the volume itself anyway.
        volume.OnValueChanged += OnVolumeChanged;

        if (IsServer)
        {
            // set furniture as removable
            furniture.isRemoveAvailable.Value = true;
        }

        // add to jukebox manager
        JukeboxManager.Instance.AddJukebox(furniture.id.Value, this);

        // if there's a sync device and the current device is not a sync device master
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0 &&
            JukeboxManager.Instance.syncToFurnitureId.Value != furniture.id.Value)
        {
            // get the master sync by furniture id
            if (JukeboxManager.Instance.TryGetJukebox(JukeboxManager.Instance.syncToFurnitureId.Value,
                    out var jukebox))
            {
                // if it has a currently playing track then play the current track
                if (jukebox.currentTrackId.Value > (byte)0)
                    PlayTrack(jukebox.currentTrackId.Value, jukebox.GetTimelinePosition());
            }
        }
    }

    /// <summary>
    /// Cleans up the jukebox state and event listeners when the object is despawned.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        // Undoes OnNetworkSpawn: it unsubscribes, unregisters from the manager, cuts the sound
        // immediately and drops this jukebox from the manager's nearby list.
        base.OnNetworkDespawn();

        _interactive.onInteract -= Interact;
        // unsubscribe to the jukebox manager for syncing across all other jukeboxes
        JukeboxManager.Instance.syncToFurnitureId.OnValueChanged -= OnsyncToFurnitureIdChanged;
        currentTrackId.OnValueChanged -= OnCurrentTrackIdChanged;
        volume.OnValueChanged -= OnVolumeChanged;

        // remove from jukebox manager
        JukeboxManager.Instance.RemoveJukebox(furniture.id.Value);

        // get the current playback state
        // if the state isn't stopped
        if (_eventInstance.getPlaybackState(out var state) == FMOD.RESULT.OK && state != PLAYBACK_STATE.STOPPED)
        {
            // then stop immediately
            _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        // if a player was around
        if (_isPlayerAround)
        {
            // Cleared before the manager call so the flag and the manager's list agree.
            _isPlayerAround = false;
            JukeboxManager.Instance.RemoveJukeboxAround(this);
        }
    }

    /// <summary>
    /// Checks the current state of the music player every frame.
    /// </summary>
    private void FixedUpdate()
    {
        // store last value for comparison
        var lwasLocallyPlaying = isLocallyPlaying;
        // get the current playback state
        // check if the track is locally playing by comparing it with a stop state
        if (_eventInstance.getPlaybackState(out var state) == FMOD.RESULT.OK)
            isLocallyPlaying = state != PLAYBACK_STATE.STOPPED;
        else
            isLocallyPlaying = false;

        // a single looped track keeps its id, so no change replays it: each peer replays its own
        if (loop.Value && currentTrackId.Value > (byte)0 && lwasLocallyPlaying && !isLocallyPlaying
            && GetNextMusicTrackId(currentTrackId.Value) == currentTrackId.Value)
            PlayTrack(currentTrackId.Value);

        // if the server & there's a currently playing track & I was locally playing the track & has stopped playing
        if (IsServer && currentTrackId.Value > (byte)0 && lwasLocallyPlaying && !isLocallyPlaying)
        {
            // if looping true
            if (loop.Value)
            {
                // get next track id
                var nextMusicId = GetNextMusicTrackId(currentTrackId.Value);
                // debug
                if (_debugLog || _localDebugLog)
                    // log
                    Debug.Log(
                        $"Jukebox.FixedUpdate nextMusicId={nextMusicId}, furniture.id={furniture.id.Value}, masterFurnitureId={JukeboxManager.Instance.syncToFurnitureId.Value}");
                // if master sync is found and sync is enabled
                if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0 &&
                    JukeboxManager.Instance.syncToFurnitureId.Value == furniture.id.Value)
                {
                    // Only the master advances synced playback; followers that see a nonzero sync
                    // id other than their own do nothing here and follow the master's change
                    // instead.
                    JukeboxManager.Instance.PlaySync(nextMusicId);
                }
                else if (JukeboxManager.Instance.syncToFurnitureId.Value == (ushort)0)
                {
                    // play by yourself
                    PlayServerRpc(nextMusicId);
                }
            }
            else
            {
                // When loop is off, the server clears the track; the 0 replicates and every peer's
                // OnCurrentTrackIdChanged calls Stop.
                currentTrackId.Value = 0;
            }
        }

        // jukebox will be suspended if player is outside the suspend distance
        // spawned?
        if (PlayerManager.Instance.isLocalPlayerSpawned && currentTrackId.Value > (byte)0)
        {
            // get the distance
            var distance = Vector3.Distance(transform.position, PlayerInventory.Instance.transform.position);
            // if not around the player yet and within suspend distance
            if (!_isPlayerAround && distance <= _suspendMusicDist)
            {
                // Registers with the manager once, when the local player first comes within 20
                // units while a track is set.
                _isPlayerAround = true;
                JukeboxManager.Instance.AddJukeboxAround(this);
                // Returning skips the range-exit check in the same step.
                return;
            }

            // if around the player yet and not within suspend distance
            if (_isPlayerAround && distance > _suspendMusicDist)
            {
                // The comparison is strict, so at exactly 20 units the jukebox stays registered
                // and at 20.01 it leaves.
                _isPlayerAround = false;
                JukeboxManager.Instance.RemoveJukeboxAround(this);
                return;
            }
        }
        // if player hasn't spawned but this jukebox is around, suspend this jukebox
        else if (_isPlayerAround)
        {
            // This branch is also reached when currentTrackId returns to 0, so stopping a track
            // removes the jukebox from the nearby list.
            _isPlayerAround = false;
            JukeboxManager.Instance.RemoveJukeboxAround(this);
        }
    }

    /// <summary>
    /// This method is called when the jukebox's sync device id changes.
    /// </summary>
    /// <param name="previousvalue"></param>
    /// <param name="newvalue"></param>
    private void OnsyncToFurnitureIdChanged(ushort previousvalue, ushort newvalue)
    {
        // if there's a master sync
        if (newvalue > (ushort)0 &&
            // and current device isn't the master
            JukeboxManager.Instance.syncToFurnitureId.Value != furniture.id.Value)
        {
            // get sync device
            if (JukeboxManager.Instance.TryGetJukebox(JukeboxManager.Instance.syncToFurnitureId.Value,
                    out var jukebox))
            {
                // if the sync device has a current track
                if (jukebox.currentTrackId.Value > (byte)0)
                    PlayTrack(jukebox.currentTrackId.Value, jukebox.GetTimelinePosition());
            }
        }
    }

    /// <summary>
    /// This method is called when the jukebox's current track id changes.
    /// </summary>
    /// <param name="previousvalue"></param>
    /// <param name="newvalue"></param>
    private void OnCurrentTrackIdChanged(byte previousvalue, byte newvalue)
    {
        // 0 is the stop signal written by StopServerRpc or by the end of a track that is not
        // looping.
        if (newvalue == 0)
        {
            Stop();
            return;
        }

        // by default timeline position always comes from the start
        PlayTrack(newvalue);
    }

    /// <summary>
    /// This method is called when the jukebox's volume changes.
    /// </summary>
    /// <param name="previousvalue"></param>
    /// <param name="newvalue"></param>
    private void OnVolumeChanged(byte previousvalue, byte newvalue)
    {
        // Affects only the current instance; if nothing is playing, the next PlayTrack reads
        // volume.Value itself.
        _eventInstance.setVolume(newvalue / 100f);
    }

    /// <summary>
    /// Interacts with the jukebox by setting it in the user's inventory.
    /// </summary>
    /// <param name="e">The type of interaction event.</param>
    /// <param name="itemDataId">The unique identifier for the item being used to interact.</param>
    /// <param name="itemId">The specific ID of the item being used to interact.</param>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // Only UseDown events are handled; every other interaction event is ignored.
        if (e != Interactive.Event.UseDown) return;

        PlayerInventory.Instance.SetJukebox(this);
    }

    /// <summary>
    /// Rejects ids with no entry in the manager's track table. Without sync, writing an id equal to
    /// the current one raises no change, so a playing track is not restarted.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void PlayServerRpc(byte id, ServerRpcParams serverRpcParams = default)
    {
        // prevent sending assets that don't exist
        if (!JukeboxManager.Instance.tracks.ContainsKey(id))
            return;
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log($"Jukebox.PlayServerRpc {id}");
        // set value
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.PlaySync(id);
        else
            currentTrackId.Value = id;
    }

    /// <summary>
    /// Runs locally on each peer, with no network writes. It stops any previous instance
    /// immediately, creates a new instance for the track's event reference, and optionally seeks to
    /// timelinePos, which is given in FMOD timeline milliseconds. Unknown ids are ignored.
    /// </summary>
    public void PlayTrack(byte id, int timelinePos = 0)
    {
        // prevent playing asset that doesn't exist anymore
        if (!JukeboxManager.Instance.tracks.ContainsKey(id))
            return;

        // get the current playback state
        // if the state isn't stopped
        if (_eventInstance.getPlaybackState(out var state) == FMOD.RESULT.OK && state != PLAYBACK_STATE.STOPPED)
        {
            // then stop immediately
            _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        {
            // debug
            if (_debugLog || _localDebugLog)
                Debug.Log($"Jukebox.PlayTrack {id}, {timelinePos}");

            // create event instance
            _eventInstance = RuntimeManager.CreateInstance(JukeboxManager.Instance.tracks[id].eventRef);
            // Attaching to the transform makes the 3D sound follow the jukebox's position.
            RuntimeManager.AttachInstanceToGameObject(_eventInstance, transform, false);
            // Released right after start, so FMOD frees the instance once it stops, while the
            // handle stays usable for the seek and volume calls below until then.
            _eventInstance.start();
            // release the instance which auto-releases once finished play
            _eventInstance.release();
            // A value of 0 means start from the beginning, so no seek is issued.
            if (timelinePos > 0)
                _eventInstance.setTimelinePosition(timelinePos);
            // set current volume
            _eventInstance.setVolume(volume.Value / 100f);
        }
    }

    /// <summary>
    /// Under sync, the manager stops all synced jukeboxes; otherwise clearing the id replicates and
    /// each peer stops locally.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void StopServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log("Jukebox.StopServerRpc");
        // set value
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.StopSync();
        else
            currentTrackId.Value = 0;
    }

    /// <summary>
    /// Stops only the local sound and leaves currentTrackId untouched; the state check makes calls
    /// with nothing playing do nothing.
    /// </summary>
    public void Stop()
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log("Jukebox.Stop");
        // get the current playback state
        // if the state isn't stopped
        if (_eventInstance.getPlaybackState(out var state) == FMOD.RESULT.OK && state != PLAYBACK_STATE.STOPPED)
        {
            // then stop immediately
            _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }

    /// <summary>
    /// Under sync, the change applies to every jukebox through the manager. Otherwise the Contains
    /// checks keep ids unique, and a request that matches the current state changes nothing.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SetCheckedMusicTrackServerRpc(byte id, bool v)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log($"Jukebox.SetCheckedMusicTrackServerRpc {id}, {v}");
        // set value
        // if master sync is found and sync is enabled
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.SetCheckedMusicTrackForAll(id, v);
        else
        {
            // if value is false and collection has id then remove the id
            if (checkedMusicTracks.Contains(id) && v == false)
                checkedMusicTracks.Remove(id);
            // if value is true and collection doesn't ave id then add the id
            else if (!checkedMusicTracks.Contains(id) && v == true) checkedMusicTracks.Add(id);
        }
    }

    public bool IsTrackChecked(byte id)
    {
        return checkedMusicTracks.Contains(id);
    }

    /// <summary>
    /// Id 0 means play a default: the first checked track if any exist, otherwise the manager's
    /// first unlocked track, and it is only applied when nothing is current. For example, with
    /// checked [5, 2] and no current track, currentTrackId becomes 5 and then PlayServerRpc(5)
    /// runs.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerPlayServerRpc(byte id = 0)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log($"Jukebox.PlayerPlayServerRpc {id}");

        // If a track is already current, the id-0 path keeps it and just replays it through
        // PlayServerRpc.
        if (id == 0)
        {
            // if nothing is selected then select the first selection
            var trackId = JukeboxManager.Instance.GetFirstUnlockedTrack();

            // if there's saved perefence selection then choose that selection instead
            if (checkedMusicTracks.Count > 0)
                trackId = checkedMusicTracks[0];

            // if current track is nothing 
            if (currentTrackId.Value == 0)
            {
                // then switch to first selected track
                if (trackId > (byte)0)
                    currentTrackId.Value = trackId;
            }

            // if current track is nothing still (probably - no track was selected).... just stop.
            if (currentTrackId.Value == 0) return;
        }
        else
            currentTrackId.Value = id;

        PlayServerRpc(currentTrackId.Value);
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerStopServerRpc()
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log("Jukebox.PlayerStopServerRpc");
        // stop the track by calling it to vanished 
        StopServerRpc();
    }

    /// <summary>
    /// Advances through the checked list: with [3, 7, 9], current 7 gives 9, and current 9 wraps to
    /// 3.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerNextServerRpc()
    {
        var nextMusicId = GetNextMusicTrackId(currentTrackId.Value);
        // if master sync is found and sync is enabled
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.PlaySync(nextMusicId);
        else
            PlayServerRpc(nextMusicId);
    }

    /// <summary>
    /// Steps backwards through the checked list: with [3, 7, 9], current 7 gives 3, and current 3
    /// wraps to 9.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerPreviousServerRpc()
    {
        var nextMusicId = GetPreviousMusicTrackId(currentTrackId.Value);
        // if master sync is found and sync is enabled
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.PlaySync(nextMusicId);
        else
            PlayServerRpc(nextMusicId);
    }

    /// <summary>
    /// Under sync, the manager is given this jukebox along with the new flag.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerLoopServerRpc(bool v)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log("Jukebox.PlayerLoopServerRpc");
        // set value
        if (JukeboxManager.Instance.syncToFurnitureId.Value > (ushort)0)
            JukeboxManager.Instance.SetSyncLoop(v, this);
        else
            loop.Value = v;
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerSyncServerRpc(bool v)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log($"Jukebox.PlayerSyncServerRpc {v}");

        // Enabling makes this jukebox the sync master by its furniture id; disabling sends 0,
        // which turns sync off for every jukebox.
        JukeboxManager.Instance.SyncServerRpc(v ? furniture.id.Value : (ushort)0);
    }

    /// <summary>
    /// Written directly without sync routing and without clamping; each peer applies it through
    /// OnVolumeChanged.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerVolumeServerRpc(byte v)
    {
        // set value
        volume.Value = v;
    }

    /// <summary>
    /// Returns 0 when not playing or when the query fails, so a follower then starts from the
    /// beginning.
    /// </summary>
    public int GetTimelinePosition()
    {
        if (isLocallyPlaying && _eventInstance.getTimelinePosition(out var timelinePos) == FMOD.RESULT.OK)
            return timelinePos;

        return 0;
    }

    /// <summary>
    /// mtid is used only for the zero check; the search below matches against currentTrackId.Value.
    /// </summary>
    public byte GetNextMusicTrackId(byte mtid)
    {
        // debug
        if (_debugLog || _localDebugLog)
            Debug.Log($"Jukebox.GetNextMusicTrackId {mtid}");

        // With no checked tracks, the result is 0, meaning no track.
        if (checkedMusicTracks.Count == 0)
            return 0;

        // Wraps to the first entry when no track is current, when there is a single entry, or when
        // the last entry is playing.
        if (mtid == 0 || checkedMusicTracks.Count <= 1 || checkedMusicTracks[^1] == currentTrackId.Value)
            return checkedMusicTracks[0];

        for (var i = 0; i < checkedMusicTracks.Count; i++)
        {
            // i + 1 stays in range because a match at the last index already returned above.
            if (checkedMusicTracks[i] == currentTrackId.Value)
                return checkedMusicTracks[i + 1];
        }

        // Reached when the current track is not in the list, for example after being unchecked
        // while playing, and restarts from the first entry.
        return checkedMusicTracks[0];
    }

    public byte GetPreviousMusicTrackId(byte mtid)
    {
        if (checkedMusicTracks.Count == 0)
            return 0;

        // Mirrors the next-track rule: no current track, a single entry, or the first entry
        // playing wraps to the last entry.
        if (mtid == 0 || checkedMusicTracks.Count <= 1 || checkedMusicTracks[0] == currentTrackId.Value)
            return checkedMusicTracks[^1];

        for (var i = 0; i < checkedMusicTracks.Count; i++)
        {
            // i - 1 stays in range because a match at index 0 already returned above.
            if (checkedMusicTracks[i] == currentTrackId.Value)
                return checkedMusicTracks[i - 1];
        }

        // Unlike the wrap above, a current track missing from the list falls back to the first
        // entry, not the last: with [3, 7, 9] and current 5, the result is 3.
        return checkedMusicTracks[0];
    }
}

/*
 * Keeps a registry of jukeboxes keyed by furniture id, a catalog of tracks loaded from a data
 * asset, and a networked list of unlocked track ids. Loop state, checked tracks and the current
 * track are pushed to every registered jukebox, and a server-written furniture id marks the
 * jukebox that newly added ones copy from. Awake builds all collections before network spawn. On
 * spawn the server unlocks tracks and then rechecks them after every finished quest. Separately,
 * it counts jukeboxes near the local player and reports that count through onJukeboxesAround,
 * which GameMusic uses to suspend itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class JukeboxManager : NetworkBehaviour
{
    public static JukeboxManager Instance;
    private bool _debugLog;

    [SerializeField] private JukeboxData _jukeboxData;
    public Dictionary<byte, JukeboxTrack> tracks;
    private Dictionary<ushort, Jukebox> _jukeboxes;
    public NetworkList<byte> openTracks;
    

    /// <summary>
    /// Zero means no sync source: the first added jukebox and SyncServerRpc with an unknown id both
    /// set it to 0.
    /// </summary>
    public NetworkVariable<ushort> syncToFurnitureId = new NetworkVariable<ushort>(default, readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);

    /// <summary>
    /// Jukeboxes near the local player; _jukeboxesAroundCount is the size last reported through
    /// onJukeboxesAround.
    /// </summary>
    private List<Jukebox> _jukeboxesAround;
    private int _jukeboxesAroundCount;
    public Action<int> onJukeboxesAround;




    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.jukebox);
        
        Instance = this;

        if (_debugLog)
        {
            Debug.Log("JukeboxManager.Awake");
        }

        tracks = new Dictionary<byte, JukeboxTrack>();
        _jukeboxes = new Dictionary<ushort, Jukebox>();
        _jukeboxesAround = new List<Jukebox>();


        List<byte> list = new List<byte>();

        foreach (JukeboxTrack t in _jukeboxData.tracks)
        {
            // Dictionary.Add throws on a repeated id, so track ids in the data asset must be
            // unique.
            tracks.Add(t.id, t);
        }

        if (SaveManager.Instance.isLoadingGame)
        {
            if (SaveManager.Instance.saveData.openMusicTracks != null)
                foreach (byte i in SaveManager.Instance.saveData.openMusicTracks)
                {
                    // Saved ids are de-duplicated before they seed the network list, and the early
                    // return skips the server and client branches below.
                    if (!list.Contains(i))
                    {
                        list.Add(i);
                    }
                }
            // The NetworkList is created in Awake so it exists before the object spawns on the
            // network.
            openTracks = new NetworkList<byte>(list.ToArray(), readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);
            return;
        }

        if (NetworkManager.Singleton.IsServer && list.Count > 0)
        {
            openTracks = new NetworkList<byte>(list.ToArray(), readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);
        }
        else
        {
            openTracks = new NetworkList<byte>();
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (!IsServer)
        {
            return;
        }

        // Only the server listens for quest completion, because UnlockMusicTrack does nothing on
        // clients anyway.
        Game.Instance.onGameEvent += OnGameEvent;

        CheckAvailableSongs();

      
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (!IsServer)
        {
            return;
        }

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    /// <summary>
    /// A furniture id that is already registered is ignored, so a jukebox is never added twice.
    /// </summary>
    public void AddJukebox(ushort fid, Jukebox j)
    {
        if (_jukeboxes.ContainsKey(fid) == false)
        {
            if (_debugLog)
            {
                Debug.Log($"JukeboxManager.AddJukebox {fid}");
            }

            _jukeboxes.Add(fid, j);

            if (IsServer)
            {
                // if this is the first jukebox sync it to self
                if (_jukeboxes.Count == 1)
                {
                    syncToFurnitureId.Value = 0;
                }
                

                // sync new jukebox with sync jukebox
                if (syncToFurnitureId.Value > 0 && TryGetJukebox(syncToFurnitureId.Value, out Jukebox syncJukebox))
                {
                    if (_debugLog)
                    {
                        Debug.Log($"- syncing to {syncToFurnitureId.Value}");
                    }

                    j.checkedMusicTracks.Clear();
                    foreach (byte i in syncJukebox.checkedMusicTracks)
                    {
                        j.checkedMusicTracks.Add(i);
                    }
                    j.loop.Value = syncJukebox.loop.Value;
                    j.currentTrackId.Value = syncJukebox.currentTrackId.Value;
                }
            }
        }
    }

    public void RemoveJukebox(ushort fid)
    {
        if (_jukeboxes.ContainsKey(fid))
        {
            if (_debugLog)
            {
                Debug.Log($"JukeboxManager.RemoveJukebox {fid}");
            }

            _jukeboxes.Remove(fid);
            
                        
            // If the removed jukebox was the sync source, a remaining one takes over; dictionary
            // order decides which, so it is not necessarily the oldest.
            if (!Master.Instance.isApplicationQuitting && IsServer && _jukeboxes.Count > 0 && fid == syncToFurnitureId.Value)
            {
                // we removed the jukebox that we sync to, sync to the first available jukebox
                syncToFurnitureId.Value = _jukeboxes.Values.First().furniture.id.Value;
            }

        }
    }

    public bool TryGetJukebox(ushort fid, out Jukebox jukebox)
    {
        if (_jukeboxes.ContainsKey(fid))
        {
            jukebox = _jukeboxes[fid];
            return true;
        }
        jukebox = null;
        return false;
    }

    public void PlaySync(byte id)
    {
        if (_debugLog)
        {
            Debug.Log($"JukeboxManager.PlaySync {id}");
        }

        // Sets the same track id on every registered jukebox; StopSync writes 0 in the same way.
        foreach (Jukebox jukebox in _jukeboxes.Values)
        {
            jukebox.currentTrackId.Value = id;
        }
    }

    public void StopSync()
    {
        if (_debugLog)
        {
            Debug.Log("JukeboxManager.StopSync");
        }

        foreach (Jukebox jukebox in _jukeboxes.Values)
        {
            jukebox.currentTrackId.Value = 0;
        }

    }

    public void SetCheckedMusicTrackForAll(byte id, bool v)
    {
        if (_debugLog)
        {
            Debug.Log($"JukeboxManager.SetCheckedMusicTrackForAll {id}, {v}");
        }

        foreach (Jukebox jukebox in _jukeboxes.Values)
        {
            // Adds or removes only when needed, so a track id never appears twice and an absent id
            // is not removed.
            if (jukebox.checkedMusicTracks.Contains(id) && v == false)
            {
                jukebox.checkedMusicTracks.Remove(id);
            }
            else if (jukebox.checkedMusicTracks.Contains(id) == false && v)
            {
                jukebox.checkedMusicTracks.Add(id);
            }
        }
    }

    /// <summary>
    /// Any client may call this, not only the owner. An unknown furniture id clears the sync source
    /// and copies nothing.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SyncServerRpc(ushort furnitureId)
    {
        if (_debugLog)
        {
            Debug.Log($"JukeboxManager.SyncServerRpc {furnitureId}");
        }

        if (_jukeboxes.ContainsKey(furnitureId) == false)
        {
            syncToFurnitureId.Value = 0;
            return;
        }

        syncToFurnitureId.Value = furnitureId;


        Jukebox syncJukebox = _jukeboxes[furnitureId];

        foreach (Jukebox jukebox in _jukeboxes.Values)
        {
            jukebox.loop.Value = syncJukebox.loop.Value;
        }

        // The source's tracks are copied into an array first because SetSyncTracks clears every
        // jukebox, the source included, before it refills them.
        SetSyncTracks(syncJukebox.checkedMusicTracks.ToList().ToArray());
    }

    public void SetSyncTracks(byte[] ids)
    {
        if (_debugLog)
        {
            Debug.Log("JukeboxManager.SetSyncTracks");
        }

        foreach (Jukebox jukebox in _jukeboxes.Values)
        {
            // Each jukebox's list is replaced wholesale, and duplicates in ids are not filtered
            // out.
            jukebox.checkedMusicTracks.Clear();
            foreach (byte i in ids)
            {
                jukebox.checkedMusicTracks.Add(i);
            }

        }
    }

    public void SetSyncLoop(bool v, Jukebox jukebox)
    {
        if (_debugLog)
        {
            Debug.Log($"JukeboxManager.SetSyncLoop {v}");
        }

        foreach (Jukebox j in _jukeboxes.Values)
        {
            j.loop.Value = v;
        }

        // Checked tracks are re-applied from the given jukebox, using an array snapshot for the
        // same clearing reason as in SyncServerRpc.
        SetSyncTracks(jukebox.checkedMusicTracks.ToList().ToArray());
    }

    public void UnlockMusicTrack(byte id)
    {
        // Only the server writes the network list; on clients the call returns without any change.
        if (!IsServer)
        {
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"JukeboxManager.UnlockMusicTrack {id}");
        }

        if (openTracks.Contains(id) == false)
        {
            openTracks.Add(id);
        }
    }

    public byte GetFirstUnlockedTrack()
    {
        if (openTracks.Count > 0)
        {
            return openTracks[0];
        }
        else
        {
            // Returns 0 when nothing is unlocked, the same value StopSync uses for no track.
            return 0;
        }
    }

    public void AddJukeboxAround(Jukebox j)
    {
        if (_jukeboxesAround.Contains(j))
        {
            return;
        }

        _jukeboxesAround.Add(j);

        if (_jukeboxesAround.Count != _jukeboxesAroundCount)
        {
            // Fires with the new count; GameMusic treats any value above zero as suspended.
            onJukeboxesAround?.Invoke(_jukeboxesAround.Count);
        }
        _jukeboxesAroundCount = _jukeboxesAround.Count;
    }

    public void RemoveJukeboxAround(Jukebox j)
    {
        if (!_jukeboxesAround.Contains(j))
        {
            return;
        }
        _jukeboxesAround.Remove(j);

        if (_jukeboxesAround.Count != _jukeboxesAroundCount)
        {
            onJukeboxesAround?.Invoke(_jukeboxesAround.Count);
        }
        _jukeboxesAroundCount = _jukeboxesAround.Count;
    }

    private void OnGameEvent(GameEvent e, uint arg2, int arg3)
    {
        if (e == GameEvent.QuestFinish)
        {
            CheckAvailableSongs();
        }
    }

    private void CheckAvailableSongs()
    {
        // check for quests
        
        foreach (JukeboxTrack t in tracks.Values)
        {
            // A questId of 0 marks a track as unlocked from the start; any other track unlocks
            // once its quest appears in completedQuests.
            if (t.questId == 0)
            {
                UnlockMusicTrack(t.id);
                continue;
            }

            if (QuestManager.Instance.completedQuests.Contains(t.questId))
            {
                UnlockMusicTrack(t.id);
                continue;
            }
        }
    }

}

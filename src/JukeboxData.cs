/*
 * Asset listing jukebox tracks, each with a byte id, an audio event reference, a name and a quest
 * id.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "Jukebox", menuName = "Data/Jukebox", order = 0)]
public class JukeboxData : ScriptableObject
{
    public JukeboxTrack[] tracks;
}

[System.Serializable]
public class JukeboxTrack
{
    public byte id;
    public EventReference eventRef;
    public string name;
    public ushort questId;
}

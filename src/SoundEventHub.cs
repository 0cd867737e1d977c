/*
 * An asset gathers SoundEventList assets, and each FmodSoundEvent pairs a SoundEvent key with an
 * FMOD event reference.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(fileName = "SoundEventHub", menuName = "DataHub/SoundEventHub")]
public class SoundEventHub : ScriptableObject
{
    public SoundEventList[] soundEventLists;    
}

[System.Serializable]
public class FmodSoundEvent
{
    public SoundEvent soundEvent;
    public EventReference eventRef;
}

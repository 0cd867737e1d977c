/*
 * An asset holds one group of SoundEvent to FMOD event pairs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundEventList", menuName = "Data/SoundEventList")]
public class SoundEventList : ScriptableObject
{
    public FmodSoundEvent[] soundEvents;
}

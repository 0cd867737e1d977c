/*
 * Plays the sound mapped to an animation event's string at this object's position; empty or
 * unmapped strings play nothing.
 */
using UnityEngine;

public class AnimEventSound : MonoBehaviour
{
    [System.Serializable] public class AnimSoundEvent : UDictionary<string, SoundEvent> { }

    public AnimSoundEvent animSound;

    public void OnAnim(string s)
    {
        if (s != "")
            if (animSound.ContainsKey(s))
                SoundManager.Instance.Play(animSound[s], transform.position);
    }
}

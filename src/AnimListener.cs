/*
 * Forwards each animation event string to the onAnim handler, if any.
 */
using UnityEngine;

public class AnimListener : MonoBehaviour
{
    public System.Action<string> onAnim;

    public void OnAnim(string s)
    {
        onAnim?.Invoke(s);
    }
}

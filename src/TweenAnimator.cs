using UnityEngine;

/// <summary>
/// An item prefab's own tween; scripts that hold the item elsewhere disable it.
/// </summary>
public class TweenAnimator : MonoBehaviour
{
}

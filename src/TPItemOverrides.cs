using UnityEngine;

/// <summary>
/// Local transform of a third-person hand item on a female avatar, replacing the one taken from the
/// hand root.
/// </summary>
public class TPItemOverrides : MonoBehaviour
{
    public Vector3 postionOverrideF;
    public Vector3 rotationOverrideF;
    public Vector3 scaleOverrideF = Vector3.one;
}

using UnityEngine;

/// <summary>
/// Hides its own GameObject on the first frame.
/// </summary>
public class SceneViewCameraManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

using UnityEngine;

/// <summary>
/// Unity component whose Start and Update methods are empty.
/// </summary>
public class PaddockManager : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

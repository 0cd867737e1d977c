/*
 * Turns a world-space canvas so it faces the local player's camera. Start hooks the player spawn
 * event and also runs the handler at once if the player already exists, so objects created after
 * spawn still get a camera. Update re-aims every frame after that.
 */
using UnityEngine;

public class CanvasLookAt : MonoBehaviour
{
    [SerializeField] bool isEnabled = true;

    Camera renderCamera;
    bool _isCameraNull;
    bool _isLocalPlayerSpawned;
    bool smartLookAt;
    
    void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
        if (PlayerManager.Instance.isLocalPlayerSpawned)
        {
            OnLocalPlayerSpawn();
        }
    }

    void OnDestroy()
    {
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
    }

    void OnLocalPlayerSpawn()
    {
        // A missing camera disables the component, so Update never reads it.
        renderCamera = PlayerMovement.Instance.mainCamera;
        if (renderCamera == null)
            enabled = false;
        _isLocalPlayerSpawned = true;
    }



    void Update()
    {
        if (!isEnabled || !_isLocalPlayerSpawned)
            return;

        Vector3 renderCameraPosition = renderCamera.transform.position;
        
        // Looks at the point mirrored through the object, pointing its forward axis away from the
        // camera. For example, a camera at (0,0,-5) and an object at the origin give a target of
        // (0,0,5).
        transform.LookAt(2 * transform.position - renderCameraPosition);
    }
}

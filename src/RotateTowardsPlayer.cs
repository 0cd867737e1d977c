using UnityEngine;

/// <summary>
/// Billboard that keeps a world-space UI element facing the local player's first-person view.
/// </summary>
public class RotateTowardsPlayer : MonoBehaviour
{
    // Initial position from parent
    private Vector3 initPos;
    public float height = 2f;
    public bool useHeight;

    private Transform _lookAt;
    private bool _ready;

    public bool freeRotate;
    
    void Awake() {
        initPos = transform.localPosition;
    }

    void Start() {
        StartCoroutine(Wait());
    }

    System.Collections.IEnumerator Wait() {
        // Polls once a second until the player singleton exists, since it may spawn after this
        // object.
        while (PlayerMovement.Instance == null) {
            yield return new WaitForSeconds(1);
        }
        
        _lookAt = PlayerMovement.Instance.transform;
        _ready = true;
    }
    
    void Update() {
        // Find the camera position instead of movement object for third person views.
        if(!_ready || !PlayerManager.Instance.isLocalPlayerSpawned) return;
        
        // Either float above the object or stay on it
        if (useHeight) {
            // Uses the parent's world position, so a parent is required when useHeight is set.
            transform.position = transform.parent.position + Vector3.up * height;
        }
        else {
            transform.localPosition = initPos;
        }

        Vector3 playerPosition = PlayerMovement.Instance.fpView.position;

        Vector3 diff = transform.position - playerPosition;
        if (!freeRotate) {
            // With diff.y zeroed the element only yaws; if the player stands exactly above, diff
            // becomes zero and LookRotation has no direction.
            diff.y = 0; // Keep UI element level
        }
        
        // Rotate to face the player
        transform.rotation = Quaternion.LookRotation(diff);
    }
}

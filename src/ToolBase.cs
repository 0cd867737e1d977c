/*
 * Handles a farming tool held by the local player. Fire input sets the animator State and tells
 * the server of press and release. When AllowRaycasting is called, a single ray from the screen
 * centre in the next physics step applies the tool to what it hits: plowing or watering a
 * GardenBed, or reducing a Mess.
 */
using UnityEngine;

public class ToolBase : MonoBehaviour
{
    public enum ToolType
    {
        Hoe,
        Broom,
        WateringCan
    }
    [SerializeField]
    private ToolType toolType;
    [SerializeField]
    private LayerMask layerMask;
    private bool canRaycast;

    private Animator animator;
    private PlayerNet localPlayerNet;

    private Camera mainCamera;

    void Awake()
    {
        mainCamera = Camera.main;
        animator = GetComponent<Animator>();
        localPlayerNet = PlayerInventory.Instance.GetComponent<PlayerNet>();
    }

    void Update()
    {
        if (PlayerInput.Instance.GetFireInputDown())
        {
            localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClick);
            animator.SetInteger("State", 1);
        }
        // Press and release are checked separately, so both can be sent in the same frame.
        if (PlayerInput.Instance.GetFireInputReleased())
        {
            localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.LeftClickRelease);
            animator.SetInteger("State", 0);
        }
    }

    void FixedUpdate()
    {
        // The flag is a one-shot request: AllowRaycasting sets it and every cast clears it, so one
        // call gives one cast.
        if (!canRaycast)
        {
            return;
        }

        Ray ray = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f);
        Vector3 rayDest = ray.origin + ray.direction * 200f;

        // Reach is fixed at 2 units and limited to layerMask.
        if (Physics.Raycast(ray, out RaycastHit hit, 2f, layerMask))
        {
            if (toolType == ToolType.Hoe)
            {
                if (hit.transform.TryGetComponent<GardenBed>(out GardenBed gb))
                {
                    gb.PlowBedServerRpc();
                }
            }
            if (toolType == ToolType.Broom)
            {
                if (hit.transform.TryGetComponent<Mess>(out Mess mess))
                {
                    mess.DecreasePiecesCountServerRpc();
                }
            }
            if (toolType == ToolType.WateringCan)
            {
                if (hit.transform.TryGetComponent<GardenBed>(out GardenBed gb))
                {
                    gb.WaterBedServerRpc();
                }
            }
            // Debug rays appear only in the editor's Scene view and start 1.65 units above the
            // player rather than at the camera, so they show the aim direction, not the exact
            // cast.
            Debug.DrawRay(PlayerInput.Instance.transform.position + new Vector3(0, 1.65f, 0), mainCamera.transform.TransformDirection(Vector3.forward) * hit.distance, Color.yellow);
        }
        else
        {
            Debug.DrawRay(PlayerInput.Instance.transform.position + new Vector3(0, 1.65f, 0), mainCamera.transform.TransformDirection(Vector3.forward) * 1000f, Color.white);
        }
        canRaycast = false;
    }

    public void AllowRaycasting()
    {
        canRaycast = true;
    }
}

/*
 * Teleports the player to teleportationPoint when the linked Interactive reports a press,
 * subscribing in Awake and unsubscribing on destroy.
 */
using DG.Tweening;
using Unity.AI.Navigation;
using UnityEngine;

public class TeleportationObject : MonoBehaviour 
{
    public Interactive interactive;
    public Transform teleportationPoint;
    private void Awake()
    {
        interactive.onInteract += Interact;
    }
    private void OnDestroy()
    {
        interactive.onInteract -= Interact;
    }
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // Only the press teleports; other events are ignored.
        if (e == Interactive.Event.UseDown)
        {
            PlayerNet.Instance.Teleport(teleportationPoint.position, false);
        }
    }
}

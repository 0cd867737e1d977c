/*
 * Interactive switch that, on a UseDown event, puts PlayerInventory into the state set on this
 * component. Pressing is always offered once an Interactive is assigned.
 */
using UnityEngine;

public class PlayerStateSwitch : MonoBehaviour
{
    private bool _debugLog;

    public Interactive interactive;
    private bool hasInteractive;

    public PlayerInventory.State state;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerStateSwitch);

        // The handler is hooked in Awake and removed in OnDestroy only when an Interactive was
        // assigned, so an unset reference is skipped rather than dereferenced.
        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
            interactive.IsPressAvailable = true;
        }
    }

    private void OnDestroy()
    {
        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }
    }

    // local -----------------------------------

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            if (_debugLog)
            {
                Debug.Log($"PlayerStateSwitch.Interact {state}");
            }

            PlayerInventory.Instance.SetState(state);
        }
    }
}

/*
 * Makes an interactive point that hands the container of a player slot to PlayerInventory as its
 * external container. Pressing is offered only when no current player holds that slot index and
 * the slot's container exists and is not empty. This is recomputed on Start, on player spawn or
 * despawn game events, and whenever the object is looked over.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayerContainerRef : MonoBehaviour
{
    [SerializeField]
    private Interactive _interactive;
    private bool _hasInteractive;

    [SerializeField]
    private byte playerIndex;

    private void Awake()
    {
        _hasInteractive = _interactive != null;
    }

    private void Start()
    {
        if (_hasInteractive)
        {
            _interactive.onInteract += Interact;

            // The bounds check comes before indexing playerContainers, so an out-of-range
            // playerIndex yields false instead of throwing.
            _interactive.IsPressAvailable = !PlayerManager.Instance.players.Values.Any(p => p.playerIndex.Value == playerIndex)
                && playerIndex < ContainerManager.Instance.playerContainers.Length && !ContainerManager.Instance.playerContainers[playerIndex].IsEmpty();
        }

        // Subscribed in Start and removed in OnDestroy, paired like the Interactive hook.
        Game.Instance.onGameEvent += OnGameEvent;
    }

    private void OnGameEvent(GameEvent e, uint obj, int value)
    {
        if (_hasInteractive && (e == GameEvent.PlayerSpawn || e == GameEvent.PlayerDespawn))
        {
            _interactive.IsPressAvailable = !PlayerManager.Instance.players.Values.Any(p => p.playerIndex.Value == playerIndex)
                && playerIndex < ContainerManager.Instance.playerContainers.Length && !ContainerManager.Instance.playerContainers[playerIndex].IsEmpty();
        }
    }

    private void OnDestroy()
    {
        if (_hasInteractive)
        {
            _interactive.onInteract -= Interact;
        }

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.LookOver)
        {
            _interactive.IsPressAvailable = !PlayerManager.Instance.players.Values.Any(p => p.playerIndex.Value == playerIndex)
                && playerIndex < ContainerManager.Instance.playerContainers.Length && !ContainerManager.Instance.playerContainers[playerIndex].IsEmpty();
        }

        // UseDown checks only the index bound, not occupancy or emptiness.
        if (e == Interactive.Event.UseDown && playerIndex < ContainerManager.Instance.playerContainers.Length)
        {
            PlayerInventory.Instance.SetExtContainer(ContainerManager.Instance.playerContainers[playerIndex]);
        }
    }
}

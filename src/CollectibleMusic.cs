/*
 * Makes a pickup that, on UseUp, asks the server to unlock the music track _id through
 * JukeboxManager and then despawns the object.
 */
using UnityEngine;
using Unity.Netcode;

public class CollectibleMusic : NetworkBehaviour
{
    [SerializeField] private byte _id;
    private Interactive _interactive;


    private void Awake()
    {
        _interactive = GetComponent<Interactive>();
        _interactive.onInteract += Interact;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        _interactive.onInteract -= Interact;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // Reacts when the use input is released, not when it is pressed.
        if (e == Interactive.Event.UseUp)
            TakeServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    public void TakeServerRpc()
    {
        JukeboxManager.Instance.UnlockMusicTrack(_id);
        // Passing true destroys the GameObject as well as despawning it.
        GetComponent<NetworkObject>().Despawn(true);
    }
}

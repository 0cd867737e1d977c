/*
 * A pickable recipe scroll: using it asks the server to unlock its recipe and remove the scroll
 * from the network, and it plays the pickup sound locally.
 */
using Unity.Netcode;
using UnityEngine;

public class CollectibleRecipe : NetworkBehaviour {
    public RecipeData recipe;

    private Interactive _interactive;
    
    private void Awake() {
        _interactive = GetComponent<Interactive>();
        
        _interactive.onInteract += Interact;
    }

    public override void OnNetworkDespawn() {
        
        base.OnNetworkDespawn();
        
        _interactive.onInteract -= Interact;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId) {
        if (e == Interactive.Event.UseUp) {
            TakeServerRpc();
            SoundManager.Instance.Play(SoundEvent.ScrollTake);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void TakeServerRpc() {

        // A second request that arrives after the despawn finds the object unspawned and does
        // nothing, so the recipe opens only once.
        if (!IsSpawned)
            return;

        RecipeManager.Instance.OpenSecretRecipe(recipe.id);
        
        GetComponent<NetworkObject>().Despawn();
    }
}

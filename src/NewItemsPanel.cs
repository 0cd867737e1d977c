/*
 * Networked panel that shows a pickup popup on clients. A client ignores ShowItemPopupClientRpc
 * until its local player has spawned, and also when containerId differs from its own inventory id.
 * Otherwise it adds a PickupedItemUI to the panel and plays the item-take sound.
 */
using UnityEngine;
using Unity.Netcode;

public class NewItemsPanel : NetworkBehaviour
{
    public static NewItemsPanel Instance;
    
    [SerializeField] private PickupedItemUI  newItemPrefab;
    
    private void Awake()
    {
        Instance = this;
    }

    [ClientRpc]
    public void ShowItemPopupClientRpc(ushort itemId, int value, int containerId)
    {
        if (PlayerManager.Instance.isLocalPlayerSpawned == false)
            return;
        if (containerId != PlayerInventory.Instance.inventory.id.Value)
            return;

        var newItem = Instantiate(newItemPrefab, transform);
        // Putting the newest popup first in the child order places it ahead of earlier ones.
        newItem.transform.SetAsFirstSibling();
        newItem.Initialize(itemId, value);

        SoundManager.Instance.Play(SoundEvent.ItemTake);
    }
}

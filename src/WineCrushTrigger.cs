/*
 * Forwards player contacts into the basket as jump requests, but only while the linked
 * SupplySource holds grapes.
 */
using Unity.Netcode;
using UnityEngine;

public class WineCrushTrigger : NetworkBehaviour
{
    [SerializeField] private WineCrushBasket basket;
    [SerializeField] private SupplySource supplySource;

    private PlayerInventory playerInventory;

    private void OnTriggerEnter(Collider other)
    {
        if (!IsContainsGrape()) return;

        // Only colliders that carry a PlayerInventory count as a jump.
        if (other.TryGetComponent(out playerInventory))
        {
            basket.IncreaseCompletionServerRpc();
        }
    }

    public bool IsContainsGrape()
    {
        if (supplySource.value.Value > 0) return true;

        return false;
    }
}

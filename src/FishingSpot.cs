/*
 * Runs a bite timer for one rod and grants catches on the server. AddNewRod stores the rod,
 * listens for its pull-out and starts InvokeFishBite. RemoveRod unsubscribes and stops every
 * coroutine on this spot, so pulling the rod out cancels a pending bite. TakeFishServerRpc gives
 * the sending client either a common loot item or a random fish from fishingData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;


public class FishingSpot : NetworkBehaviour
{
    [System.Serializable]
    public class SpotFish
    {
        public ItemData fishData;
        [Range(0, 100)] public int chance;
    }

    /// <summary>
    /// Compared with Random.value, which lies in [0, 1], so the default 0.1 sends about one catch
    /// in ten to common loot instead of a fish.
    /// </summary>
    [SerializeField] private float _commonLootCatchChance = 0.1f;


    [SerializeField] private FishingData fishingData;
    [SerializeField] private int minBiteTime;
    [SerializeField] private int maxBiteTime;
    private ushort _catchItemDataId;

    public int difficulty = 0;

    private FishingRodTool fishingRod;

    private LootItemFishing _catchLootItem = null;

    public void AddNewRod(FishingRodTool newRod)
    {
        fishingRod = newRod;
        newRod.OnRodPullOut += RemoveRod;
        StartCoroutine(InvokeFishBite());
    }

    void RemoveRod(FishingRodTool rod)
    {
        fishingRod = null;
        rod.OnRodPullOut -= RemoveRod;

        StopAllCoroutines();
    }


    public IEnumerator InvokeFishBite()
    {
        // The int overload excludes the maximum, so min 3 and max 6 gives a whole-second wait of
        // 3, 4 or 5.
        var randTime = UnityEngine.Random.Range(minBiteTime, maxBiteTime);

        yield return new WaitForSeconds(randTime);

        if (PlayerInventory.Instance.state == PlayerInventory.State.Play)
        {
            // The exclusive upper bound makes this 0, 1 or 2.
            difficulty = UnityEngine.Random.Range(0, 3);
            PlayerInventory.Instance.lastFishingDifficulty = difficulty;
            fishingRod.StartPullOutFishMinigame();
            RemoveRod(fishingRod);
        }

        // When the player is not in the Play state, the wait starts over with a new random delay.
        yield return InvokeFishBite();
    }


    [ServerRpc(RequireOwnership = false)]
    public void TakeFishServerRpc(int difficulty, ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;

        ContainerNet container;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out container))
        {
            Debug.Log($"FishingSpot.TakeFishServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // Common loot skips fishingData and raises no FishCaught event.
        if (UnityEngine.Random.value < _commonLootCatchChance)
        {
            Item item = ItemManager.Instance.GetCommonLootItem();
            container.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));
            return;
        }

        ushort catchItemDataId = fishingData.GetRandomItemDataId(out _catchLootItem);

        ItemData itemData;
        if (ItemManager.Instance.GetItemData(catchItemDataId, out itemData))
        {
            Item item = new Item(itemData);
            item.amount = 1;
            container.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));
            Game.Instance.InvokeGameEvent(GameEvent.FishCaught, itemData.id, 1);
        }
        else
        {
            Debug.Log($"FishingSpot.TakeFishServerRpc no itemData with id={catchItemDataId}");
        }
    }


    public ushort GetPulledFishId()
    {
        return _catchItemDataId;
    }
}

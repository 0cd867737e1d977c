/*
 * Runs a two-slot alchemy device whose state lives on the server and is mirrored to clients
 * through network variables. Clients drop items in and ask it to cook through server RPCs. Each
 * accepted alchemical ingredient is appended to ingredientDataIds and one unit or charge of it is
 * consumed. Once two ingredients are held, the result item and recipe are looked up and stored.
 * Cooking hands the sender the result, or the fallback item when there is no result, and then
 * empties the device. A loaded save restores the ingredient list and derives the result again.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class LabDevice : NetworkBehaviour
{
    private bool _debugLog;
    [SerializeField]
    private ItemData _stuffItemData;

    public NetworkList<ushort> ingredientDataIds;
    [System.NonSerialized]
    public NetworkVariable<ushort> resultItemDataId = new ();
    [System.NonSerialized]
    public NetworkVariable<ushort> resultRecipeDataId = new ();
    public Interactive interactive;
    private bool hasInteractive;

    [System.NonSerialized]
    public SavedDevice.LabDevice savedLabDevice;

    void Awake()
    {
        this._debugLog = DebugLog.Instance.labDevice;
        this.hasInteractive = this.interactive != null;
        if (this.hasInteractive)
        {
            interactive.onInteract += Interact;
            interactive.SetInteractParams(Interactive.Event.UseUp, true, "InteractivePressCookDefault", 0);
        }
        // The list is built in Awake so that it exists before the object spawns on the network.
        ingredientDataIds = new NetworkList<ushort>();
        bool isServer = NetworkManager.Singleton.IsServer;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (!IsServer)
        {
            return;
        }
        // Only the ingredient ids come from the save, and the result fields are then recomputed
        // from them.
        if (SaveManager.Instance.isLoadingGame)
        {
            if (this.savedLabDevice != null && this.savedLabDevice.itemDataIds != null && this.savedLabDevice.itemDataIds.Length != 0) {
                foreach (ushort itemDataId in this.savedLabDevice.itemDataIds)
                    ingredientDataIds.Add(itemDataId);
            }
            RecipeData recipeData;
            if (ingredientDataIds.Count == 2 && TryGetRecipe(ingredientDataIds[0], ingredientDataIds[1], out recipeData))
            {
                resultItemDataId.Value = recipeData.itemData.id;
                resultRecipeDataId.Value = recipeData.id;
            }
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (hasInteractive)
            interactive.onInteract -= Interact;
    }

    /// <summary>
    /// Only UseDown does anything: it registers this device with the local player's inventory, and
    /// every other event is ignored.
    /// </summary>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        switch (e)
        {
            case Interactive.Event.UseDown:
                {
                    PlayerInventory.Instance.SetLabDevice(this);
                    break;
                }
        }
    }

    public void OnItemDrop(uint itemId)
    {
        OnItemDropServerRpc(itemId);
    }

    /// <summary>
    /// RequireOwnership is false, so any client may drop into the device, and a device that already
    /// holds two ingredients ignores the drop.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void OnItemDropServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        if (ingredientDataIds.Count >= 2)
        {
            return;
        }


        if (_debugLog)
            Debug.Log("LabDevice.OnItemDropServerRpc itemId=" + itemId);

        var senderClientId = serverRpcParams.Receive.SenderClientId;

        ushort containerId = ItemManager.Instance.GetItemContainer(itemId);
        // A container id of 0 means the item was not found in any container.
        if (containerId == 0)
        {
            Debug.LogError("LabDevice.OnItemDropServerRpc No container for item id=" + itemId);
            return;
        }
        ContainerNet container;
        Item item;
        if (ContainerManager.Instance.GetContainer(containerId, out container) && container.GetItemById(itemId, out item))
        {
            ItemData itemData;
            if (!ItemManager.Instance.GetItemData(item.dataId, out itemData))
                return;
            if (!itemData.alchemicalIngredient)
                return;



            // An item of the same data id as the single held ingredient is refused, because a pair
            // of equal ids can never match a recipe.
            if (ingredientDataIds.Count == 1 && ingredientDataIds[0] == item.dataId)
                return;

            // The ingredient is recorded before the dropped item is consumed, and the consumption
            // below takes away exactly one use.
            ingredientDataIds.Add(item.dataId);

            // For a charged item with 3 charges, one drop leaves 2 and writes the item back. On
            // the last charge the item is removed and an item of its containerDirty data is added
            // at the sender's drop position.
            if (itemData.maxCharge > 0)
            {
                if (item.charge == 1)
                {
                    Item item2 = new Item(itemData.containerDirty);
                    container.RemoveItemById(item.id);
                    container.AddNewItem(item2, PlayerManager.Instance.GetPlayerDropPos(senderClientId));
                }
                else
                {
                    item.charge--;
                    container.SetItemById(itemId, item);
                }
            }
            else
            {
                if (item.amount == 1)
                    container.RemoveItemById(item.id);
                else
                {
                    item.amount--;
                    container.SetItemById(itemId, item);
                }
            }

            // The result is settled as soon as the second ingredient lands, and a pair with no
            // recipe sets both ids to 0, which cooking reads as failure.
            if (ingredientDataIds.Count == 2)
            {
                RecipeData recipeData;
                if (TryGetRecipe(ingredientDataIds[0], ingredientDataIds[1], out recipeData))
                {
                    resultItemDataId.Value = recipeData.itemData.id;
                    resultRecipeDataId.Value = recipeData.id;
                }
                else
                {
                    resultItemDataId.Value = 0;
                    resultRecipeDataId.Value = 0;
                }
            }
        }
    }

    /// <summary>
    /// Pairs that include a 0 id or an id repeated twice are refused at once. Otherwise only Misc
    /// recipes with exactly two ingredients are checked, and the first one whose ingredient ids
    /// match the pair in either order is returned.
    /// </summary>
    private bool TryGetRecipe(ushort itemDataId1, ushort itemDataId2, out RecipeData recipeData)
    {
        if (itemDataId1 == 0 || itemDataId2 == 0)
        {
            recipeData = null;
            return false;
        }
        if (itemDataId1 == itemDataId2)
        {
            recipeData = null;
            return false;
        }

        foreach (RecipeData recipeDataItem in RecipeManager.Instance.recipeDataHub.recipeData)
        {

            if (recipeDataItem.type != RecipeData.Type.Misc)
                continue;

            if (recipeDataItem.ingredients.Count != 2)
                continue;

            // For ids 5 and 9 against a recipe listing 9 then 5, the direct order fails, the
            // swapped check finds 9 equal to itemDataId2 and 5 equal to itemDataId1, and the
            // recipe matches.
            if (recipeDataItem.ingredients.ElementAt(0).Key.id != itemDataId1 || recipeDataItem.ingredients.ElementAt(1).Key.id != itemDataId2)
            {
                if (recipeDataItem.ingredients.ElementAt(0).Key.id != itemDataId2)
                    continue;

                if (recipeDataItem.ingredients.ElementAt(1).Key.id != itemDataId1)
                    continue;
            }

            recipeData = recipeDataItem;
            return true;
        }

        recipeData = null;
        return false;
    }

    /// <summary>
    /// Empties the device without giving back the consumed ingredients.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ClearServerRpc()
    {

        ingredientDataIds.Clear();

        resultItemDataId.Value = 0;
        resultRecipeDataId.Value = 0;

    }

    public void Cook()
    {
        StartCookServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    private void StartCookServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // Cooking needs both slots filled, and the reward goes to the container of the client that
        // sent the RPC.
        if (ingredientDataIds.Count != 2)
        {
            return;
        }

        if (_debugLog)
            Debug.Log("LabDevice.StartCookServerRpc");

        var clientId = serverRpcParams.Receive.SenderClientId;

        ContainerNet playerContainer;

        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out playerContainer))
        {
            Debug.Log("LabDevice.TryPickupServerRpc GetPlayerContainer clientId=" + clientId);
            return;
        }

        var newItemDataId = _stuffItemData.id;

        ItemData itemData;
        // A result id whose item data cannot be found is handled as a failure, the same as no
        // result.
        if (resultItemDataId.Value != 0 && ItemManager.Instance.GetItemData(resultItemDataId.Value, out itemData))
        {
            newItemDataId = itemData.id;

            Item item = new Item(itemData);
            item.amount = 1;
            playerContainer.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));
            
            Game.Instance.InvokeGameEvent(GameEvent.PotionCreated, newItemDataId, 1);

            SoundManager.Instance.PlayServerRpc(SoundEvent.LabPotionSuccess, transform.position);
        }
        else
        {
            // A failed brew still produces an item: one of the fallback item data, with the fail
            // sound.
            Item item = new Item(_stuffItemData);
            playerContainer.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId));

            SoundManager.Instance.PlayServerRpc(SoundEvent.LabPotionFail, transform.position);
        }

        // The secret recipe is opened based only on the stored recipe id, without regard to which
        // branch above ran.
        if (resultRecipeDataId.Value > 0)
        {
            RecipeManager.Instance.OpenSecretRecipe(resultRecipeDataId.Value);
        }

        // Clearing happens after the reward is given, so the same pair cannot be cooked twice.
        ingredientDataIds.Clear();
        resultItemDataId.Value = 0;
        resultRecipeDataId.Value = 0;

        // ItemCreated reports the result id, or the fallback id when the brew failed.
        Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, newItemDataId, 1);
    }

    /// <summary>
    /// Only the host clears the ingredients here, and the result ids are left unchanged.
    /// </summary>
    public void Reset()
    {
        if (!IsHost)
            return;
        ingredientDataIds.Clear();
    }
}

using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;

/// <summary>
/// Object on scene to manage recipes and combinations of types of items
/// </summary>
public class ItemCombiner : NetworkBehaviour
{
    /// <summary>
    /// Debug log flag from DS
    /// </summary>
    bool _debugLog;

    /// <summary>
    /// Flag for requiring itemPlaces in scene 
    /// </summary>
    [SerializeField]
    bool requiresItemPlaces;
    /// <summary>
    /// List of scene item places
    /// </summary>
    [SerializeField]
    public ItemPlace[] itemPlaces;
    /// <summary>
    /// List of recipes of this combiner
    /// </summary>
    [SerializeField]
    public RecipeData[] recipeDatas;

    /// <summary>
    /// Recipe data currently selected
    /// </summary>
    RecipeData _recipeData;

    /// <summary>
    /// Dictionary for fast search
    /// Item data by id is key in dictionary
    /// </summary>
    Dictionary<ushort, ItemPlace> _itemPlaces;

    /// <summary>
    /// Flag for recipe requires container from recipe data
    /// </summary>
    bool requiresContainer;
    /// <summary>
    /// Netcode variable for amount of recipes actions
    /// </summary>
    public NetworkVariable<ushort> itemAmount;
    /// <summary>
    /// NetcodeVariable for current recipe id
    /// </summary>
    public NetworkVariable<ushort> recipeDataId;

    /// <summary>
    /// Flag for amount of item places and recipes are non-zero
    /// </summary>
    bool canTake;


    /// <summary>
    /// Interactive event for take action
    /// </summary>
    [SerializeField]
    public Interactive.Event takeEvent;
    /// <summary>
    /// Interactive component
    /// </summary>
    [SerializeField]
    public Interactive interactive;

    /// <summary>
    /// Flag for interactive component present
    /// </summary>
    bool hasInteractive;

    /// <summary>
    /// Frame when recipe was last selected
    /// </summary>
    int _recipeSelectFrame;

    /// <summary>
    /// Unity method Awake
    /// </summary>
    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && 
            (DebugLog.Instance.logAll || DebugLog.Instance.itemCombiner);

        hasInteractive = interactive != null;

        if (hasInteractive)
        {
            interactive.onInteract += Interact;
        }

        _itemPlaces = new Dictionary<ushort, ItemPlace>();
    }

    /// <summary>
    /// Netcode method OnNetworkSpawn
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (_debugLog)
        {
            Debug.Log("ItemCombiner.OnNetworkSpawn");
        }

        itemAmount.OnValueChanged += OnItemAmountChanged;
        recipeDataId.OnValueChanged += OnRecipeChanged;
        if (IsServer)
        {
            // Subscribe to changes of item places
            foreach (ItemPlace itemPlace in itemPlaces)
            {
                itemPlace.item.OnValueChanged += OnItemPlaceChanged;

                // If with items already
                if (itemPlace.item.Value.amount > 0 || itemPlace.item.Value.charge > 0 )
                {
                    // Places that already hold items at spawn raise no change event, so the lookup
                    // and recipe are built by hand here, passing an empty old value.
                    OnItemPlaceChanged(new Item(), itemPlace.item.Value);
                }
            }
        }

        if (_debugLog)
        {
            Debug.Log(String.Format("- {0}, {1}", itemAmount.Value, recipeDataId.Value));
        }

        // Clients that join late get the current values without a change event, so both callbacks
        // are run once by hand. Amount goes first so that the recipe callback sees it when it sets
        // up the prompt.
        OnItemAmountChanged(0, itemAmount.Value);
        OnRecipeChanged(0, recipeDataId.Value);
    }
    /// <summary>
    /// Unity method Start
    /// </summary>
    void Start()
    {
        if (_debugLog)
        {
            Debug.Log("ItemCombiner.Start");
        }
    }
    /// <summary>
    /// Netcode method OnNetworkDespawn
    /// Unsubscribe
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }

        // Value-change subscriptions are removed only while still spawned, and item place
        // subscriptions only on the server, matching where they were added.
        if (!IsSpawned) return;

        recipeDataId.OnValueChanged -= OnRecipeChanged;
        itemAmount.OnValueChanged -= OnItemAmountChanged;
        if (!IsServer) return;

        foreach (ItemPlace itemPlace in itemPlaces)
        {
            itemPlace.item.OnValueChanged -= OnItemPlaceChanged;
        }
    }


    /// <summary>
    /// Callback from ItemPlace value change
    /// Triggers SelectRecipe when any item place value changed
    /// </summary>
    /// <param name="oldVal">Previous value</param>
    /// <param name="newVal">New value</param>
    void OnItemPlaceChanged(Item oldVal, Item newVal)
    {
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.OnItemPlaceChanged {0}, {1}", oldVal, newVal));
        }

        if (!IsServer) return;
        // Server pass only after changes

        if (oldVal.dataId != newVal.dataId)
        {
            // The lookup is rebuilt only when an item type changes. Pure amount or charge changes
            // keep the same keys. Two places with the same item data id would make Add throw.
            _itemPlaces.Clear();

            if (itemPlaces.Length > 0)
            {
                foreach (ItemPlace itemPlace in itemPlaces)
                {
                    if (itemPlace.itemData != null)
                    {
                        _itemPlaces.Add(itemPlace.itemData.id, itemPlace);
                    }
                }
            }
        }
        // Runs on every place change, including the ones the server makes itself while consuming
        // ingredients, so the count is recomputed after each take.
        SelectRecipe();
    }

    /// <summary>
    /// Select one of possible recipes or none
    /// 
    /// Checks items list of each recipe
    ///  When recipe found assign values
    /// </summary>
    void SelectRecipe()
    {
        // After the loop this holds the result for the last recipe tried, which is true only if
        // the loop stopped on a match. With no recipes it stays true.
        bool canCraft = true;
        for (int i = 0; i < recipeDatas.Length; i++)
        {
            canCraft = true;
            foreach (KeyValuePair<ItemData, byte> ingredient in recipeDatas[i].ingredients)
            {
                if (!_itemPlaces.ContainsKey(ingredient.Key.id))
                {
                    canCraft = false;
                    break;
                }
                // Stackable ingredients are checked by amount and chargeable ones by charge. An
                // item with neither only has to be present.
                if (ingredient.Key.maxStack > 1 && _itemPlaces[ingredient.Key.id].item.Value.amount < ingredient.Value)
                {
                    canCraft = false;
                    break;
                }
                if (ingredient.Key.maxCharge > 0 && _itemPlaces[ingredient.Key.id].item.Value.charge < ingredient.Value)
                {
                    canCraft = false;
                    break;
                }
            }
            if (canCraft)
            {
                _recipeData = recipeDatas[i];
                // The first recipe in array order whose ingredients are all present wins, so order
                // recipeDatas from most to least specific.
                recipeDataId.Value = _recipeData.id;
                break;
            }
        }
        // Reset before the recipe check so that a place which no longer matches leaves zero crafts
        // shown to clients.
        itemAmount.Value = 0;

        if (!canCraft)
        {
            recipeDataId.Value = 0;
            return;
        }

        // One slot per ingredient. A slot whose item data is not found keeps its default of zero,
        // which makes the minimum below zero.
        int[] possibleCrafts = new int[_recipeData.ingredients.Count];

        int possibleIndex = 0;
        foreach (KeyValuePair<ItemData, byte> ingredient in _recipeData.ingredients)
        {
            Item placeItem = _itemPlaces[ingredient.Key.id].item.Value;

            ItemData ingrItemData;
            if (ItemManager.Instance.GetItemData(placeItem.dataId, out ingrItemData))
            {
                if (ingrItemData.maxCharge > 0)
                {
                    // Integer division drops the remainder, so a charge of 5 with 2 needed per
                    // craft gives 2 crafts.
                    possibleCrafts[possibleIndex] = placeItem.charge / ingredient.Value;
                }
                else
                {
                    possibleCrafts[possibleIndex] = placeItem.amount / ingredient.Value;
                }
                possibleIndex++;
            }
            else
            {
                Debug.Log(String.Format("ItemCombiner.SelectRecipe no itemData with id={0}", placeItem.dataId));
            }
        }

        // The count of crafts is the smallest quotient over all ingredients, so the scarcest one
        // limits it. Example: needs 2 and 3, places hold 7 and 10, giving 3 and 3, so 3 crafts.
        itemAmount.Value = (ushort)Mathf.Min(possibleCrafts);

        // Interact compares against this frame so a take in the same frame as a new selection is
        // not sent.
        _recipeSelectFrame = Time.frameCount;
    }


    /// <summary>
    /// Callback when recipeDataId changed
    /// 
    /// Use when client unloaded too much data at Awake
    /// </summary>
    void OnRecipeChanged(ushort previousvalue, ushort newvalue)
    {
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.OnRecipeChanged {0}, {1}", previousvalue, newvalue));
        }

        // Zero means no recipe. The previous _recipeData and prompt stay as they are.
        if (newvalue == 0)
        {
            // can be zero when loaded
            return;
        }

        _recipeData = RecipeManager.Instance.GetRecipeDataById(newvalue);
        // A recipe needs a container when its result names a clean container, and one of these is
        // then consumed per take.
        requiresContainer = _recipeData.itemData.containerClean != null;

        CheckInteractive();
    }
    /// <summary>
    /// Callback when itemAmount changed
    /// </summary>
    void OnItemAmountChanged(ushort previousvalue, ushort newvalue)
    {
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.OnItemAmountChanged {0}, {1}", previousvalue, newvalue));
        }
        CheckInteractive();
    }

    /// <summary>
    /// Check items amounts and recipe
    ///  change interact description
    /// 
    /// Uses localization
    /// </summary>
    void CheckInteractive()
    {
        // Skips the prompt until a recipe is known, since both the id and the loaded data are
        // needed for the text.
        if (recipeDataId.Value == 0 || _recipeData == null)
        {
            // can be zero when loaded
            return;
        }

        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.CheckInteractive {0} requiresContainer={1}",
                recipeDataId.Value == 0, requiresContainer));
        }

        // The prompt is enabled only while at least one craft is possible.
        canTake = itemAmount.Value > 0;

        if (hasInteractive)
        {
            string itemResultString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _recipeData.itemData.name);
            if (requiresContainer)
            {
                ItemData containerItemdata = _recipeData.itemData.containerClean;
                string containerItemString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", containerItemdata.name);
                LocalizedString localizedString = new LocalizedString("Interactive", "InteractiveItemCombinerTakeNeed");
                localizedString.Arguments = new object[] { itemResultString, containerItemString };
                // The text names both the result and the container the player must hold.
                interactive.SetInteractParams(takeEvent, canTake, localizedString.GetLocalizedString(), GetInstanceID());
            }
            else
            {
                LocalizedString localizedString = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
                localizedString.Arguments = new object[] { itemResultString };
                interactive.SetInteractParams(takeEvent, canTake, localizedString.GetLocalizedString(), GetInstanceID());
            }
        }
    }


    // ---- Interactive -------

    /// <summary>
    /// Callback when interact component invokes event
    /// </summary>
    /// <param name="e">Event from list of events</param>
    /// <param name="itemDataId">Not used</param>
    /// <param name="itemId">Not used</param>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == takeEvent)
        {
            // Only a client-side filter, since the server RPC checks the ingredients again before
            // anything is consumed.
            if (recipeDataId.Value > 0 && itemAmount.Value > 0 && _recipeSelectFrame != Time.frameCount)
            {
                InteractServerRpc();
            }
        }
    }

    /// <summary>
    /// Called from interact item script
    /// </summary>
    /// <param name="itemId"> Item id for transfer</param>
    public void TakeInteract(uint itemId)
    {
        // The place lookup is filled only on the server, so clients filter on the synced values.
        if (!IsServer)
        {
            if (recipeDataId.Value > 0 && itemAmount.Value > 0)
            {
                InteractServerRpc();
            }
            return;
        }

        bool canCraft = true;

        foreach (KeyValuePair<ItemData, byte> ingredient in _recipeData.ingredients)
        {
            if (!_itemPlaces.ContainsKey(ingredient.Key.id))
            {
                canCraft = false;
                break;
            }
            if (ingredient.Key.maxStack > 1 && _itemPlaces[ingredient.Key.id].item.Value.amount < ingredient.Value)
            {
                canCraft = false;
                break;
            }
            if (ingredient.Key.maxCharge > 0 && _itemPlaces[ingredient.Key.id].item.Value.charge < ingredient.Value)
            {
                canCraft = false;
                break;
            }
        }
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.Interact can={0}", canCraft));
        }

        if (canCraft)
        {
            InteractServerRpc();
        }
    }

    /// <summary>
    /// Rpc on server transfer implementation
    /// DS checks requirements
    ///  Removes items from items places according to a current recipe
    ///  And adds new item to player container
    ///  
    /// Also when recipe is dependent on other item in hands
    /// It also consumes one of container items
    /// </summary>
    /// <param name="serverRpcParams"></param>
    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log(String.Format("ItemCombiner.InteractServerRpc GetPlayerContainer clientId={0}", clientId));
            return;
        }

        // The ingredients are checked again on the server because the places may have changed
        // since the client sent the request.
        bool canCraft = true;

        foreach (KeyValuePair<ItemData, byte> ingredient in _recipeData.ingredients)
        {
            if (!_itemPlaces.ContainsKey(ingredient.Key.id))
            {
                canCraft = false;
                break;
            }
            if (ingredient.Key.maxStack > 1 && _itemPlaces[ingredient.Key.id].item.Value.amount < ingredient.Value)
            {
                canCraft = false;
                break;
            }
            if (ingredient.Key.maxCharge > 0 && _itemPlaces[ingredient.Key.id].item.Value.charge < ingredient.Value)
            {
                canCraft = false;
                break;
            }
        }

        // The player must hold at least one clean container when the recipe needs one.
        if (requiresContainer && container.GetItemAmount(_recipeData.itemData.containerClean.id) < 1)
        {
            canCraft = false;
        }

        if (_debugLog)
        {
            Debug.Log(String.Format("ItemCombiner.InteractServerRpc can={0}", canCraft));
        }

        if (!canCraft) return;

        // removing
        RecipeData recipeData = _recipeData;
        foreach (KeyValuePair<ItemData, byte> ingredient in recipeData.ingredients)
        {
            Item placeItem = _itemPlaces[ingredient.Key.id].item.Value;
            if (ingredient.Key.maxStack > 1)
            {
                // One craft's worth is taken from each place. Other places are left as they are.
                placeItem.amount -= ingredient.Value;
            }
            else if (ingredient.Key.maxCharge > 0)
            {
                placeItem.charge -= ingredient.Value;
            }
            // Writing the changed copy back to the network variable fires OnItemPlaceChanged,
            // which selects the recipe again.
            _itemPlaces[ingredient.Key.id].item.Value = placeItem;
        }
        if (recipeData.itemData.containerClean != null)
        {
            container.RemoveAmount(recipeData.itemData.containerClean.id, 1);
        }

        // One result item per take, whatever itemAmount is.
        Item resultItem = new Item(recipeData.itemData);
        
        container.AddNewItem(resultItem, PlayerManager.Instance.GetPlayerDropPos(clientId), false);

        // The event reports one created item of the result type.
        Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, recipeData.itemData.id, 1);
    }
}

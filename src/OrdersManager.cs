/*
 * Keeps the networked list of pending orders and rolls dishes for new ones. Each order is a
 * V2Ushort pairing a client id with an item id; AddOrder appends one and RemoveOrder drops one.
 * Dish rolls draw from the item data of RecipeManager's menu recipes, or from the default recipe
 * when the menu is empty. Dishes are picked with replacement, so a two-dish order can name the
 * same dish twice.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using Unity.Netcode;

public class OrdersManager : NetworkBehaviour
{
    public static OrdersManager Instance;

    bool _debugLog;

    public NetworkList<V2Ushort> clientOrders;

    [SerializeField] RecipeData defaultDishRecipe;

    /// <summary>
    /// Percent chance, from 0 to 100, that a new order asks for two dishes instead of one.
    /// </summary>
    [Range(0, 100)][SerializeField] int multipleDishesOrderChance;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.ordersManager);
        Instance = this;

        clientOrders = new NetworkList<V2Ushort>();
    }

    public void AddOrder(ushort clientId, ushort itemId)
    {
        if (_debugLog) Debug.Log($"OM.AddOrder clientId={clientId}, itemId={itemId}");
        
        V2Ushort order = new(clientId, itemId);
        clientOrders.Add(order);
    }

    public void RemoveOrder(ushort clientId, ushort itemId)
    {
        if (_debugLog) Debug.Log($"OM.RemoveOrder clientId={clientId}, itemId={itemId}");
        V2Ushort o = new(clientId, itemId);
        // Removes a single matching pair, so a client that ordered the same item twice still keeps
        // one order.
        if (clientOrders.Contains(o))
        {
            clientOrders.Remove(o);
        }
    }

    public List<ushort> GetNewOrderItemsList()
    {
        int dishesCount = 1;
        // Random.Range with ints excludes its upper bound, so the roll is 0 to 100; with a chance
        // of 30, a roll of 25 gives two dishes and a roll of 31 gives one.
        if (UnityEngine.Random.Range(0, 101) <= multipleDishesOrderChance)
        {
            dishesCount += 1;
        }

        List<ItemData> menuRecipies = GetMenuRecipies();
        return GetRandomDishesFromMenu(dishesCount, menuRecipies);
    }

    public List<ushort> GetRolledOrderItemsList(int dishesCount = 1)
    {
        List<ItemData> menuRecipies = GetMenuRecipies();
        return GetRandomDishesFromMenu(dishesCount, menuRecipies);
    }

    List<ItemData> GetMenuRecipies()
    {
        List<ItemData> menuRecipesItemData = new();

        NetworkList<ushort> menuRecipes = RecipeManager.Instance.menuRecipes;

        // The fallback keeps the list non-empty, which GetRandomDishesFromMenu needs to pick a
        // valid index.
        if (menuRecipes.Count == 0)
        {
            menuRecipesItemData.Add(RecipeManager.Instance.GetRecipeDataById(defaultDishRecipe.id).itemData);
        }
        else
        {
            for (int i = 0; i < menuRecipes.Count; i++)
            {
                menuRecipesItemData.Add(RecipeManager.Instance.GetRecipeDataById(menuRecipes[i]).itemData);
            }
        }

        return menuRecipesItemData;
    }

    List<ushort> GetRandomDishesFromMenu(int dishesCount, List<ItemData> menuRecipies)
    {
        List<ushort> dishesRolled = new();

        for (int i = 0; i < dishesCount; i++)
        {
            // The upper bound is exclusive, so the index stays within the list.
            int rolledDishIndex = UnityEngine.Random.Range(0, menuRecipies.Count);

            dishesRolled.Add(menuRecipies[rolledDishIndex].id);
        }

        return dishesRolled;
    }
}

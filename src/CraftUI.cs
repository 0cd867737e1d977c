/*
 * Drives the crafting panel. When it opens, it lists each recipe of the player's current crafting
 * device that is also among the open recipes. Clicking a recipe fills a second list with its
 * ingredients and the amounts the player holds. The craft button is enabled only when every
 * ingredient is covered. Closing the panel returns all spawned list elements to the player UI and
 * clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using UnityEngine.Localization.Settings;
using Unity.Netcode.Transports.UTP;

public class CraftUI : MonoBehaviour
{
    static private bool debugLog;

    public Transform recipeListView;
    public Transform itemListView;

    private List<ListElement> _recipeListElements;
    private List<ListElement> _itemListElements;
    private RecipeData _selectedRecipeData;

    public Button craftButton;

    private void Awake()
    {
        // The flag is static, so it is shared by every instance and set again by each Awake.
        debugLog = DebugLog.Instance.craftUI;

        _recipeListElements = new List<ListElement>();
        _itemListElements = new List<ListElement>();

        craftButton.onClick.AddListener(Craft);
    }

    private void OnEnable()
    {
        // The button starts disabled on every opening; only SetRecipe turns it on, after checking
        // the ingredients.
        SetCraftingDevice(PlayerInventory.Instance.craftingDevice);
        craftButton.interactable = false;
    }

    public void SetCraftingDevice(CraftingDevice cd)
    {
        if (debugLog) Debug.Log("CraftUI.SetCookingDevice");

        // Keeps the device's recipe order but drops any recipe whose id is not open yet. For
        // example, device recipes 3, 7 and 9 with 7 not open give 3 and 9.
        List<RecipeData> crs = new List<RecipeData>();
        List<ushort> openRecipes = RecipeManager.Instance.GetOpenRecipes();
        for (int ci = 0; ci < cd.recipes.Length; ci++)
        {
            if (openRecipes.Contains(cd.recipes[ci].id))
            {
                crs.Add(cd.recipes[ci]);
            }
        }

        for (int i = 0; i < crs.Count; i++)
        {
            RecipeData rd = crs[i];
            // Each row shows the localized name of the recipe's product and no value text;
            // clicking it passes the recipe id to SetRecipe. Rows are removed only in OnDisable.
            ListElement le = PlayerUI.Instance.SpawnListElement(recipeListView);
            string reqItemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", rd.itemData.name);
            le.Set(rd.itemData.icon, reqItemName, "");
            le.SetUseCallback(SetRecipe, rd.id);

            _recipeListElements.Add(le);
        }
    }

    public void SetRecipe(ushort id)
    {
        // Clicking the recipe already shown returns here, so its ingredient list and the button
        // are not rebuilt or rechecked.
        if ((_selectedRecipeData != null && _selectedRecipeData.id == id))
        {
            return;
        }

        // Rows from the previous recipe go back to the player UI before the new ones are spawned.
        if (_itemListElements.Count > 0)
        {
            foreach (ListElement le in _itemListElements)
            {
                PlayerUI.Instance.DespawnListElement(le);
            }
            _itemListElements.Clear();
        }

        _selectedRecipeData = RecipeManager.Instance.GetRecipeDataById(id);
        RecipeData.ItemDataByte inges = _selectedRecipeData.ingredients;

        bool canCraft = true;
        for (int i = 0; i < inges.Count; i++)
        {
            ListElement le = PlayerUI.Instance.SpawnListElement(itemListView);
            ItemData itemData = inges.Keys[i];
            ushort val = inges[itemData];
            uint invVal;
            // Items with a charge capacity are compared by their charge in the inventory, others
            // by how many are held.
            if (itemData.maxCharge > 0) invVal = PlayerInventory.Instance.inventory.GetItemCharge(itemData.id);
            else invVal = PlayerInventory.Instance.inventory.GetItemAmount(itemData.id);

            string reqItemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
            // The value text is held/needed. With 3 held and 5 needed it reads 3/5, and that row
            // alone makes canCraft false.
            le.Set(itemData.icon, reqItemName, $"{invVal}/{val}");

            _itemListElements.Add(le);
            if (canCraft && invVal < val) canCraft = false;
        }

        craftButton.interactable = canCraft;
    }

    public void Craft()
    {
        // The button is disabled right after the craft request is sent.
        PlayerInventory.Instance.Craft(_selectedRecipeData);
        craftButton.interactable = false;
    }

    private void OnDisable()
    {
        if (_recipeListElements.Count > 0)
        {
            foreach (ListElement le in _recipeListElements)
            {
                PlayerUI.Instance.DespawnListElement(le);
            }
            _recipeListElements.Clear();
        }

        if (_itemListElements.Count > 0)
        {
            foreach (ListElement le in _itemListElements)
            {
                PlayerUI.Instance.DespawnListElement(le);
            }
            _itemListElements.Clear();
        }

        // Clearing the selection lets the first pick after reopening get past the early return in
        // SetRecipe.
        _selectedRecipeData = null;
    }
}

/*
 * Shows the player's open recipes and the ingredients of the selected recipe, using list elements
 * spawned and despawned through PlayerUI. Each enable rebuilds the recipe list and, if a recipe
 * was chosen earlier, its ingredient list; disabling hands the elements back. Clicking a recipe
 * stores its id and rebuilds only the ingredient list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;

public class RecipeUI : MonoBehaviour
{
    bool _debugLog;

    [SerializeField] Transform recipeListView;
    [SerializeField] Transform itemListView;
    /// <summary>
    /// Zero means no recipe is selected, so OnEnable skips rebuilding ingredients.
    /// </summary>
    ushort selectedRecipeId = 0;
    List<ListElement> _recipeListElements;
    List<ListElement> _itemListElements;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.recipeUI);
        _recipeListElements = new List<ListElement>();
        _itemListElements = new List<ListElement>();
    }

    private void OnEnable()
    {
        if (_debugLog) Debug.Log("RecipeUI.OnEnable");
        UpdRecipes();
        if(selectedRecipeId>0) UpdItems(selectedRecipeId);
    }

    private void OnDisable()
    {
        if (_debugLog) Debug.Log("RecipeUI.OnDisable");
        // The lists are not cleared here; each Upd method despawns and clears its list again
        // before rebuilding.
        foreach (var element in _recipeListElements) PlayerUI.Instance.DespawnListElement(element);
        foreach (var element in _itemListElements) PlayerUI.Instance.DespawnListElement(element);
    }

    void UpdRecipes()
    {
        foreach (var recipeElement in _recipeListElements) PlayerUI.Instance.DespawnListElement(recipeElement);
        _recipeListElements.Clear();
        foreach (var recipeId in RecipeManager.Instance.GetOpenRecipes())
        {
            RecipeData recipeData = RecipeManager.Instance.GetRecipeDataById(recipeId);
            ListElement recipeElement = PlayerUI.Instance.SpawnListElement(recipeListView.transform);
            // The item asset's name is the key into the ItemData string table, so the label
            // follows the current locale.
            string lString = LocalizationSettings.StringDatabase.GetLocalizedString((TableReference)"ItemData", recipeData.itemData.name);
            recipeElement.Set(recipeData.itemData.icon,
                    lString,
                    "");
            // The row passes recipeId back, so one handler serves every recipe row.
            recipeElement.SetSelectCallback(OnRecipeClick, recipeId);
            _recipeListElements.Add(recipeElement);
        }
    }

    void UpdItems(ushort recipeId)
    {
        foreach (var itemElement in _itemListElements) PlayerUI.Instance.DespawnListElement(itemElement);
        _itemListElements.Clear();
        // Each ingredient is a key/value pair: the item data and the required count, which is
        // shown as the third text.
        var ingredients = RecipeManager.Instance.GetRecipeDataById(recipeId).ingredients;
        foreach (var ingredient in ingredients)
        {
            var itemData = ingredient.Key;
            ListElement itemElement = PlayerUI.Instance.SpawnListElement(itemListView.transform);
            string lString = LocalizationSettings.StringDatabase.GetLocalizedString((TableReference)"ItemData", itemData.name);
            itemElement.Set(itemData.icon,
                    lString,
                    ingredient.Value.ToString());
            // Ingredient rows are not clickable, so a reused element is left without a click
            // handler.
            itemElement.RemoveSelectCallback();
            _itemListElements.Add(itemElement);
        }
    }

    void OnRecipeClick(ushort recipeId)
    {
        // Clicking the already selected recipe does nothing.
        if(selectedRecipeId == recipeId)
        {
            return;
        }
        selectedRecipeId = recipeId;
        UpdItems(recipeId);
    }
}

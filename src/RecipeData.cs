/*
 * A cooking recipe asset holds ingredient sets, timings, rewards, output item and unlock
 * conditions. Ingredients live either in a single ingredients dictionary or in
 * ingredientsByStages, one dictionary per stage. The stage methods fall back to the single
 * dictionary as stage 0 when no stage array is filled.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Recipe_", menuName = "Data/RecipeData")]
public class RecipeData : ScriptableObject, System.IComparable<RecipeData> {
    public ushort id;
    public new string name;
    public Type type;
    [UDictionary.Split(80, 20)]public ItemDataByte ingredients;
    [InspectorButton("ConvToStages")] public bool toStages;
    public ItemDataByte[] ingredientsByStages;
    public float cookingTime;
    public float ruinTime;
    public ulong moneyReward;
    public ItemData itemData;
    public byte itemAmount;
    public ushort chargeAmount;
    public ItemData containerItemData;
    public ItemData recipeCollectibleItemData;
    public bool showInMenu;
    public bool showInRecipes;
    public bool isOpenWorldRecipe;
    public bool isAlchemicalRecipe;
    public byte levelDependant;
    public ushort questDependant;
    public byte levelForExp = 0;
    [System.Serializable]
    public class ItemDataByte : UDictionary<ItemData, byte> { }
    public enum Type : byte
    { Ingredient, Boiled, Fried, Baked, Drink, Misc }
    /// <summary>
    /// Recipes sort by ascending id, and a null argument sorts before this recipe.
    /// </summary>
    public int CompareTo(RecipeData recipeData) {
        if (recipeData == null) return 1;

        if (recipeData.id == this.id)
        { 
            return 0;
        }
        else if (recipeData.id > this.id)
        {
            return -1;
        }
        else if (recipeData.id < this.id)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The result is always at least 1, because a recipe with no stage array counts as one stage.
    /// </summary>
    public byte GetStageCount()
    {
        if(ingredientsByStages == null || ingredientsByStages.Length == 0)
        {
            return 1;
        }

        return (byte)ingredientsByStages.Length;
    }

    /// <summary>
    /// The dictionary is always new, and it stays empty when false is returned. For example, with 3
    /// stages, stage 2 returns true and stage 3 returns false.
    /// </summary>
    public bool GetStageIngredients(out Dictionary<ItemData, byte> dict, byte stage = 0)
    {
        // return false if there is no more data
        dict = new Dictionary<ItemData, byte>();

        if (ingredientsByStages == null || ingredientsByStages.Length == 0)
        {
            if(stage == 0)
            {              
                // Stage 0 falls back to the flat ingredients dictionary.
                foreach (var p in ingredients) dict.Add(p.Key, p.Value);
                return true;
            }
            else
            {
                return false;
            }
        }
        else if(stage < ingredientsByStages.Length)
        {
            foreach (var p in ingredientsByStages[stage]) dict.Add(p.Key, p.Value);
            return true;
        }

        return false;
    }

    private void ConvToStages()
    {
        Debug.Log($"RecipeData.ConvToStages id={id}");

        // The single stage refers to the same ingredients object, not a copy, so later edits to
        // one show in the other.
        ingredientsByStages = new ItemDataByte[1];
        ingredientsByStages[0] = ingredients;
    }
}

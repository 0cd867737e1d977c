/*
 * An asset holds every RecipeData and offers inspector buttons. These sort the array by id or by
 * unlock level, or build read-only lists that group recipes. The groups are open world, no
 * requirement, and by level, and HideInfo empties them again.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

[CreateAssetMenu(fileName = "RecipeDataHub", menuName = "DataHub/RecipeDataHub")]
public class RecipeDataHub : ScriptableObject {
    public RecipeData[] recipeData;

    [InspectorButton("SortById")] public bool sortById;
    [InspectorButton("SortByLevel")] public bool sortByLevel;
    [InspectorButton("HideInfo")] public bool hideInfo;
    [InspectorButton("ShowInfo")] public bool showInfo;

    private void SortById() {
        Debug.Log("RecipeDataHub.SortById");
        var recipeDataArray = new List<RecipeData>(recipeData);
        // List.Sort uses RecipeData.CompareTo, so the array ends up in ascending id order.
        recipeDataArray.Sort();
        recipeData = recipeDataArray.ToArray();
    }

    private void SortByLevel() {
        Debug.Log("RecipeDataHub.SortByLevel");
        var sortedRecipeDataList = new List<RecipeData>(recipeData);
        // OrderBy keeps the current order among recipes with equal levelDependant. Running
        // SortById first therefore gives id order within each level.
        var sortedRecipeDataArray = sortedRecipeDataList.OrderBy(o => o.levelDependant).ToList();
        recipeData = sortedRecipeDataArray.ToArray();
    }

    [SerializeField] private List<RecipeDataArray<RecipeData>> recipesByLevel = new List<RecipeDataArray<RecipeData>>();
    [SerializeField] private List<RecipeData> unsortedRecipes = new List<RecipeData>();
    [SerializeField] private List<RecipeData> inWorldRecipes = new List<RecipeData>();

    private void HideInfo() {
        Debug.Log("RecipeDataHub.HideActualRecipesInfo");
        ClearArrays();
    }

    private void ShowInfo() {
        Debug.Log("RecipeDataHub.ShowActualRecipesInfo");
        // The lists are cleared first so pressing the button again does not add duplicates.
        ClearArrays();

        var sortedRecipeDataList = new List<RecipeData>(recipeData);
        for (var i = 0; i < sortedRecipeDataList.Count; i++) {
            var recipeLevel = recipeData[i].levelDependant;
            var recipeQuest = recipeData[i].questDependant;
            // Open-world recipes always go to their own list, whatever their level or quest
            // values.
            if (recipeData[i].isOpenWorldRecipe)
                inWorldRecipes.Add(recipeData[i]);
            else if (recipeQuest == 0 && recipeLevel == 0 && !recipeData[i].isOpenWorldRecipe)
                unsortedRecipes.Add(recipeData[i]);
            else {
                while (recipesByLevel.Count <= recipeLevel) recipesByLevel.Add(new RecipeDataArray<RecipeData>());

                // Serialized lists can hold null entries, so a missing bucket is created before
                // use.
                if (recipesByLevel[recipeLevel] == null) recipesByLevel[recipeLevel] = new RecipeDataArray<RecipeData>();

                recipesByLevel[recipeLevel].listData.Add(recipeData[i]);
            }
        }
    }

    private void ClearArrays() {
        recipesByLevel.Clear();
        unsortedRecipes.Clear();
        inWorldRecipes.Clear();
    }

    [Serializable]
    public class RecipeDataArray<T> {
        /// <summary>
        /// The list sits inside a class so the inspector can show a list of lists.
        /// </summary>
        public List<T> listData = new List<T>();
    }
}

/*
 * Shows an item combiner's recipe result, icon and amount on a preview canvas, and keeps the
 * canvas visible only while the amount is above zero. Start zeroes the progress bar, subscribes to
 * recipe-id and amount changes, then replays both current values. The recipe is replayed first, so
 * the RecipeData is cached before the amount handler reads it.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class ItemCombinerView : MonoBehaviour
{
	public ItemCombiner itemCombiner;
	public ItemCraftPreview itemCraftPreview;

	public GameObject canvasGO;

	private bool _checkProgress = false;

	private RecipeData _recipeData;

	private void Awake()
	{

	}

	private void Start()
	{
		// Progress is set to zero once here and is not updated by this view.
		itemCraftPreview.SetProgress(0);
		itemCombiner.recipeDataId.OnValueChanged += OnRecipeId;
		itemCombiner.itemAmount.OnValueChanged += OnItemAmountChanged;

		OnRecipeId(itemCombiner.recipeDataId.Value, itemCombiner.recipeDataId.Value);
		OnItemAmountChanged(itemCombiner.itemAmount.Value, itemCombiner.itemAmount.Value);
	}

	private void OnDestroy()
	{
		itemCombiner.recipeDataId.OnValueChanged -= OnRecipeId;
		itemCombiner.itemAmount.OnValueChanged -= OnItemAmountChanged;
	}

	private void OnRecipeId(ushort old, ushort recipeId)
	{
		if (recipeId == 0)
		{
			return;
		}

		_recipeData = RecipeManager.Instance.GetRecipeDataById(recipeId);

		string localizedString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _recipeData.itemData.name);
		itemCraftPreview.Set(_recipeData.itemData.icon, localizedString, itemCombiner.itemAmount.Value.ToString());

		// With a recipe set but an amount of 0, the canvas is still hidden.
		canvasGO.SetActive(itemCombiner.itemAmount.Value > 0);
	}

	private void OnItemAmountChanged(ushort previousvalue, ushort newvalue)
	{
		// The amount can change before any non-zero recipe id has arrived, and in that case only
		// the canvas visibility is updated.
		if(_recipeData != null)
		{
			string localizedString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _recipeData.itemData.name);
			itemCraftPreview.Set(_recipeData.itemData.icon, localizedString, newvalue.ToString());
		}

		canvasGO.SetActive(newvalue > 0);
	}
}

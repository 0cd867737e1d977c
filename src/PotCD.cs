/*
 * Shows a pot's fire and craft preview from a child CraftingDevice's synced state, progress and
 * recipe id, plus the pot's own networked fire flag. Awake finds the CraftingDevice, which must
 * exist under this object before OnNetworkSpawn subscribes to its variables. On spawn the fire
 * object, recipe preview and canvas are brought to their current values, and the handlers then
 * keep them in step. Cooking and NoEnergy show the canvas and Empty hides it; any other state
 * leaves it unchanged.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class PotCD : NetworkBehaviour
{
	public enum State : byte
	{
		Empty,
		Cooking,
		EmptyBarrel,
	}

	private CraftingDevice _craftingDevice;

	public GameObject fireGO;
	public ItemCraftPreview itemCraftPreview;

	public GameObject canvasGO;

	private bool _checkProgress;

	private static bool debugLog = true;

	public NetworkVariable<bool> isFireOn;
	public NetworkVariable<State> state;

	private void Awake()
	{
		_craftingDevice = GetComponentInChildren<CraftingDevice>();
	}

	private void OnWoodAdd()
	{
		// Writing the synced flag raises OnFireChanged, which toggles the fire object.
		isFireOn.Value = true;
	}

	private void OnWoodEmpty()
	{
		isFireOn.Value = false;
	}

	private void OnCookingDeviceState(CraftingDevice.State prvState, CraftingDevice.State state)
	{
		_checkProgress = false;
		if(state == CraftingDevice.State.Cooking)
		{
			canvasGO.SetActive(true);
			_checkProgress = true;
		}
		else if (state == CraftingDevice.State.NoEnergy)
		{
			canvasGO.SetActive(true);
		}
		else if (state == CraftingDevice.State.Empty)
		{
			_checkProgress = false;
			canvasGO.SetActive(false);
		}
	}

	private void Update()
	{

	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		_craftingDevice.state.OnValueChanged += OnCookingDeviceState;
		_craftingDevice.progress.OnValueChanged += OnProgress;
		_craftingDevice.currentRecipeId.OnValueChanged += OnRecipeId;
		isFireOn.OnValueChanged += OnFireChanged;

		fireGO.SetActive(isFireOn.Value);
		// Zero means no recipe, so it is skipped here.
		if(_craftingDevice.currentRecipeId.Value > 0)
		{
			OnRecipeId(0, _craftingDevice.currentRecipeId.Value);
		}
		// Empty is passed only as the previous state, which the handler ignores.
		OnCookingDeviceState(CraftingDevice.State.Empty, _craftingDevice.state.Value);
	}

	private void OnFireChanged(bool previousValue, bool newValue)
	{
		fireGO.SetActive(newValue);
	}

	private void OnProgress(byte old, byte progress)
	{
		// A byte percent such as 75 becomes 0.75 on the preview.
		itemCraftPreview.SetProgress(progress * 0.01f);
	}

	private void OnRecipeId(ushort old, ushort recipeId)
	{
		if(recipeId == 0)
		{
			return;
		}
		RecipeData recipeData = RecipeManager.Instance.GetRecipeDataById(recipeId);
		string localizedString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", recipeData.itemData.name);
		// The amount text is left empty for the pot.
		itemCraftPreview.Set(recipeData.itemData.icon, localizedString, "");
	}
}

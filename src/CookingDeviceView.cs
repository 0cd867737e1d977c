/*
 * Mirrors a networked cooking device's synced state, progress, recipe id and item amount onto a
 * craft-preview canvas, a device animator and two groups of animated objects. Awake subscribes to
 * the four change events and OnDestroy removes the same four. Start replays the current state,
 * progress and recipe through the same handlers, so a view created after those values were set
 * still matches them. The state handler sets canvas visibility and the broken and paused flags,
 * then picks one of three animator states. The recipe handler caches the RecipeData that the
 * amount handler later reads for the icon and name.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class CookingDeviceView : MonoBehaviour
{
	public CookingDevice cookingDevice;
	public ItemCraftPreview itemCraftPreview;

	public GameObject canvasGO;

	private bool _checkProgress = false;

	private RecipeData _recipeData;

	[SerializeField]
	private ParticleSystem actionParticles;

	[SerializeField]
	private Animator deviceAnimator;
	[SerializeField]
	private List<Transform> cookingAnimationItems;
	[SerializeField]
	private List<Transform> cookingReadyAnimationItems;

	private void Awake()
	{
		cookingDevice.state.OnValueChanged += OnCookingDeviceState;
		cookingDevice.progress.OnValueChanged += OnProgress;
		cookingDevice.currentRecipeId.OnValueChanged += OnRecipeId;
		cookingDevice.itemAmount.OnValueChanged += OnItemAmountChanged;
	}

	private void Start()
	{
		// The handlers ignore their first argument, so passing the current value twice is enough
		// to apply it.
		OnCookingDeviceState(cookingDevice.state.Value, cookingDevice.state.Value);
		OnProgress(cookingDevice.progress.Value, cookingDevice.progress.Value);
		OnRecipeId(cookingDevice.currentRecipeId.Value, cookingDevice.currentRecipeId.Value);
	}

	private void OnDestroy()
	{
		cookingDevice.state.OnValueChanged -= OnCookingDeviceState;
		cookingDevice.progress.OnValueChanged -= OnProgress;
		cookingDevice.currentRecipeId.OnValueChanged -= OnRecipeId;
		cookingDevice.itemAmount.OnValueChanged -= OnItemAmountChanged;
	}

	private void OnCookingDeviceState(byte prvState, byte state)
	{
		// The flag is cleared first so that only the showing branch below leaves it true.
		_checkProgress = false;

		// Loading, Loaded and NoEnergy keep the canvas up only once cookingStage is above zero, so
		// a device between stages or stalled mid-cook still shows its recipe.
		if (state == (byte)CookingDevice.State.Cooking ||
			state == (byte)CookingDevice.State.Ready ||
			(state == (byte)CookingDevice.State.Loading && cookingDevice.cookingStage.Value > 0) ||
			(state == (byte)CookingDevice.State.Loaded && cookingDevice.cookingStage.Value > 0) ||
			(state == (byte)CookingDevice.State.NoEnergy && cookingDevice.cookingStage.Value > 0)
			)
		{
			// Checking activeSelf skips a redundant SetActive call when the canvas is already
			// visible.
			if (!canvasGO.activeSelf)
			{
				canvasGO.SetActive(true);
			}

			_checkProgress = true;
			// Entering any showing state clears a broken mark left by an earlier Broken state.
			itemCraftPreview.SetBroken(false);
		}
		else if (state == (byte)CookingDevice.State.Broken)
		{
			_checkProgress = false;

			// Broken switches the animator to 2 and hides the cooking items but leaves the canvas
			// as it was, with the preview marked broken.
			DisableCookingAnimationOnReady();

			itemCraftPreview.SetBroken(true);
		}
		else if (state == (byte)CookingDevice.State.Empty)
		{
			_checkProgress = false;
			DisableCookingAnimationOnReady();
			canvasGO.SetActive(false);
		}
		else
		{
			_checkProgress = false;
			DisableCookingAnimationOnReady();
		}

		// Paused only when stalled mid-cook: stage 2 with NoEnergy gives true, while stage 0 with
		// NoEnergy gives false and also does not force the canvas on.
		bool paused = (cookingDevice.cookingStage.Value > 0 && state == (byte)CookingDevice.State.NoEnergy);
		itemCraftPreview.SetPaused(paused);

		// For Empty, the earlier branch has already set the animator to 2, and
		// DisableCookingAnimationOnEmpty then overrides it to 0 and also hides the ready items.
		if (state == (byte)CookingDevice.State.Cooking)
		{
			EnableCookingAnimation();
		}
		else if (state == (byte)CookingDevice.State.Ready)
		{
			DisableCookingAnimationOnReady();
		}
		else if (state == (byte)CookingDevice.State.Empty)
		{
			DisableCookingAnimationOnEmpty();
		}
	}

	private void OnProgress(byte old, byte progress)
	{
		// Progress arrives as a percent in a byte, so 50 becomes 0.5 on the preview.
		itemCraftPreview.SetProgress(progress * 0.01f);
	}

	private void OnRecipeId(ushort old, ushort recipeId)
	{
		// Zero means no recipe, and the preview keeps whatever it showed before.
		if(recipeId == 0)
		{
			return;
		}

		_recipeData = RecipeManager.Instance.GetRecipeDataById(recipeId);

		// The item asset's name is the key looked up in the ItemData string table.
		string localizedString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _recipeData.itemData.name);
		itemCraftPreview.Set(_recipeData.itemData.icon, localizedString, cookingDevice.itemAmount.Value.ToString());
	}

	private void OnItemAmountChanged(byte previousvalue, byte newvalue)
	{
		// Uses the recipe cached by OnRecipeId, and only the amount text takes the new value.
		string localizedString = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _recipeData.itemData.name);
		itemCraftPreview.Set(_recipeData.itemData.icon, localizedString, newvalue.ToString());
	}

	/// <summary>
	/// Animator State 1 and both item groups visible.
	/// </summary>
	private void EnableCookingAnimation()
	{
		if(deviceAnimator != null)
		{
			deviceAnimator.SetInteger("State", 1);
		}
		foreach(var item in cookingAnimationItems)
		{
			item.gameObject.SetActive(true);
		}

		foreach(var item in cookingReadyAnimationItems)
		{
			item.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Animator State 2; the cooking items are hidden and the ready items are left as they are.
	/// </summary>
	private void DisableCookingAnimationOnReady()
	{
		if (deviceAnimator != null)
		{
			deviceAnimator.SetInteger("State", 2);
		}
		foreach (var item in cookingAnimationItems)
		{
			item.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Animator State 0 with both item groups hidden.
	/// </summary>
	private void DisableCookingAnimationOnEmpty()
	{
		if (deviceAnimator != null)
		{
			deviceAnimator.SetInteger("State", 0);
		}
		foreach (var item in cookingAnimationItems)
		{
			item.gameObject.SetActive(false);
		}
		foreach (var item in cookingReadyAnimationItems)
		{
			item.gameObject.SetActive(false);
		}
	}

	public void PlayDeviceActionParticles()
	{
		actionParticles.Play();
	}
}

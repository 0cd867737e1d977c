/*
 * Plays the pick sound at this object's position when the combiner's take interaction fires; it
 * subscribes to the interaction event in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;


/// <summary>
/// Handles sound effect when picking item from ItemCombiner
/// </summary>
public class ItemCombinerSound : MonoBehaviour
{
	private bool _debugLog;
	
	[SerializeField] private ItemCombiner _itemCombiner;
	

	private void Awake()
	{
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);
		
		_itemCombiner.interactive.onInteract += Interact;
	}

	private void OnDestroy()
	{
		_itemCombiner.interactive.onInteract -= Interact;
	}

	public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == _itemCombiner.takeEvent && _itemCombiner.itemAmount.Value > 0)
		{
			RecipeData recipeData = RecipeManager.Instance.GetRecipeDataById(_itemCombiner.recipeDataId.Value);
			// If the recipe's item needs a clean container and the local inventory holds none of
			// it, the method returns without any sound.
			if (recipeData.itemData.containerClean != null && PlayerInventory.Instance.inventory.GetItemAmount(recipeData.itemData.containerClean.id) == 0)
			{
				return; 
			}

    
			SoundManager.Instance.Play(SoundEvent.Pick, transform.position);
		}
	}
}

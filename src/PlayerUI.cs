/*
 * Drives the local player's HUD. In Start it subscribes to events from the inventory, input,
 * effects, money, HP, voice-chat and game-event singletons, and each handler redraws one part of
 * the screen: the selected-slot frame, the item tooltip, interaction prompts, effect icons and a
 * "new info" marker. OnPlayerState chooses which per-state panel is visible and sets the cursor
 * mode and the blur and blackout backdrop. Menu rows are pooled through SpawnListElement and
 * DespawnListElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using DG.Tweening.Plugins;
using FMODUnity;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Core;

public class PlayerUI : MonoBehaviour
{
	/// <summary>
	/// Maps a state number to the panel shown in that state; OnPlayerState looks entries up by
	/// casting PlayerInventory.State to byte.
	/// </summary>
	[Serializable]
	public class PlayerStateUI : UDictionary<int, RectTransform>
	{}

	/// <summary>
	/// Set by the first Awake; a later instance logs an error and leaves this pointing at the
	/// first.
	/// </summary>
	public static PlayerUI Instance;

	bool _debugLog;

	[SerializeField]
	private PlayerStateUI playerStateUI;

	/// <summary>
	/// Pooled rows; an entry is reused only when both its GameObject is inactive and its own active
	/// flag is false.
	/// </summary>
	private List<ListElement> listElementPool = new List<ListElement>();

	[SerializeField]
	private ContainerUI invNums;
	[SerializeField]
	private ContainerUI invBP;
	[SerializeField]
	private ContainerUI invExt;
	[SerializeField]
	private RectTransform selectedRT;
	[SerializeField]
	private TextMeshProUGUI selectedItemNameText;
	[SerializeField]
	private TextMeshProUGUI moneyText;

	[Space(10f)]
    [SerializeField]
	RectTransform interactibleButton;
	[SerializeField]
	private RectTransform interactiveDescrRoot;
	[SerializeField]
	private TextMeshProUGUI interactiveTitleText;
	[SerializeField]
	private TextMeshProUGUI interactivePressText;
	[SerializeField]
	private TextMeshProUGUI interactiveHoldText;
	[SerializeField]
	private TextMeshProUGUI interactiveRemoveText;
	[SerializeField]
	private Image holdProgressBar;

	public Action<int, int> onDragItem;

	[Space(10f)]
	[SerializeField]
	private RectTransform itemDescrRT; 
	[SerializeField]
	private TextMeshProUGUI itemDescrNameText; 
	[SerializeField]
	private TextMeshProUGUI itemDescrPriceText;
	[SerializeField]
	private RectTransform itemDescrPriceRT; 
	[SerializeField]
	private RectTransform itemDescrActionRT; 
	[SerializeField]
	private TextMeshProUGUI itemDescrText; 
	[SerializeField]
	private TextMeshProUGUI itemDescrActionText; 

	[SerializeField]
	private ListElement listElement;

	[SerializeField]
	private GameObject[] hintsKM;
	[SerializeField]
	private GameObject[] hintsGP;

	[SerializeField]
	private TextMeshProUGUI hpText;

	[SerializeField]
	private List<EffectUI> effectsUI = new List<EffectUI>();

	[SerializeField]
	private Volume globalVolume;
	[SerializeField]
	private GameObject blackoutSubstrate;

	DepthOfField depthOfField;

	/// <summary>
	/// CanClick accepts a click only if more than _clickWait seconds have passed since the last
	/// accepted one.
	/// </summary>
	float _clickLastTime;
	float _clickWait = 0.125f;

	/// <summary>
	/// Sprite indices in the TextMeshPro sprite asset used for gamepad prompts; keyboard prompts
	/// get their index from GameMenu instead.
	/// </summary>
	const int GP_ICON_PRESS_COLORED_INDEX = 108;
	const int GP_ICON_HOLD_INDEX = 228;
	const int GP_ICON_REMOVE_INDEX = 229;

	void Awake()
	{
		// Logging is on when not globally muted and either everything or the PlayerUI channel is
		// enabled.
		_debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerUI);
		if (_debugLog)
			Debug.Log("PlayerUI.Awake");

		// The duplicate returns here, before the slot frame and depth-of-field setup below, so
		// those steps run only on the kept instance.
		if (Instance != null)
		{
			Debug.LogError("PlayerUI");
			Debug.LogError("Instance duplicate");
			return;
		}
        Instance = this;
		// Matches slot 0 under the formula in OnSelectedSlotChanged: 0 * 88 + 60.
		selectedRT.anchoredPosition = new Vector2(60, 60);
		// OnPlayerState toggles this override, so the volume profile needs a DepthOfField entry.
		globalVolume.profile.TryGet(out depthOfField);
	}

	void Start()
	{
		if (_debugLog)
			Debug.Log("PlayerUI.Start");

		// These singletons, including the local player's inventory, must already exist when this
		// Start runs.
		PlayerInventory.Instance.onState += OnPlayerState;
		PlayerInventory.Instance.onSelectedSlotChanged += OnSelectedSlotChanged;
		PlayerInventory.Instance.onHold += OnInputHold;
		PlayerInventory.Instance.onSelectedHandItemData += OnSelectedHandItemData;
		PlayerInventory.Instance.onInteractive += OnInteractive;
		PlayerInventory.Instance.onDialog += OnDialog;
		PlayerInventory.Instance.playerNet.hp.OnValueChanged += OnHpChanged;
		PlayerNet.Instance.playerSound.onMute += OnVoiceChatMute;

		EffectsController.Instance.effects.OnListChanged += OnEffect;
		invNums.SetContainer(PlayerInventory.Instance.inventory, false);
		invBP.SetContainer(PlayerInventory.Instance.inventory, false);
		PlayerInput.Instance.onGamepadActive += OnGamepadActive;
		// Called once with the current value so the hints are correct before the first change
		// event.
		OnGamepadActive(PlayerInput.Instance.isGamepadActive);

		GameStatus.Instance.money.OnValueChanged += OnMoneyChanged;
		// The previous value passed here is ignored; only the current balance is shown.
		OnMoneyChanged(0, GameStatus.Instance.money.Value);

		Game.Instance.onGameEvent += OnGameEvent;

		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	void OnDestroy()
	{
		// Inventory, effect and input handlers are removed only if a local player was spawned;
		// money and game-event handlers are always removed.
		if (PlayerManager.Instance.isLocalPlayerSpawned)
		{
			PlayerInventory.Instance.onState -= OnPlayerState;
			PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
			PlayerInventory.Instance.onHold -= OnInputHold;
			PlayerInventory.Instance.onSelectedHandItemData -= OnSelectedHandItemData;
			PlayerInventory.Instance.onInteractive -= OnInteractive;
			PlayerInventory.Instance.onDialog -= OnDialog;
			PlayerInventory.Instance.playerNet.hp.OnValueChanged -= OnHpChanged;
			EffectsController.Instance.effects.OnListChanged -= OnEffect;
			PlayerInput.Instance.onGamepadActive -= OnGamepadActive;
		}

		GameStatus.Instance.money.OnValueChanged -= OnMoneyChanged;

		Game.Instance.onGameEvent -= OnGameEvent;
	}

	/// <summary>
	/// Item id 0 means an empty hand and hides the label. The early return while in a dialog keeps
	/// a dialog line on the shared label from being overwritten.
	/// </summary>
	void OnSelectedHandItemData(uint itemDataId)
	{
		if (PlayerInventory.Instance.inDialog)
			return;

		if (itemDataId == 0)
		{
			selectedItemNameText.gameObject.SetActive(false);
			_furnitureToolTipsRT.SetActive(false);
		}
		else
		{
			ItemData itemData;
			if (ItemManager.Instance.GetItemData(itemDataId, out itemData))
			{
				selectedItemNameText.gameObject.SetActive(true);
				selectedItemNameText.text =
					LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);

				// Furniture tooltips are shown only while a furniture item is in hand.
				_furnitureToolTipsRT.SetActive(itemData.type == ItemData.Type.Furniture);
			}
			else
			{
				Debug.Log(string.Format("PlayerUI.OnSelectedHandItemData no itemData with id={0}",
					PlayerInventory.Instance.selectedItem.dataId));
			}
		}
	}

	void OnSelectedSlotChanged(byte p,byte n)
	{
		// Slots are 88 units apart starting at x = 60, so slot 3 puts the frame at 3 * 88 + 60 =
		// 324.
		selectedRT.anchoredPosition = new Vector3(n * 88 + 60, 60, 0);
	}

	void OnPlayerState(PlayerInventory.State state)
	{
		// Fishing counts as a play state for the cursor but still gets the blur below.
		bool inPlayState = state == PlayerInventory.State.Play || state == PlayerInventory.State.Fishing;

		// Any open item tooltip is hidden on every state change.
		OnItemMouseOut();

		// All panels are hidden first; a state with no entry in playerStateUI ends with no panel
		// shown.
		foreach (KeyValuePair<int, RectTransform> element in playerStateUI)
		{
			element.Value.gameObject.SetActive(false);
		}

		if (playerStateUI.ContainsKey((byte)state))
		{
			playerStateUI[(byte)state].gameObject.SetActive(true);
		}
		// The external container is rebound each time Storage is entered.
		if (state == PlayerInventory.State.Storage)
			invExt.SetContainer(PlayerInventory.Instance.extContainer, true);

		bool isGamepadActive = PlayerInput.Instance.isGamepadActive;
		// The cursor is locked in play states or whenever a gamepad is active, and it is visible
		// only in a non-play state with mouse input.
		Cursor.lockState = inPlayState || isGamepadActive ? CursorLockMode.Locked : CursorLockMode.None;
		Cursor.visible = !inPlayState && !isGamepadActive;

		// Examples: Storage gives true, Play false, Fishing true, Minigame and TextChat false.
		bool fxActive = (!inPlayState || state == PlayerInventory.State.Fishing) && state != PlayerInventory.State.Minigame && state != PlayerInventory.State.TextChat;
		depthOfField.active = fxActive;
		blackoutSubstrate.SetActive(fxActive);
	}

	void OnInputHold(float f)
	{
		holdProgressBar.fillAmount = f;
	}

	void OnInteractive(Interactive interactive, bool active)
	{
		// Subscribing on activation keeps the prompt current while the target changes, and the
		// matching false call unsubscribes; a second true for the same target without a false
		// would add the handler twice.
		if (active)
		{
			interactiveDescrRoot.gameObject.SetActive(true);

			SetFields(interactive);
			interactive.onInteractiveChanged += OnInteractiveChanged;
		}
		else
		{
			interactiveDescrRoot.gameObject.SetActive(false);
			interactive.onInteractiveChanged -= OnInteractiveChanged;
		}
	}

	void OnInteractiveChanged(Interactive interactive)
	{
		if (_debugLog)
			Debug.Log("PlayerUI.OnInteractiveChanged");
		SetFields(interactive);
	}

	/// <summary>
	/// Fills the title and three action lines. Icons come from the gamepad constants or the
	/// keyboard atlas, where the bool argument selects the press or hold variant, so remove uses
	/// the hold variant of its key. Each line is shown only when the interactive reports that
	/// action as available.
	/// </summary>
	void SetFields(Interactive interactive)
	{
		SetTitleText(interactive.ObjectTitle);

		bool gamepad = PlayerInput.Instance.isGamepadActive;

		int pressSpriteIndex;
		if (gamepad)
			pressSpriteIndex = GP_ICON_PRESS_COLORED_INDEX;
		else
			pressSpriteIndex = GameMenu.Instance.GetKeyAtlasIndex(AppSettings.Key.use, false);

		int holdSpriteIndex;
		if (gamepad)
			holdSpriteIndex = GP_ICON_HOLD_INDEX;
		else
			holdSpriteIndex = GameMenu.Instance.GetKeyAtlasIndex(AppSettings.Key.use, true);

		SetActionText(interactive.PressDescr, "InteractiveMainPressText", interactivePressText, pressSpriteIndex);
		SetActionText(interactive.HoldDescr, "InteractiveMainHoldText", interactiveHoldText, holdSpriteIndex);
		SetActionText(interactive.RemoveDescr, "InteractiveMainRemoveText", interactiveRemoveText, gamepad ? GP_ICON_REMOVE_INDEX : GameMenu.Instance.GetKeyAtlasIndex(AppSettings.Key.remove, true));

		interactivePressText.gameObject.SetActive(interactive.IsPressAvailable);
		interactiveHoldText.gameObject.SetActive(interactive.IsHoldAvailable);
		interactiveRemoveText.gameObject.SetActive(interactive.IsRemoveAvailable);
	}

	/// <summary>
	/// Looks the description up in the Interactive table, falls back to the raw text when the
	/// lookup returns empty, and prefixes a sprite tag: index 228 with "Open" gives &lt;sprite
	/// index="228"&gt; - Open.
	/// </summary>
	void SetActionText(string actionDescr, string actionKey, TextMeshProUGUI textComponent, int spriteIndex)
	{
		LocalizedString localizedString = new LocalizedString("Interactive", actionDescr);
		string resultString = localizedString.GetLocalizedString();
		
		string resultingString = resultString != "" ? resultString : actionDescr;

		textComponent.text = string.Format("<sprite index=\"{0}\"> - {1}", spriteIndex, resultingString);
	}

	/// <summary>
	/// Same empty-result fallback as SetActionText, without a sprite prefix.
	/// </summary>
	void SetTitleText(string title)
	{
		LocalizedString localizedString = new LocalizedString("Interactive", title);
		
		if (localizedString.GetLocalizedString() != "")
			interactiveTitleText.text = localizedString.GetLocalizedString();
		else
			interactiveTitleText.text = title;
	}

	/// <summary>
	/// Tooltip for an owned item, with sell price. In the shop the action row says Sell unless
	/// playerCantSell is set; outside the shop it shows the item's use description if there is one.
	/// In every other case the row is hidden, so the shop never shows a use description.
	/// </summary>
	public void OnItemMouseOver(Item item, ItemData itemData, Vector3 pos)
	{
		if (_debugLog)
			Debug.Log(string.Format("PlayerUI.OnItemMouseOver {0}, {1}, {2}", item, itemData, pos));

		itemDescrPriceRT.gameObject.SetActive(true);
		itemDescrActionRT.gameObject.SetActive(true);
		
		itemDescrNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData",itemData.name);
		itemDescrPriceText.text = ItemManager.Instance.GetItemSellPrice(item, itemData).ToString();
		itemDescrRT.position = pos;

		bool isShop = PlayerInventory.Instance.state == PlayerInventory.State.Shop;
		if (isShop && !itemData.playerCantSell)
		{
			LocalizedString localizedString = new LocalizedString("UI", "ItemActionSell");
			itemDescrActionText.text = localizedString.GetLocalizedString();
		}
		else if (!isShop && itemData.useDescription != "")
		{
			LocalizedString localizedString = new LocalizedString("UI", itemData.useDescription);
			itemDescrActionText.text = localizedString.GetLocalizedString();
		}
		else
			itemDescrActionRT.gameObject.SetActive(false);

		LocalizedString localizedStrin = new LocalizedString("ItemData", itemData.itemDescription);
		itemDescrText.text = localizedStrin.GetLocalizedString();

		// Shown only after every field is filled.
		itemDescrRT.gameObject.SetActive(true);

	}

	/// <summary>
	/// Overload for an item the player does not own: the price row is hidden and there is no shop
	/// check, only the optional use description.
	/// </summary>
	public void OnItemMouseOver(ItemData itemData, Vector3 pos)
	{
		itemDescrPriceRT.gameObject.SetActive(false);
			
		itemDescrNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
		itemDescrRT.position = pos;
		LocalizedString localizedStrin = new LocalizedString("ItemData", itemData.itemDescription);
		itemDescrText.text = localizedStrin.GetLocalizedString();

		if (itemData.useDescription != "")
		{
			LocalizedString localizedString = new LocalizedString("UI", itemData.useDescription);
			itemDescrActionText.text = localizedString.GetLocalizedString();
			itemDescrActionRT.gameObject.SetActive(true);
		}
		else
			itemDescrActionRT.gameObject.SetActive(false);
		

		itemDescrRT.gameObject.SetActive(true);
	}

	public void OnItemMouseOut()
	{
		itemDescrRT.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reuses the first free pooled row. Reparenting with worldPositionStays false keeps its local
	/// layout, and SetAsLastSibling puts it at the end of the list. When no row is free, a new one
	/// is instantiated under the parent and added to the pool.
	/// </summary>
	public ListElement SpawnListElement(Transform parent)
	{
		foreach (ListElement element in listElementPool)
		{
			if (!element.gameObject.activeSelf && !element.active)
			{
				element.gameObject.SetActive(true);
				element.active = true;
				element.transform.SetParent(parent, false);
				element.transform.SetAsLastSibling();
				return element;
			}
		}

		ListElement newele = Instantiate(listElement, parent, false);
		listElementPool.Add(newele);

		return newele;
	}

	/// <summary>
	/// Callbacks are cleared so a reused row cannot fire a previous owner's handlers.
	/// </summary>
	public void DespawnListElement(ListElement le)
	{
		le.active = false;
		le.RemoveSelectCallback();
		le.RemoveUseCallback();
		le.gameObject.SetActive(false);
	}

	/// <summary>
	/// A true argument means gamepad input: gamepad hints are shown and keyboard/mouse hints
	/// hidden.
	/// </summary>
	void OnGamepadActive(bool v)
	{
		foreach (GameObject hintKM in hintsKM)
		{
			hintKM.SetActive(!v);
		}
		foreach (GameObject hintGP in hintsGP)
		{
			hintGP.SetActive(v);
		}
	}

	/// <summary>
	/// Dialog lines share the held-item label. Non-empty text is localized from QuestDialogues,
	/// falling back to the raw key, and tinted. Empty text restores the held item's name in white,
	/// or clears and hides the label.
	/// </summary>
	void OnDialog(string text, Color color)
	{
		if (text != "")
		{
			LocalizedString localizedString = new LocalizedString("QuestDialogues", text);
			string resultString = localizedString.GetLocalizedString();
			selectedItemNameText.text = resultString == "" ? text : resultString;
			selectedItemNameText.color = color;
			selectedItemNameText.gameObject.SetActive(true);
		}
		else
		{
			if (PlayerInventory.Instance.selectedItem.id > 0)
			{
				selectedItemNameText.color = Color.white;
				
				ItemData itemData;
				if (ItemManager.Instance.GetItemData(PlayerInventory.Instance.selectedItem.dataId, out itemData))
				{
					selectedItemNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
					selectedItemNameText.gameObject.SetActive(true);
				}
				else
					Debug.Log(string.Format("PlayerUI.OnDialog no itemData with id={0}", PlayerInventory.Instance.selectedItem.dataId));
			}
			else
			{
				selectedItemNameText.color = Color.white;
				selectedItemNameText.text = "";
				selectedItemNameText.gameObject.SetActive(false);
				// This check reads selectedItemId, while the branch above reads selectedItem.id.
				if (PlayerInventory.Instance.selectedItemId > 0)
					OnSelectedHandItemData(PlayerInventory.Instance.selectedItemDataId);
			}
		}
	}

	/// <summary>
	/// The duration is read from EffectsController, not from the event, so any list change redraws
	/// the icon from current state. Each effect type that can appear needs a matching entry in
	/// effectsUI.
	/// </summary>
	void OnEffect(NetworkListEvent<NetworkEffect> changeEvent)
	{
		EffectUI tempEffect = effectsUI.Find(x => x.effectIcon.Type == changeEvent.Value.type);

		UpdateEffectIcon(EffectsController.Instance.GetEffectDuration(changeEvent.Value.type), tempEffect);
	}

	/// <summary>
	/// A positive duration shows whole seconds, so 4.7 displays as 4. The overlay fades in from 0
	/// to 1 over 0.3 s only when the icon first appears. Once the duration is zero or less, the
	/// icon hides and the overlay fades out, then deactivates in OnComplete. SetLink kills each
	/// tween if the overlay's GameObject is destroyed.
	/// </summary>
	void UpdateEffectIcon(float newDuration, EffectUI effectUI)
	{
		if (newDuration > 0)
		{
			effectUI.effectIcon.Set((int)newDuration);
			if (!effectUI.effectIcon.gameObject.activeSelf)
			{
				effectUI.effectIcon.gameObject.SetActive(true);
				if (effectUI.effectScreenSpace != null)
				{
					effectUI.effectScreenSpace.DOFade(1, 0.3f).From(0f).SetLink(effectUI.effectScreenSpace.gameObject);
					effectUI.effectScreenSpace.gameObject.SetActive(true);
				}
			}
		}
		else if (newDuration <= 0 && effectUI.effectIcon.gameObject.activeSelf)
		{
			effectUI.effectIcon.gameObject.SetActive(false);
			if (effectUI.effectScreenSpace != null)
			{
				effectUI.effectScreenSpace.DOFade(0,0.3f).SetLink(effectUI.effectScreenSpace.gameObject).OnComplete(()=>
				{
					effectUI.effectScreenSpace.gameObject.SetActive(false);
				});
			}
		}
	}

	void OnMoneyChanged(ulong previousvalue, ulong newvalue)
	{
		moneyText.text = newvalue.ToString();
	}

	void OnHpChanged(short p, short n)
	{
		hpText.text = n.ToString();
	}

	//check if input available for clicking ui element
	public bool CanClick()
	{
		// Example: if the last accepted click was at 10.0, a call at 10.1 returns false, and one
		// at 10.2 returns true and records 10.2.
		if (Time.time - _clickLastTime > _clickWait)
		{
			_clickLastTime = Time.time;
			return true;
		}
		return false;
	}

	/////////////////////////////////////////////////////////////////////////

	public bool hasNewRecipes = false;
	public bool hasNewQuests = false;
	/// <summary>
	/// CheckNew compares against the last-seen records kept on these panels.
	/// </summary>
	public RecipeAdvUI RecipeAdvUI;
	public QuestUI QuestUI;
	public InfoUI InfoUI;

	public JukeboxUI jukeboxUI;

	/// <summary>
	/// Shown when either hasNewQuests or hasNewRecipes is true.
	/// </summary>
	[SerializeField] GameObject _newSignInfo;

	[SerializeField] GameObject _iconSoundOn, _iconSoundOff;

	[SerializeField] GameObject _furnitureToolTipsRT;

	/// <summary>
	/// A recipe counts as new if it is listed, open and not in recipesLastSeen. A quest counts as
	/// new if it was never seen or its task order has changed: quest 5 last seen at order 1, now at
	/// order 2, counts as new. Each loop stops at the first hit.
	/// </summary>
	void CheckNew()
	{
		hasNewRecipes = false;
		foreach (var recipeData in RecipeManager.Instance.recipeDataHub.recipeData)
		{
			if (!recipeData.showInRecipes) continue;
			if (!RecipeManager.Instance.IsRecipeOpen(recipeData.id)) continue;
			if (this.RecipeAdvUI.recipesLastSeen.Contains(recipeData.id)) continue;
			hasNewRecipes = true;
			break;
		}

		hasNewQuests = false;
		foreach (ushort id in QuestManager.Instance.activeQuests)
		{
			byte order = QuestManager.Instance.GetQuestTaskOrder(id);
			if (!this.QuestUI.questOrderLastSeen.ContainsKey(id)) 
			{
				hasNewQuests = true;
				break;
			}
			
			if (this.QuestUI.questOrderLastSeen[id] != order) 
			{
				hasNewQuests = true;
				break;
			}
		}

		// if no active quests then it's not a new one.
		if (QuestManager.Instance.activeQuests.Count == 0) 
		{
			// An empty active-quest list also gives false from the loop, so this only restates
			// that result.
			hasNewQuests = false;
		}
	}

	/// <summary>
	/// Applies the flags from the last CheckNew without recomputing them.
	/// </summary>
	public void RecheckNewInfo()
	{
		_newSignInfo.SetActive(hasNewQuests || hasNewRecipes);
	}

	

	void OnGameEvent(GameEvent e, uint obj, int value)
	{
		// && binds tighter than ||, so this matches TavernStatus with obj 1, QuestStart with value
		// 0, or any RecipeCollected.
		if (e == GameEvent.TavernStatus && obj == 1 || ( e == GameEvent.QuestStart && value == 0 ||e == GameEvent.RecipeCollected )) 
		{	
			CheckNew();
			_newSignInfo.SetActive(hasNewQuests || hasNewRecipes);
		}
	}

	/// <summary>
	/// Only acts in push-to-talk voice chat; muting hides the sound-on icon.
	/// </summary>
	void OnVoiceChatMute(bool v)
	{
		if (PlayerNet.Instance.playerSound.useVoiceChat && PlayerNet.Instance.playerSound.usePushToTalk)
			_iconSoundOn.SetActive(!v);
	}
}

/// <summary>
/// Pairs an effect's icon with an optional full-screen overlay image, which may be null.
/// </summary>
[Serializable]
public class EffectUI
{
	public EffectIconUI effectIcon;
	public Image effectScreenSpace;
}

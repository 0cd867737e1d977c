/*
 * Runs the local player's side of play each frame: it reads input, tracks which panel or mode is
 * open, manages the ten hotbar slots and their first-person models, and drives looking at, using
 * and removing interactives. Update raycasts from the screen centre to find an Interactive, then
 * runs the press and hold timers for use and remove, which fire events on the target and progress
 * values through onHold. Inventory container callbacks rebuild the model for a slot whenever its
 * item appears, changes or leaves. Every state change goes through SetState, which lets OnState
 * freeze movement, hide tools or play menu sounds. Start reads inventory, so that container must
 * already be set when Start runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using IngameDebugConsole;
using Steamworks.Ugc;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Serialization;

public class PlayerInventory : MonoBehaviour
{
    /// <summary>
    /// Values are grouped with gaps between groups. Update ignores all input in Menu, Dead, Fishing
    /// and TextChat, and Minigame only listens for its cancel keys.
    /// </summary>
    public enum State : byte
    {
        //Gameplay
        Play = 0,
        Wait = 1,
        
        Inventory = 2,
        Recipes = 3,
        Quests = 4,
        Status = 5,

        //Containers
        Storage = 10,
        Craft = 11,
        Cook = 12,
        FoodMenu = 13,
        QuestBoard = 14,
        Shop = 15,
        Jukebox = 16,
        Lab = 17,
        
        //Watcher
        Menu = 20,
        Settings = 21,
        
        //Minigames
        Minigame = 25,
        
        //Fishing
        Fishing = 30,
        
        //Text Chat
        TextChat = 90,
        
        //Death
        Dead = 100,
    }
    /// <summary>
    /// Set in OnEnable. A second enabled copy logs an error and leaves the first one as Instance.
    /// </summary>
    public static PlayerInventory Instance;

    private bool _debugLog = false;

    //INVENTORY
    public ContainerNet inventory;
    public ContainerNet extContainer;
    /// <summary>
    /// One entry per hotbar slot 0-9, holding the first-person model for a Tool, Furniture or Decor
    /// item in that slot. Other item types and empty slots leave the entry null.
    /// </summary>
    private GameObject[] _invNumsGo; // dynamic 

    //ITEMS
    [SerializeField]
    private Transform fpHands;
    [SerializeField]
    private Transform fpHandItem;
    /// <summary>
    /// The selected item and its ids are refreshed by slot changes, inventory callbacks and
    /// LookForInteractibles, and are passed to every Interactive event.
    /// </summary>
    public Item selectedItem;
    public uint selectedItemId;
    public uint selectedItemDataId;
    /// <summary>
    /// Receives the data id of the item now in hand, or 0 when the selected slot becomes empty.
    /// </summary>
    public Action<uint> onSelectedHandItemData;

    //Devices List
    public CraftingDevice craftingDevice;
    public CookingDevice cookingDevice;
    public LabDevice labDevice;
    public Jukebox jukebox;
    
    //SELECT SLOT
    public byte selectedSlot;
    public Action<byte, byte> onSelectedSlotChanged;
    
    //INTERACT
    private float interactiveHitDist = 2f;
    public LayerMask interactibleLM;
    public RaycastHit interactiveHit;
    /// <summary>
    /// True while the last raycast hit something on interactibleLM. The hit object may have no
    /// Interactive component, in which case interactive is null.
    /// </summary>
    public bool interactiveInSight;
    public bool interactiveInSightPrv;
    public Action<Interactive, bool> onInteractive;
    /// <summary>
    /// Instance id of the last hit transform. It is reset to 0 when the ray misses, so the next hit
    /// is always treated as a new target.
    /// </summary>
    private int interactiveId;
    public Interactive interactive;
    /// <summary>
    /// InteractiveInSight runs only when the target's layer flags include this value.
    /// </summary>
    public Interactive.Layer useableLM;
    public QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Ignore;
    //USE HOLD
    private bool useHoldExecuted = false;
    private bool useHoldStarted = false;
    private float useHoldTime = 0;
    private float useHoldTimeMin = 0.25f;
    private float useHoldTimeMaxDefault = 2f;
    private float useHoldTimeMax = 2f;
    /// <summary>
    /// Reports hold progress as time held divided by the maximum, and 0 to clear it. For example, a
    /// 1.5 s hold held for 0.75 s reports 0.5.
    /// </summary>
    public Action<float> onHold;
    //INTERACT
    public Action<Interactive.Event, uint> onInteract;
    //REMOVE HOLD
    private bool removeHoldExecuted = false;
    private bool removeHoldStarted = false;
    private float removeHoldTime = 0;
    private float removeHoldTimeMin = 0.25f;
    private float removeHoldTimeMaxDefault = 2f;
    private float removeHoldTimeMax = 2f;

    //MINIGAMES
    private Action _mgCancelCallback;

    //GAME STATE
    public State state { get; private set; }
    private State _prvGameState;
    public Action<State> onState;

    //DIALOGUE
    public Action<string, Color> onDialog;
    private Coroutine dialogCoroutine = null;
    public bool inDialog;
    

    public PlayerNet playerNet;
    public int lastFishingDifficulty;

    /// <summary>
    /// OnState runs even when s equals the current state, so onState listeners see repeated sets
    /// too.
    /// </summary>
    public void SetState(State s)
    {
        _prvGameState = state;
        state = s;
        OnState(_prvGameState, state);
    }

    /// <summary>
    /// Entering Dead hides the selected slot's model, and leaving Dead shows it again and unfreezes
    /// movement. Entering Minigame freezes movement and hides the hands, and leaving it undoes
    /// both. Menu sounds play only between Play or Dead and Menu, so for example going from
    /// Inventory to Menu plays nothing.
    /// </summary>
    private void OnState(State prv, State s)
    {
        onState?.Invoke(state);

        if (s == State.Dead) // Player dies
        {
            if (_invNumsGo[selectedSlot] != null)
            {
                _invNumsGo[selectedSlot].SetActive(false);
            }
        }
        else if (prv == State.Dead) // Player Revives
        {
            if (_invNumsGo[selectedSlot] != null)
            {
                _invNumsGo[selectedSlot].SetActive(true);
            }
            PlayerMovement.Instance.FreezePosition(false);
        }

        if (s == State.Minigame)
        {
            PlayerMovement.Instance.FreezePosition(true);
            SetToolsVisibility(false);
        } 
        else if (prv == State.Minigame)
        {
            PlayerMovement.Instance.FreezePosition(false);
            SetToolsVisibility(true);
        }

        // Menu toggles
        if (prv == State.Play || prv == State.Dead)
        {
            if (s == State.Menu)
            {
                SoundManager.Instance.Play(SoundEvent.MenuOpen);
            }
        }
        else if (prv == State.Menu)
        {
            if (s == State.Play || s == State.Dead)
            {
                SoundManager.Instance.Play(SoundEvent.MenuClose);
            }
        }
    }
    
    
    void Awake()
    {
        // Logging is on unless logNothing is set, and then only if logAll or the playerInventory
        // flag is set.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.playerInventory);
    }

    void OnEnable()
    {
        if (Instance != null)
        {
            Debug.LogError("PlayerInventory");
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
        if(_debugLog) Debug.Log("PlayerInventory.OnEnable");

        // Ten entries, one per hotbar slot 0-9, matching the order < 10 checks in the inventory
        // callbacks.
        _invNumsGo = new GameObject[0xA];
    }

    void Start()
    {
        // Builds models for items already in the container. The onAdd subscription made in
        // SetInventory only reports items added later.
        foreach (var invItem in inventory.items)
        {
            OnInventoryAdd(invItem.order);
        }
    }

    void Update()
    {
        // Movement is recomputed every frame and allowed only in Play. UseChecks and RemoveChecks
        // may set it back to false later in the same frame while a hold is active.
        PlayerMovement.Instance.canMove = state == State.Play;
        
        // This early return also skips cheats, and it applies while the debug console window is
        // open.
        if (state is State.Menu or State.Dead or State.Fishing or State.TextChat || IngameDebugConsole.DebugLogManager.Instance.IsLogWindowVisible)
        {
            return;
        }

        CheatsInputRead();

        // ---------------------------------------------------------------> STATES

        if (state == State.Minigame)
        {
            // Right mouse, Escape or the inventory key cancels the minigame. The callback runs
            // before the state returns to Play, and the return stops any other input this frame.
            if (Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Escape) || PlayerInput.Instance.GetInventoryInputDown())
            {
                _mgCancelCallback?.Invoke();
                SetState(State.Play);
            }

            return;
        }

        //OPEN CHAT
        if (state == State.Play)
        {
            // Returning right away keeps the Enter press from also triggering the input handling
            // below.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SetState(State.TextChat);
                return;
            }
        }
        
        // ---------------------------------------------------------------> INTERACTIVES

        LookForInteractibles();
        // Use and remove handling runs only for a target that is in sight and on a usable layer.
        if (interactiveInSight && interactive.layer.HasFlag(useableLM))
        {
            InteractiveInSight();
        }

        // ---------------------------------------------------------------> INVENTORY

        //sel slot
        int slotDirection = PlayerInput.Instance.GetSwitchSlotInput();
        // Wraps around both ends. For example, slot 9 moved by +1 becomes 0, and slot 0 moved by
        // -1 becomes 9.
        if (slotDirection != 0)
        {
            byte prv = selectedSlot;

            int newSlot = selectedSlot + slotDirection;
            if(newSlot > 9)
                newSlot = 0;
            else if(newSlot < 0)
                newSlot = 9;
            selectedSlot = (byte)newSlot;

            OnSelectedSlotChanged(prv, selectedSlot);
        }

        byte selectByNum = PlayerInput.Instance.GetSelectSlotInput(); // 0 - no input, 1-9/0 - slots 1-0
        bool usedAuto = false;
        // With auto-use turned on, a number key whose slot holds an isInvUseable item uses that
        // item directly and does not select the slot. Key 1 maps to slot 0.
        if (AppSettingsManager.Instance.appSettings.input.autoSlotItemUse)
        {
            byte autoSlotTemp = (byte)(selectByNum - 1);
            Item autoItemTemp = inventory.GetItemByPlace(autoSlotTemp);
            if (autoItemTemp.id > 0 && ItemManager.Instance.GetItemData(autoItemTemp.dataId, out var autoItemDataTemp) && autoItemDataTemp.isInvUseable)
            {
                ItemManager.Instance.OnItemUse(autoItemTemp.id, autoItemDataTemp);
                usedAuto = true;
            }
        }
        // Selects the slot only if nothing was auto-used and the key points to a slot other than
        // the current one. For example, key 3 from slot 0 selects slot 2.
        if (!usedAuto && selectByNum > 0 && ( selectByNum - 1) != selectedSlot)
        {
            byte prv = selectedSlot;
            selectedSlot = (byte)(selectByNum-1);
            
            OnSelectedSlotChanged(prv, selectedSlot);
        }

        //USE ITEM IN HAND
        if (state == State.Play && selectedItemId > 0 && PlayerInput.Instance.GetFireInputDown())
        {
            if (ItemManager.Instance.GetItemData(selectedItem.dataId, out var itemData))
            {
                ItemManager.Instance.OnItemUse(selectedItem.id, itemData);
            }
            else
            {
                Debug.Log(String.Format("PlayerInventory.Update no itemData with id={0}", selectedItem.dataId));
            }
        }

        //ITEM DROP
        if(PlayerInput.Instance.GetDropInputDown())
        {
            // An item is dropped only if it has a nonzero id, data id and amount and is not
            // flagged playerCantDrop. This check is not limited to Play.
            Item dropItem = inventory.GetItemByPlace(selectedSlot);
            if (dropItem.id > 0 && dropItem.dataId > 0 && dropItem.amount > 0)
            {
                if (ItemManager.Instance.GetItemData(dropItem.dataId, out var itemData))
                {
                    if (!itemData.playerCantDrop)
                    {
                        ContainerManager.Instance.OnItemDrop(dropItem.id, GetDropPos(), transform.rotation);
                    }
                }
                else
                {
                    Debug.Log(String.Format("PlayerInventory.Update no itemData with id={0}", dropItem.dataId));
                }
            }
        }

        //OPEN INVENTORY
        if (PlayerInput.Instance.GetInventoryInputDown())
        {
            // From any state other than Play, such as Storage or Craft, the inventory key returns
            // to Play. From Play it opens Inventory.
            SetState(state == State.Play ? State.Inventory : State.Play);
        }

        // OTHER
        if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.recipes))
        {
            // Each panel key toggles between its panel and Play. Pressing it while another panel
            // is open switches straight to its own panel.
            SetState(state == State.Recipes ? State.Play : State.Recipes);
        }
        if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.quests))
        {
            SetState(state == State.Quests ? State.Play : State.Quests);
        }
        if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.status))
        {
            SetState(state == State.Status ? State.Play : State.Status);
        }
    }

    /// <summary>
    /// Casts a ray through the centre of the viewport, up to interactiveHitDist (2) units. It sends
    /// LookOver and LookOut events only when the target changes, and resets both hold timers when
    /// the view leaves a target.
    /// </summary>
    private void LookForInteractibles()
    {
        Ray interactiveRay = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f);

        if (Physics.Raycast(interactiveRay, out interactiveHit, interactiveHitDist, interactibleLM, queryTriggerInteraction))
        {
            // Only a different transform counts as a new target. It refreshes the selected item,
            // sends LookOut to the old target and LookOver to the new one.
            int newInteractiveId = interactiveHit.transform.GetInstanceID();
            if (newInteractiveId != interactiveId)
            {
                selectedItem = inventory.GetItemByPlace(selectedSlot);
                selectedItemId = selectedItem.id;
                
                if (interactiveInSight)
                {
                    interactive?.Interact(Interactive.Event.LookOut, selectedItem.dataId, selectedItemId);
                    onInteractive?.Invoke(interactive, false);
                }

                interactiveId = newInteractiveId;
                // GetComponent can return null. The ?. calls then skip the event, but
                // onInteractive is still invoked with null.
                interactive = interactiveHit.transform.GetComponent<Interactive>();
                
                interactive?.Interact(Interactive.Event.LookOver, selectedItem.dataId, selectedItemId);
                onInteractive?.Invoke(interactive, true);
            }
            interactiveInSight = true;
        }
        else
        {
            // Losing sight cancels any hold that passed its minimum time, restores movement and
            // clears the progress display with onHold(0).
            if (interactiveInSight)
            {
                selectedItem = inventory.GetItemByPlace(selectedSlot);
                selectedItemId = selectedItem.id;
                
                interactive?.Interact(Interactive.Event.LookOut, selectedItem.dataId, selectedItemId);
                onInteractive?.Invoke(interactive, false);

                interactiveInSight = false;
                interactiveId = 0;

                // reset use hold events
                useHoldExecuted = false;
                PlayerMovement.Instance.canMove = true;
                if (useHoldTime > useHoldTimeMin) interactive?.Interact(Interactive.Event.UseHoldCancel, selectedItem.dataId, selectedItemId);
                useHoldTime = 0;
                useHoldStarted = false;
                // reset remove hold events
                removeHoldExecuted = false;
                if (removeHoldTime > removeHoldTimeMin) interactive?.Interact(Interactive.Event.RemoveHoldCancel, selectedItem.dataId, selectedItemId);
                removeHoldTime = 0;
                removeHoldStarted = false;
                onHold?.Invoke(0);
            }
        }
    }

    /// <summary>
    /// Use is handled before remove, and RemoveChecks returns early while use is held. The Home,
    /// End and Delete keys act on Furniture found in the target's parents, only in debug builds,
    /// and End and Delete only on the host.
    /// </summary>
    private void InteractiveInSight()
    {
        
        UseChecks();
        RemoveChecks();

        if (!Master.Instance.isDebug)
        {
            return;
        }
        
        // DEBUG
        if (Input.GetKeyDown(KeyCode.Home) && Utils.TryGetComponentInParent(interactive, out Furniture interactiveFurniture))
        {
            interactiveFurniture.LogFurniture();
        }
        if (NetworkManager.Singleton.IsHost)
        {
            //Reset Position
            if (Input.GetKeyDown(KeyCode.End) && Utils.TryGetComponentInParent(interactive, out Furniture interactiveFurnitureReset))
            {
                interactiveFurnitureReset.ResetFurniture();
            }
            //Delete (DEBUG ONLY)
            if (Input.GetKeyDown(KeyCode.Delete) && Utils.TryGetComponentInParent(interactive, out Furniture interactiveFurnitureDelete))
            {
                interactiveFurnitureDelete.Break();
            }
        }
        
    }

    /// <summary>
    /// A release with no completed hold on a press-available target fires UseUp as a tap. A press
    /// picks the hold length and fires UseDown. While the input is held, time builds up,
    /// UseHoldBegin fires once after 0.25 s unless remove is also held, and UseHold fires once past
    /// the maximum. For example, with holdTime 1.5, UseHold fires after about 1.5 s.
    /// </summary>
    private void UseChecks()
    {
        if (PlayerInput.Instance.GetUseInputUp())
        {
            if(_debugLog) Debug.Log(String.Format("PlayerInventory.UseChecks UP {0}", useHoldExecuted));

            if (!useHoldExecuted && interactive.IsPressAvailable)
            {
                interactive?.Interact(Interactive.Event.UseUp, selectedItem.dataId, selectedItemId);
                onInteract?.Invoke(Interactive.Event.UseUp, selectedItemId);
            }
            else
            {
                useHoldExecuted = false;
                PlayerMovement.Instance.canMove = true;
                if (useHoldTime > useHoldTimeMin) interactive?.Interact(Interactive.Event.UseHoldCancel, selectedItem.dataId, selectedItemId);
                useHoldTime = 0;
                onHold?.Invoke(0);
                useHoldStarted = false;
            }
        }

        if (PlayerInput.Instance.GetUseInputDown())
        {
            // A target's holdTime is used only if hold is available and the value is positive.
            // Otherwise the hold lasts the 2 s default.
            useHoldTimeMax = interactive.IsHoldAvailable && interactive.holdTime > 0 ? interactive.holdTime : useHoldTimeMaxDefault;

            if (interactive.IsPressAvailable)
            {
                if(_debugLog) Debug.Log(String.Format("PlayerInventory.UseChecks DOWN {0}", useHoldExecuted));

                interactive?.Interact(Interactive.Event.UseDown, selectedItem.dataId, selectedItemId);
                onInteract?.Invoke(Interactive.Event.UseDown, selectedItemId);
            }
        }

        if (interactive.IsHoldAvailable && !useHoldExecuted)
        {
            if (PlayerInput.Instance.GetUseInput())
            {
                useHoldTime += Time.deltaTime;
                if (useHoldTime > useHoldTimeMin && !PlayerInput.Instance.GetRemoveInput())
                {
                    PlayerMovement.Instance.canMove = false;
                    
                    onHold?.Invoke(useHoldTime / useHoldTimeMax);
                    if (!useHoldStarted) 
                    {
                        interactive?.Interact(Interactive.Event.UseHoldBegin, selectedItem.dataId, selectedItemId);
                        useHoldStarted = true;
                    }
                }

                if (useHoldTime > useHoldTimeMax)
                {
                    useHoldExecuted = true;
                    PlayerMovement.Instance.canMove = true;
                    interactive?.Interact(Interactive.Event.UseHold, selectedItem.dataId, selectedItemId);
                    onInteract?.Invoke(Interactive.Event.UseHold, selectedItemId);
                    onHold?.Invoke(0);
                    useHoldStarted = false;
                }
            }
        }
        
        // Runs after the blocks above, so a new press always restarts the timer from 0 and any
        // release clears the hold state and progress.
        if (interactive.IsHoldAvailable)
        {
            if(PlayerInput.Instance.GetUseInputUp() || PlayerInput.Instance.GetUseInputDown())
            {
                useHoldExecuted = false;
                PlayerMovement.Instance.canMove = true;
                if (useHoldTime > useHoldTimeMin) interactive?.Interact(Interactive.Event.UseHoldCancel, selectedItem.dataId, selectedItemId);
                useHoldTime = 0;
                onHold?.Invoke(0);
                useHoldStarted = false;
            }
        }
    }
    /// <summary>
    /// Works like UseChecks for the remove input, but it has no tap event and only hold events
    /// fire. It does nothing while use is held.
    /// </summary>
    private void RemoveChecks()
    {

        if (PlayerInput.Instance.GetUseInput())
        {
            return;
        }

        if (PlayerInput.Instance.GetRemoveInputUp())
        {
            if(_debugLog) Debug.Log(String.Format("PlayerInventory.RemoveChecks UP {0}", removeHoldExecuted));
            if (removeHoldExecuted)
            {
                removeHoldExecuted = false;
                PlayerMovement.Instance.canMove = true;
                if (removeHoldTime > removeHoldTimeMin) interactive?.Interact(Interactive.Event.RemoveHoldCancel, selectedItem.dataId, selectedItemId);
                removeHoldTime = 0;
                onHold?.Invoke(0);
                removeHoldStarted = false;
            }
        }

        if (interactive.IsRemoveAvailable && PlayerInput.Instance.GetRemoveInputDown())
        {
            // A target's removeHoldTime is used only if it exceeds 0.25 s. For example, a value of
            // 0.2 falls back to the 2 s default.
            removeHoldTimeMax = interactive.removeHoldTime > removeHoldTimeMin ? interactive.removeHoldTime : removeHoldTimeMaxDefault;
        }

        if (interactive.IsRemoveAvailable && !removeHoldExecuted)
        {
            if (PlayerInput.Instance.GetRemoveInput())
            {
                removeHoldTime += Time.deltaTime;
                if (removeHoldTime > removeHoldTimeMin && !PlayerInput.Instance.GetUseInput())
                {
                    PlayerMovement.Instance.canMove = false;
                    
                    onHold?.Invoke(removeHoldTime / removeHoldTimeMax);
                    if (!removeHoldStarted) 
                    {
                        interactive?.Interact(Interactive.Event.RemoveHoldBegin, selectedItem.dataId, selectedItemId);
                        removeHoldStarted = true;
                    }
                }

                if (removeHoldTime > removeHoldTimeMax)
                {
                    removeHoldExecuted = true;
                    PlayerMovement.Instance.canMove = true;
                    interactive?.Interact(Interactive.Event.RemoveHold, selectedItem.dataId, selectedItemId);
                    onInteract?.Invoke(Interactive.Event.RemoveHold, selectedItemId);
                    onHold?.Invoke(0);
                    removeHoldStarted = false;
                }
            }
        }
        if (interactive.IsRemoveAvailable)
        {
            if(PlayerInput.Instance.GetRemoveInputUp() || PlayerInput.Instance.GetRemoveInputDown())
            {
                removeHoldExecuted = false;
                PlayerMovement.Instance.canMove = true;
                if (removeHoldTime > removeHoldTimeMin) interactive?.Interact(Interactive.Event.RemoveHoldCancel, selectedItem.dataId, selectedItemId);
                removeHoldTime = 0;
                onHold?.Invoke(0);
                removeHoldStarted = false;
            }
        }
    }

    /// <summary>
    /// The three handlers keep _invNumsGo and the selected item in sync with this container.
    /// </summary>
    public void SetInventory(ContainerNet cn)
    {
        inventory = cn;
        inventory.onAdd += OnInventoryAdd;
        inventory.onRemove += OnInventoryRemove;
        inventory.onChange += OnInventoryChange;
    }

    /// <summary>
    /// Opening a storage container is done by setting it and switching to Storage.
    /// </summary>
    public void SetExtContainer(ContainerNet cn)
    {
        extContainer = cn;
        SetState(State.Storage);
    }

    public uint GetInvItemAmount(ushort id)
    {
        return inventory.GetItemAmount(id);
    }

    

    /// <summary>
    /// Handles hotbar places (order below 10) that hold a nonzero item id. It replaces any existing
    /// model, updates the hand selection if this is the selected slot, and for Tool, Furniture or
    /// Decor creates a model under fpHands, active only when selected.
    /// </summary>
    private void OnInventoryAdd(ushort order)
    {
        Item orderItem = inventory.GetItemByPlace(order);

        if (orderItem.order < 10 && orderItem.id > 0)
        {
            if (_invNumsGo[order] != null)
            {
                Destroy(_invNumsGo[order]);
            }

            if(ItemManager.Instance.GetItemData(orderItem.dataId, out var itemData))
            {
                if (order == selectedSlot)
                {
                    selectedItem = orderItem;
                    selectedItemId = orderItem.id;
                    selectedItemDataId = orderItem.dataId;
                    onSelectedHandItemData?.Invoke(selectedItemDataId);
                }

                switch (itemData.type)
                {
                    case ItemData.Type.Tool:
                    case ItemData.Type.Furniture:
                    case ItemData.Type.Decor:
                        GameObject go = Instantiate(itemData.fpPrefab, fpHands.position, fpHands.rotation, fpHands);
                        go.SetActive(order == selectedSlot);
                        if (go.activeSelf)
                        {
                            // The newly shown model rotates in over 0.3 s, starting 89 degrees
                            // around X.
                            go.transform.DOLocalRotate(Vector3.zero, .3f).From(new Vector3(89, 0, 0));
                        }
                        _invNumsGo[order] = go;

                        // Furniture and Decor models carrying a FurnitureTool get the inventory
                        // item they represent.
                        if ((itemData.type == ItemData.Type.Furniture || itemData.type == ItemData.Type.Decor) && go.TryGetComponent(out FurnitureTool furnitureTool))
                        {
                            furnitureTool.item = orderItem;
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                Debug.Log(String.Format("PlayerInventory.OnInventoryAdd no itemData with id={0}", orderItem.dataId));
            }
        }
    }

    /// <summary>
    /// Destroys the slot's model. If this is the selected slot, it zeroes the held ids and tells
    /// listeners 0.
    /// </summary>
    private void OnInventoryRemove(ushort order)
    {
        if (order < 10)
        {
            if (_invNumsGo[order] != null)
            {
                Destroy(_invNumsGo[order]);
            }
            if (order == selectedSlot)
            {
                selectedItemId = 0;
                selectedItemDataId = 0;
                onSelectedHandItemData?.Invoke(selectedItemDataId);
            }
        }
    }

    /// <summary>
    /// An item id of 0 means the slot was emptied, and it is handled like a removal. Otherwise the
    /// model is rebuilt as in OnInventoryAdd, except the new model appears without the rotate-in
    /// tween.
    /// </summary>
    private void OnInventoryChange(ushort order)
    {
        Item orderItem = inventory.GetItemByPlace(order);
        if(_debugLog) Debug.Log(String.Format("PlayerInventory.OnInventoryChange {0}, {1}", order, orderItem));

        if (order < 10)
        {
            if (orderItem.id == 0)
            {
                if (_invNumsGo[order] != null)
                {
                    Destroy(_invNumsGo[order]);
                }
                if (order == selectedSlot)
                {
                    selectedItemId = 0;
                    selectedItemDataId = 0;
                    onSelectedHandItemData?.Invoke(selectedItemDataId);
                }

                return;
            }
            else
            {
                if (_invNumsGo[order] != null)
                {
                    Destroy(_invNumsGo[order]);
                }

                if(ItemManager.Instance.GetItemData(orderItem.dataId, out var itemData))
                {
                    if (order == selectedSlot)
                    {
                        selectedItem = orderItem;
                        selectedItemId = orderItem.id;
                        selectedItemDataId = orderItem.dataId;
                        onSelectedHandItemData?.Invoke(selectedItemDataId);
                    }
                    
                    switch (itemData.type)
                    {
                        case ItemData.Type.Tool:
                        case ItemData.Type.Furniture:
                        case ItemData.Type.Decor:
                        {
                            GameObject go = Instantiate(itemData.fpPrefab, fpHands.position, fpHands.rotation, fpHands);
                            go.transform.SetParent(fpHands);
                            go.SetActive(order == selectedSlot);
                            _invNumsGo[order] = go;

                            if ((itemData.type is ItemData.Type.Furniture or ItemData.Type.Decor) && go.TryGetComponent(out FurnitureTool furnitureTool))
                            {
                                furnitureTool.item = orderItem;
                            }
                            break;
                        }
                        default:
                            break;
                    }
                }
                else
                {
                    Debug.Log(String.Format("PlayerInventory.OnInventoryChange no itemData with id={0}", orderItem.dataId));
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when p equals n. Otherwise it loads the item at the new slot, hides the old
    /// slot's model, and shows the new one with the 0.3 s rotate-in. It then fires the hand-data
    /// event before the slot-change event.
    /// </summary>
    private void OnSelectedSlotChanged(byte p, byte n)
    {
        if (p == n)
        {
            return;
        }
        selectedItem = inventory.GetItemByPlace(n);
        selectedItemId = selectedItem.id;
        selectedItemDataId = selectedItem.dataId;
        
        if (_invNumsGo[p] != null)
        {
            _invNumsGo[p].SetActive(false);
        }
        if (_invNumsGo[n] != null)
        {
            _invNumsGo[n].transform.DOLocalRotate(Vector3.zero, .3f).From(new Vector3(89, 0, 0));
            _invNumsGo[n].SetActive(true);
        }
        
        onSelectedHandItemData?.Invoke(selectedItemDataId);
        onSelectedSlotChanged?.Invoke(p, n);
    }

    /// <summary>
    /// Each device setter stores the device and then opens the matching state, so state listeners
    /// can already read the device.
    /// </summary>
    public void SetCraftingDevice(CraftingDevice cd)
    {
        craftingDevice = cd;
        SetState(State.Craft);
    }

    /// <summary>
    /// Runs the craft on the stored device and closes the panel by returning to Play.
    /// </summary>
    public void Craft(RecipeData rd)
    {
        craftingDevice.Craft(rd);
        SetState(State.Play);
    }

    public void SetCookingDevice(CookingDevice cd)
    {
        cookingDevice = cd;
        SetState(State.Cook);
    }
    
    public void SetLabDevice(LabDevice ld)
    {
        labDevice = ld;
        SetState(State.Lab);
    }

    /// <summary>
    /// Camera position plus half a unit along this object's forward, not the camera's, so the drop
    /// height follows the camera but the direction ignores camera pitch.
    /// </summary>
    public Vector3 GetDropPos()
    {
        return PlayerCamera.Instance.transform.position + transform.forward * 0.5f;
    }

    /// <summary>
    /// Setting the state first lets OnState freeze movement and hide tools before the cancel
    /// callback is stored.
    /// </summary>
    public void SetMinigame(Action cancelCallback)
    {
        SetState(State.Minigame);
        _mgCancelCallback = cancelCallback;
    }

    /// <summary>
    /// A line that is still showing has its coroutine stopped, so its delayed clear cannot blank
    /// the new line. For example, a 3 s line replaced after 1 s gives the new line its full time.
    /// Color.clear is shown as white, and empty text clears the line right away.
    /// </summary>
    public void SetDialogLine(string text, float time, Color color)
    {
        if (inDialog)
        {
            StopCoroutine(dialogCoroutine);
        }

        if (color == Color.clear)
        {
            color = Color.white;
        }
        
        inDialog = false;
        if (text != "")
        {
            dialogCoroutine = StartCoroutine(SetDialogLineC(text, time, color));
        }
        else
        {
            onDialog?.Invoke("", color);
        }
    }

    /// <summary>
    /// Shows the text, waits the given seconds, then sends an empty line. inDialog stays true only
    /// during the wait.
    /// </summary>
    private IEnumerator SetDialogLineC(string text, float time, Color color)
    {
        if (color == Color.clear)
        {
            color = Color.white;
        }
        
        inDialog = true;
        onDialog?.Invoke(text, color);
        yield return new WaitForSeconds(time);
        onDialog?.Invoke("", color);
        inDialog = false;
    }

    /// <summary>
    /// Besides setting the field, this hands the jukebox to the jukebox UI before opening the
    /// Jukebox state.
    /// </summary>
    public void SetJukebox(Jukebox j)
    {
        jukebox = j;
        PlayerUI.Instance.jukeboxUI.jukebox = j;
        SetState(State.Jukebox);
    }

    /// <summary>
    /// Runs every frame before state handling, so cheats also work while panels are open, but not
    /// in the states Update skips.
    /// </summary>
    private void CheatsInputRead()
    {
        if (Master.Instance.fCheats)
        {
            //GOD
            if (Input.GetKeyDown(KeyCode.F9))
            {
                Game.Instance.God();
            }
            //GIVE TOOLS
            if (Input.GetKeyDown(KeyCode.F10))
            {
                Game.Instance.AddToolsServerRpc();
            }
            //GIVE 1000 MONEY
            if (Input.GetKeyDown(KeyCode.F11))
            {
                GameStatus.Instance.AddMoney(1000);
            }
            //GIVE 100 EXP
            if (Input.GetKeyDown(KeyCode.F12))
            {
                GameStatus.Instance.AddExp(100);
            }
            //Toggle Spawn Info
            if (Input.GetKeyDown(KeyCode.C))
            {
                SpawnManager.Instance.showStats = !SpawnManager.Instance.showStats;
                SpawnManager.Instance.drawGizmo = SpawnManager.Instance.showStats;
            }
        }
    }

    /// <summary>
    /// Toggles the whole fpHands root, hiding every slot model at once without changing each
    /// model's own active flag.
    /// </summary>
    public void SetToolsVisibility(bool v)
    {
        fpHands.gameObject.SetActive(v);
    }
}

/*
 * Runs a networked cooking station. A client picks a recipe, players drop ingredients in stage by
 * stage, and the server counts down each stage until the dish is ready, and ruined if it is left
 * too long. The server makes every state change. Clients follow state, recipe id, portion count,
 * progress, stage and the synced items list through network variables, and their change handlers
 * refresh the interaction prompt. Awake creates the items list and hooks the energy and furniture
 * events that OnNetworkSpawn and FixedUpdate rely on.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class CookingDevice : NetworkBehaviour {
    
    /// <summary>
    /// Stored as a byte in state. UpdItems and SetItemAmountServerRpc compare these values by order
    /// (below Loaded, above Loaded), so Empty and Loading must stay before Loaded and the cooking
    /// states after it.
    /// </summary>
    public enum State : byte {
        Empty,
        Loading,
        Loaded,
        Cooking,
        NoEnergy,
        Ready,
        Ruined,
        Broken
    }

    private bool _debugLog;

    public RecipeData[] recipes;
    public RecipeData currentRecipe;
    /// <summary>
    /// Server-side seconds left in the current stage while cooking. Once Ready, it keeps falling
    /// below zero and counts toward ruin. It is not synced.
    /// </summary>
    private float cookingTimeLeft;

    public EnergySource energySource;
    private bool _haveEnergySource;

    public Interactive interactive;
    private bool hasInteractive;

    /// <summary>
    /// Holds one entry per ingredient of the current stage. Each entry's amount counts how much of
    /// that ingredient has been loaded so far.
    /// </summary>
    public NetworkList<Item> items;

    public Furniture furniture;
    private bool _hasFurniture;
    /// <summary>
    /// Makes furniture.CheckBreak run at most once per cook start. StartCookServerRpc clears it.
    /// </summary>
    private bool _hadBreakCheck;

    private bool _isInitialized;

    // SOUNDS
    [SerializeField] private SoundEvent _cookingSoundEvent;

    // NET VARS
    [System.NonSerialized] public NetworkVariable<ushort> currentRecipeId = new NetworkVariable<ushort>();
    [System.NonSerialized] public NetworkVariable<byte> itemAmount = new NetworkVariable<byte>();
    /// <summary>
    /// A percentage. While cooking it covers the whole recipe. While Ready it measures the time
    /// toward ruin.
    /// </summary>
    [System.NonSerialized] public NetworkVariable<byte> progress = new NetworkVariable<byte>();
    [System.NonSerialized] public NetworkVariable<byte> cookingStage = new NetworkVariable<byte>();
    public NetworkVariable<byte> state = new NetworkVariable<byte>();

    // SAVED DEVICE STATE
    [System.NonSerialized] public SavedDevice.CookingDevice savedCookingDevice;

    /// <summary>
    /// Scales the per-tick countdown while cooking. A value of 2 halves the real cooking time.
    /// </summary>
    [SerializeField] private float _cookSpeedMultiplier = 1f;
    [SerializeField] private float _cookRuinMultiplier = 1f;

    [InspectorButton("PrintContent")]
    public bool printContent;

    /// <summary>
    /// Clients calling this are ignored, so only the server writes state.
    /// </summary>
    private void SetState(State s) {
        if (!IsServer) return;
        state.Value = (byte)s;
    }

    private void PrintContent() {
        Debug.Log($"CookingDevice.PrintContent recipeId={currentRecipeId.Value}, item count={items.Count}");
        foreach (Item i in items) {
            if (ItemManager.Instance.GetItemData(i.dataId, out ItemData id)) {
                Debug.Log($"- item dataId={id.id}, name={id.name}, amount={i.amount}");
            }
        }
    }

    void Awake() {

        _debugLog = DebugLog.Instance.cookingDevice;

        hasInteractive = interactive != null;
        if (hasInteractive) { 
            interactive.onInteract += Interact;
            // Sets the default prompt before any state is known. OnState later replaces it.
            interactive.SetInteractParams(Interactive.Event.UseUp,
                isEnabled:true,
                description:"InteractivePressCookDefault"
            );
        }

        // Only the server listens for breakage, because OnIsBrokenChanged writes state.
        if (NetworkManager.Singleton.IsServer) {
            _hasFurniture = furniture != null;
            if (_hasFurniture) {
                furniture.isBroken.OnValueChanged += OnIsBrokenChanged;
            }
        }

        // The list must exist before OnNetworkSpawn subscribes to its OnListChanged event.
        items = new NetworkList<Item>();

        // The energy hookup is server-only, since OnEnergySupplyAdd changes state.
        if (!NetworkManager.Singleton.IsServer) return;

        _haveEnergySource = energySource != null;
        if (_haveEnergySource) {
            energySource.onSupplyAdd += OnEnergySupplyAdd;
        }
    }

    public override void OnNetworkSpawn() {

        if (_debugLog) Debug.Log("CookingDevice.OnNetworkSpawn", this);

        base.OnNetworkSpawn();

        state.OnValueChanged += OnState;
        currentRecipeId.OnValueChanged += OnRecipeId;
        items.OnListChanged += OnItems;

        // The change handler only fires on later changes, so a recipe id already set at spawn is
        // resolved here.
        if (currentRecipeId.Value != 0) {
            currentRecipe = RecipeManager.Instance.GetRecipeDataById(currentRecipeId.Value);
        }

        if (SaveManager.Instance.isLoadingGame) {
            if (savedCookingDevice != null) {

                currentRecipeId.Value = savedCookingDevice.currentRecipeId;
                itemAmount.Value = savedCookingDevice.itemAmount;
                progress.Value = savedCookingDevice.progress;
                state.Value = savedCookingDevice.state;
                cookingStage.Value = savedCookingDevice.cookingStage;
                // Rebuilds the stage countdown from saved progress. With cookingTime 90, 3 stages,
                // stage 1 and progress 50: the stage ends at 90*2/3=60 and 90*50/100=45 has
                // passed, so 15 seconds remain. Saved items are only restored when a recipe was
                // set.
                if (savedCookingDevice.currentRecipeId != 0) {
                    currentRecipe = RecipeManager.Instance.GetRecipeDataById(currentRecipeId.Value);
                    // Progress runs over the whole recipe, while the time left is the stage's own.
                    cookingTimeLeft = currentRecipe.cookingTime * (cookingStage.Value + 1) / currentRecipe.ingredientsByStages.Length - currentRecipe.cookingTime * savedCookingDevice.progress / 100f;
                    if (savedCookingDevice.items != null && savedCookingDevice.items.Length > 0) {
                        foreach (Item si in savedCookingDevice.items) {
                            items.Add(si);
                        }
                    }
                }
            }
        } else {
            // A fresh device starts Empty. On clients SetState does nothing, and the synced value
            // arrives instead.
            SetState(State.Empty);
        }

        // Replays the current values through the handlers so the prompt, the recipe and the Loaded
        // check match the spawned or restored state.
        UpdState();

        // Marks that the network handlers were subscribed, so OnNetworkDespawn only removes them
        // when spawn got this far.
        _isInitialized = true;
    }

    public override void OnNetworkDespawn() {

        base.OnNetworkDespawn();

        if (hasInteractive) {
            interactive.onInteract -= Interact;
        }

        if (_hasFurniture) { 
            furniture.isBroken.OnValueChanged -= OnIsBrokenChanged;
        }

        if (!_isInitialized) return;

        state.OnValueChanged -= OnState;
        currentRecipeId.OnValueChanged -= OnRecipeId;
        items.OnListChanged -= OnItems;
    }

    /// <summary>
    /// Server-only. Of the non-returning states, only Cooking and Ready have branches below; Broken
    /// passes the early return but nothing acts on it.
    /// </summary>
    void FixedUpdate() {

        if (!IsServer) return;
        if (state.Value == (byte)State.Empty || state.Value == (byte)State.Loading || state.Value == (byte)State.Loaded
            || state.Value == (byte)State.Ruined || state.Value == (byte)State.NoEnergy)
            return;

        // Running out of charge pauses cooking without touching cookingTimeLeft, so
        // OnEnergySupplyAdd can resume from the same point.
        if (_haveEnergySource && energySource.charge.Value <= 0 && state.Value == (byte)State.Cooking)
            SetState(State.NoEnergy);

        if (state.Value == (byte)State.Cooking) {

            cookingTimeLeft -= Time.fixedDeltaTime * _cookSpeedMultiplier;

            // Fires once, when the stage time left falls below 40% of the whole recipe time. With
            // cookingTime 90 split into 3 stages of 30, the threshold of 36 is already met on the
            // first tick.
            if (_hasFurniture && !_hadBreakCheck && cookingTimeLeft < currentRecipe.cookingTime * 0.4f) {
                furniture.CheckBreak();
                _hadBreakCheck = true;
            }

            // Progress is measured over the whole recipe. With cookingTime 90, 3 stages, stage 1
            // and 10 seconds left: stageRemainder is 30 and stageTime is 30, so progress =
            // 100*(30+30-10)/90 = 55.
            float stageRemainder = (currentRecipe.cookingTime * cookingStage.Value) / currentRecipe.ingredientsByStages.Length;
            float stageTime = currentRecipe.cookingTime / currentRecipe.ingredientsByStages.Length;
            progress.Value = (byte)(100f * (stageRemainder + stageTime - cookingTimeLeft) / currentRecipe.cookingTime);

            if (cookingTimeLeft <= 0) {
                // After the last stage the ingredients are used up, the furniture takes wear, and
                // cookingTimeLeft, now at or below zero, carries straight into the ruin countdown.
                if (cookingStage.Value == currentRecipe.ingredientsByStages.Length - 1) {
                    if (_hasFurniture) furniture.DmgByUse();
                    items.Clear();
                    SetState(State.Ready);
                } else {
                    // Any earlier stage moves to the next one. The list is rebuilt with zeroed
                    // entries for the new stage's ingredients, and the state goes back to Loading,
                    // so players must load again and start cooking again.
                    cookingStage.Value++;
                    items.Clear();
                    foreach (KeyValuePair<ItemData, byte> e in currentRecipe.ingredientsByStages[cookingStage.Value]) {
                        Item i = new Item(e.Key);
                        i.amount = 0; i.charge = 0;
                        items.Add(i);
                    }
                    SetState(State.Loading);
                }
            }
        }

        // cookingTimeLeft runs from about 0 down to -ruinTime. Progress = 100*(ruinTime -
        // left)/ruinTime, so with ruinTime 20 it reads 100 at Ready and 200 when Ruined is set.
        if (state.Value == (byte)State.Ready && currentRecipe.ruinTime > 0) {
            cookingTimeLeft -= Time.fixedDeltaTime * _cookRuinMultiplier;
            progress.Value = (byte)(100f * (currentRecipe.ruinTime - cookingTimeLeft) / currentRecipe.ruinTime);
            if (cookingTimeLeft <= -currentRecipe.ruinTime) {
                SetState(State.Ruined);
            }
        }

    }

    /// <summary>
    /// Calls the handlers directly with the same old and new values. OnState runs before
    /// OnRecipeId, so currentRecipe must already be resolved for the Ready prompt.
    /// </summary>
    public void UpdState() {
        if (_debugLog) Debug.Log($"CookingDevice.UpdState state={state.Value}, currentRecipeId={currentRecipeId}", this);
        OnState(state.Value, state.Value);
        OnRecipeId(currentRecipeId.Value, currentRecipeId.Value);
        UpdItems();
    }

    /// <summary>
    /// Runs on every peer. For Empty and Ready it rewrites the prompt text. The Ready text names
    /// the recipe, plus the clean container the player must bring when one is required. Press is
    /// enabled for the states where Interact reacts to UseDown, and hold only for Ruined.
    /// </summary>
    private void OnState(byte oldValue, byte newValue) {
        if (!hasInteractive) return;
        switch (newValue) {
            case (byte)State.Empty:
                interactive.SetInteractParams(Interactive.Event.UseUp, true, "InteractivePressCookDefault");
                break;
            case (byte)State.Ready:
                if (currentRecipe.itemData.containerClean != null) {
                    ItemData id = currentRecipe.itemData.containerClean;
                    string loca = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", id.name);
                    LocalizedString ls = new LocalizedString("Interactive", "InteractiveItemCombinerTakeNeed");
                    LocalizedString ls2 = new LocalizedString("ItemData", currentRecipe.name);
                    ls.Arguments = new object[] { ls2.GetLocalizedString(), loca };
                    interactive.SetInteractParams(Interactive.Event.UseUp, true, ls.GetLocalizedString());
                } else {
                    LocalizedString ls = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
                    LocalizedString ls2 = new LocalizedString("ItemData", currentRecipe.name);
                    ls.Arguments = new object[] { ls2.GetLocalizedString() };
                    interactive.SetInteractParams(Interactive.Event.UseUp, true, ls.GetLocalizedString());
                }
                break;
        }
        interactive.IsPressAvailable = newValue == (byte)State.Empty || newValue == (byte)State.Ready || newValue == (byte)State.Loading || newValue == (byte)State.Loaded;
        interactive.IsHoldAvailable = newValue == (byte)State.Ruined;
    }

    /// <summary>
    /// Any client may call this. It restarts loading at stage 0. A recipeId of 0 sets one portion
    /// but leaves the previous currentRecipe in place, and that recipe's first stage then fills the
    /// list.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SetRecipeServerRpc(ushort recipeId) {
        if (_debugLog) Debug.Log($"CookingDevice.SetRecipeServerRpc recipeId={recipeId}", this);
        this.currentRecipeId.Value = recipeId;
        cookingStage.Value = 0;
        if (recipeId > 0) {
            currentRecipe = RecipeManager.Instance.GetRecipeDataById(recipeId);
            itemAmount.Value = currentRecipe.itemAmount;
        } else {
            itemAmount.Value = 1;
        }
        items.Clear();
        // Fills the list with one zero-amount entry per stage-0 ingredient. UpdItems compares
        // these entries against the required amounts.
        foreach (KeyValuePair<ItemData, byte> e in currentRecipe.ingredientsByStages[cookingStage.Value]) {
            Item i = new Item(e.Key);
            i.amount = 0; i.charge = 0;
            items.Add(i);
        }
        SetState(State.Loading);
    }

    /// <summary>
    /// An id of 0 leaves currentRecipe as it was.
    /// </summary>
    private void OnRecipeId(ushort previousValue, ushort newValue) {
        if (_debugLog) Debug.Log($"CookingDevice.OnRecipeId recipeId={newValue}", this);
        if (newValue > 0)
            this.currentRecipe = RecipeManager.Instance.GetRecipeDataById(newValue);
    }

    /// <summary>
    /// Resumes only a cook that was paused for energy and still has stage time left.
    /// </summary>
    private void OnEnergySupplyAdd() {
        if (cookingTimeLeft > 0 && state.Value == (byte)State.NoEnergy) {
            SetState(State.Cooking);
        }
    }

    /// <summary>
    /// Runs on the interacting client. In Empty, Loading or Loaded, UseDown opens the player's
    /// cooking interface through PlayerInventory. In Ready it requests one portion, and in Ruined a
    /// hold clears the device.
    /// </summary>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId) {
        if (state.Value == (byte)State.Empty || state.Value == (byte)State.Loading || state.Value == (byte)State.Loaded) {
            if (e == Interactive.Event.UseDown) {
                PlayerInventory.Instance.SetCookingDevice(this);
            }
        } else if (state.Value == (byte)State.Cooking) {
            // Do nothing
        } else if (state.Value == (byte)State.Ready) {
            if (e == Interactive.Event.UseDown && itemAmount.Value > 0) {
                TryPickupServerRpc();
            }
        } else if (state.Value == (byte)State.Ruined) {
            if (e == Interactive.Event.UseHold) {
                ClearServerRpc();
            }
        }
    }

    public void Cook() {
        StartCookServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    private void StartCookServerRpc(ServerRpcParams serverRpcParams = default) {
        // Cooking only starts from Loaded. Each start times one stage, for example 90/3 = 30
        // seconds for a three-stage recipe of 90.
        if (state.Value != (byte)State.Loaded || currentRecipe == null) return;
        if (_debugLog) Debug.Log("CookingDevice.StartCookServerRpc " + currentRecipe.name);
        cookingTimeLeft = currentRecipe.cookingTime / currentRecipe.ingredientsByStages.Length;
        SetState(State.Cooking);
        _hadBreakCheck = false;
    }

    [ServerRpc(RequireOwnership = false)]
    private void TryPickupServerRpc(ServerRpcParams serverRpcParams = default) {

        if (itemAmount.Value == 0) return;

        currentRecipe = RecipeManager.Instance.GetRecipeDataById(currentRecipeId.Value);
        if (_debugLog) Debug.Log("CookingDevice.StartCookServerRpc " + currentRecipe.name);

        ulong senderClientId = serverRpcParams.Receive.SenderClientId;

        // If the sender has no container, the call logs and changes nothing.
        if (!ContainerManager.Instance.GetPlayerContainer(senderClientId, out ContainerNet pc)) {
            Debug.Log($"CookingDevice.TryPickupServerRpc GetPlayerContainer clientId={senderClientId}");
            return;
        }

        if (currentRecipe.itemData.containerClean != null) {
            if (pc.GetItemAmount(currentRecipe.itemData.containerClean.id) > 0) {
                pc.RemoveAmount(currentRecipe.itemData.containerClean.id, 1);
            } else {
                if (_debugLog) Debug.Log("CookingDevice.StartCookServerRpc No container for " + currentRecipe.name);
                return;
            }
        }

        Item newItem = new Item(currentRecipe.itemData);
        newItem.amount = 1;
        // The player's drop position is passed along with the new item.
        pc.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(senderClientId), false);
        itemAmount.Value--;
        Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, newItem.dataId, 1);

        if (itemAmount.Value == 0) {
            SetState(State.Empty);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void ClearServerRpc(ServerRpcParams serverRpcParams = default) {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;

        if (ContainerManager.Instance.GetPlayerContainer(senderClientId, out ContainerNet pc)) {
            foreach (Item i in items) {
                if (ItemManager.Instance.GetItemData(i.dataId, out ItemData _i) && _i.maxCharge == 0) {
                    pc.AddNewItem(i, PlayerManager.Instance.GetPlayerDropPos(senderClientId), false);
                }
            }
        }

        currentRecipeId.Value = 0;
        itemAmount.Value = 0;
        progress.Value = 0;
        items.Clear();

        SetState(State.Empty);
    }

    public void OnItemDrop(uint itemId) {
        OnItemDropServerRpc(itemId);
    }

    [ServerRpc(RequireOwnership = false)]
    private void OnItemDropServerRpc(uint itemId, ServerRpcParams serverRpcParams = default) {
        if (_debugLog) {
            Debug.Log($"CookingDevice.OnItemDropServerRpc itemId={itemId}");
            foreach (Item i in items) Debug.Log($"- item={i}");
        }

        ushort containerId = ItemManager.Instance.GetItemContainer(itemId);
        if (containerId == 0) {
            Debug.LogError($"CookingDevice.OnItemDropServerRpc No container for item id={itemId}");
            return;
        }

        if (ContainerManager.Instance.GetContainer(containerId, out ContainerNet pc)) {

            if (pc.isShop) {
                return;
            }

            if (pc.GetItemById(itemId, out Item pi, true)) {
                ulong senderClientId = serverRpcParams.Receive.SenderClientId;
                PlayerNet player = PlayerManager.Instance.players[senderClientId];

                foreach(KeyValuePair<ItemData, byte> e in currentRecipe.ingredientsByStages[cookingStage.Value]) {

                    ItemData ingredient = e.Key;

                    if (ingredient.id == pi.dataId) {

                        Item loadedItem = new Item();
                        int itemsIdx = 0;
                        // Finds the list entry for this ingredient and its index, for the
                        // write-back below.
                        for (int i = 0;i < items.Count; i++) if(items[i].dataId == ingredient.id) { loadedItem = items[i]; itemsIdx = i; break; }
                        int neededAmount = e.Value * itemAmount.Value - loadedItem.amount;
                        // An ingredient that is already full is left in the player's container.
                        if (neededAmount <= 0) return;

                        // For charged ingredients, the charge counts as the amount. When the whole
                        // charge is used up, the item is swapped for its dirty container. For
                        // example, charge 3 with 5 needed adds 3 and hands back the dirty
                        // container.
                        if (ingredient.maxCharge > 0) {
                            if (pi.charge <= neededAmount) {
                                Item newItem = new Item(ingredient.containerDirty);
                                pc.RemoveItemById(pi.id);
                                pc.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(senderClientId), false);
                                loadedItem.amount += pi.charge;
                            } else {
                                pi.charge -= (ushort)neededAmount;
                                loadedItem.amount += (ushort)neededAmount;
                                pc.SetItemById(itemId, pi);
                            }
                        } else if (pi.amount <= neededAmount) {
                            pc.RemoveItemById(pi.id);
                            loadedItem.amount += pi.amount;
                        } else {
                            pi.amount -= (ushort)neededAmount;
                            loadedItem.amount += (ushort)neededAmount;
                            pc.SetItemById(itemId, pi);
                        }

                        if (_debugLog) Debug.Log($"- items[{itemsIdx}]={items[itemsIdx]}, loadedItem={loadedItem}");

                        // Writing the entry back fires OnListChanged, and through OnItems and
                        // UpdItems the device may become Loaded.
                        items[itemsIdx] = loadedItem;
                    }
                }
            }
        }
    }

    private void OnItems(NetworkListEvent<Item> changeevent) {
        UpdItems();
    }

    /// <summary>
    /// Server-only. The state becomes Loaded when the list is non-empty, a recipe is set, the state
    /// is below Loaded, and every listed ingredient of the current stage reaches its per-portion
    /// amount times itemAmount. Entries with unknown item data are logged and skipped.
    /// </summary>
    private void UpdItems() {
        if (!IsServer) return;
        bool can = items.Count > 0 && currentRecipeId.Value > 0 && state.Value < (byte)State.Loaded;
        for(int i = 0; i < items.Count; i++) {
            if (ItemManager.Instance.GetItemData(items[i].dataId, out ItemData id)) {
                if (currentRecipe.ingredientsByStages[cookingStage.Value].ContainsKey(id) && items[i].amount < currentRecipe.ingredientsByStages[cookingStage.Value][id] * itemAmount.Value) {
                    can = false;
                    break;
                }
            } else {
                Debug.Log($"CookingDevice.UpdItems no itemData with id={items[i].dataId}");
            }
        }
        if (can)
            SetState(State.Loaded);
        if (_debugLog) Debug.Log($"CookingDevice.UpdItems can={can}, state={state.Value}", this);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetItemAmountServerRpc(byte v) {
        // The amount is only set while loading; a change arriving once cooking has begun is dropped.
        if (v < 1 || v > currentRecipe.itemAmount || state.Value > (byte)State.Loaded) return;
        itemAmount.Value = v;
        bool can = true;
        for (int i = 0; i < items.Count; i++) {
            if (ItemManager.Instance.GetItemData(items[i].dataId, out ItemData id)) {
                if (items[i].amount < currentRecipe.ingredientsByStages[cookingStage.Value][id] * itemAmount.Value) {
                    can = false;
                    break;
                }
            } else {
                Debug.Log($"CookingDevice.SetItemAmountServerRpc no itemData with id={items[i].dataId}");
            }
        }
        SetState(can ? State.Loaded : State.Loading);
    }

    /// <summary>
    /// Breaking sets Broken. Being repaired sets Cooking, whatever state came before the break.
    /// </summary>
    private void OnIsBrokenChanged(bool p, bool n) {
        if (!p && n)
            SetState(State.Broken);
        else if (p && !n)
            SetState(State.Cooking);
    }

    /// <summary>
    /// Host only. It writes state directly, and 0 is Empty.
    /// </summary>
    public void Reset() {
        if (!IsHost) return;

        currentRecipeId.Value = 0;
        itemAmount.Value = 0;
        progress.Value = 0;
        items.Clear();

        state.Value = 0;
    }
    
    
}

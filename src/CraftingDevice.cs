/*
 * Runs a networked crafting station through the states Empty, Cooking, NoEnergy, Ready and Ruined.
 * A client opens the inventory crafting view, and Craft sends the chosen recipe id to the server.
 * The server checks the sender's container, takes the ingredients and counts down the cooking time
 * in FixedUpdate. It pauses while a linked EnergySource is empty and resumes through that source's
 * onSupplyAdd callback. The server writes the state, recipe id and progress as network variables,
 * and each client turns state changes into interaction prompts and allowed press or hold actions.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class CraftingDevice : NetworkBehaviour
{
    /// <summary>
    /// Static, so the flag read in Awake is shared by every CraftingDevice instance.
    /// </summary>
    static bool debugLog;

    public enum State : byte
    {
        Empty,
        Cooking,
        NoEnergy,
        Ready,
        Ruined,
    }

    public RecipeData[] recipes;
    public RecipeData currentRecipe;
    /// <summary>
    /// Server-only countdown in seconds. It keeps falling after Ready, which lets FixedUpdate
    /// measure how long a finished result has waited.
    /// </summary>
    float cookingTimeLeft;
    /// <summary>
    /// Server-only count of result items still to hand out, set from the recipe when cooking
    /// finishes.
    /// </summary>
    ushort itemAmount;
    public NetworkVariable<ushort> currentRecipeId;
    public NetworkVariable<State> state;
    public NetworkVariable<byte> progress; // 0...100%
    public EnergySource energySource;
    bool _haveEnergySource;

    public Interactive interactive;
    bool hasInteractive;


    /// <summary>
    /// Writes to the network variable are made only on the server, so calls on clients do nothing.
    /// </summary>
    void SetState(State s)
    {
        if (!IsServer)
            return;
        state.Value = s;
    }

    void Awake()
    {
        debugLog = DebugLog.Instance.craftingDevice;

        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
            var ls = new LocalizedString("Interactive", "InteractivePressCookDefault");
            interactive.SetInteractParams(Interactive.Event.UseUp, true, ls.GetLocalizedString());
        }

        // The energy subscription is made only on the server, so _haveEnergySource stays false on
        // clients.
        if (!NetworkManager.Singleton.IsServer)
            return;

        _haveEnergySource = energySource != null;
        if (_haveEnergySource)
        {
            energySource.onSupplyAdd += OnEnergySupplyAdd;
        }
    }

    public override void OnNetworkSpawn()
    {
        if (debugLog)
            Debug.Log("CookingDevice.OnNetworkSpawn");

        base.OnNetworkSpawn();

        state.OnValueChanged += OnState;

        currentRecipeId.OnValueChanged += OnRecipeId;
        // Id 0 is treated as no recipe. Otherwise a client joining after cooking started resolves
        // the synced recipe here, because OnRecipeId only fires on later changes.
        if (currentRecipeId.Value != 0)
        {
            currentRecipe = RecipeManager.Instance.GetRecipeDataById(currentRecipeId.Value);
        }

        if (!IsServer)
            return;

        SetState(State.Empty);
    }


    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }

        state.OnValueChanged -= OnState;
        currentRecipeId.OnValueChanged -= OnRecipeId;
    }

    /// <summary>
    /// Runs on every peer and updates the prompt text and allowed actions. Press works in Empty
    /// (open crafting) and Ready (take), and hold works only in Ruined (clear).
    /// </summary>
    void OnState(State oldValue, State newValue)
    {
        if (!hasInteractive)
            return;

        if (newValue == State.Empty)
        {
            var ls = new LocalizedString("Interactive", "InteractivePressCookDefault");
            interactive.SetInteractParams(Interactive.Event.UseDown, true, ls.GetLocalizedString());
        }
        else if (newValue == State.Ready)
        {
            var ls = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
            // Fills the take prompt with the recipe name, so currentRecipe must already be
            // resolved when Ready arrives.
            ls.Arguments = new List<object>() { currentRecipe.name };
            interactive.SetInteractParams(Interactive.Event.UseDown, true, ls.GetLocalizedString());
        }
        interactive.IsPressAvailable = newValue == State.Empty || newValue == State.Ready;
        interactive.IsHoldAvailable = newValue == State.Ruined;
    }

    void OnRecipeId(ushort previousValue, ushort newValue)
    {
        currentRecipe = RecipeManager.Instance.GetRecipeDataById(newValue);
    }

    //===== INTERACTIBLE =====


    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (state.Value == State.Empty)
        {
            if (e == Interactive.Event.UseDown)
            {
                PlayerInventory.Instance.SetCraftingDevice(this);
            }
        }
        else if (state.Value == State.Cooking)
        {
        }
        else if (state.Value == State.Ready)
        {
            if (e == Interactive.Event.UseDown)
            {
                TryPickupServerRpc();
            }
        }
        else if (state.Value == State.Ruined)
        {
            if (e == Interactive.Event.UseHold)
            {
                ClearServerRpc();
            }
        }
    }


    //===== COOKING =====

    /// <summary>
    /// Start cooking from client
    /// </summary>
    public void Craft(RecipeData recipeData)
    {
        StartCookServerRpc(recipeData.id);
    }


    [ServerRpc(RequireOwnership = false)]
    void StartCookServerRpc(ushort recipeId, ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet playerContainer))
        {
            Debug.Log($"CraftingDevice.StartCookServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (state.Value != State.Empty)
            return;

        var recipe = RecipeManager.Instance.GetRecipeDataById(recipeId);
        if (recipe == null || (recipes != null && recipes.Length > 0 && System.Array.IndexOf(recipes, recipe) < 0))
        {
            Debug.Log($"CraftingDevice.StartCookServerRpc Unknown recipe recipeId={recipeId}");
            return;
        }

        // Check ingredients first
        foreach (var item in recipe.ingredients)
        {
            // Items with a maxCharge are checked by stored charge, and all others by stack amount.
            // For example, a recipe wanting 3 of a plain item fails if the container holds 2.
            if ((item.Key.maxCharge == 0 && playerContainer.GetItemAmount(item.Key.id) < item.Value) ||
                (item.Key.maxCharge > 0 && playerContainer.GetItemCharge(item.Key.id) < item.Value))
            {
                if (debugLog)
                    Debug.Log("CookingDevice.StartCookServerRpc Not enough items " + recipe.name);
                return;
            }
        }

        currentRecipeId.Value = recipeId;
        currentRecipe = recipe;
        if (debugLog)
            Debug.Log("CookingDevice.StartCookServerRpc " + currentRecipe.name);

        // Check ingredients again for the current recipe
        foreach (var item in currentRecipe.ingredients)
        {
            if ((item.Key.maxCharge == 0 && playerContainer.GetItemAmount(item.Key.id) < item.Value) ||
                (item.Key.maxCharge > 0 && playerContainer.GetItemCharge(item.Key.id) < item.Value))
            {
                if (debugLog)
                    Debug.Log("CookingDevice.StartCookServerRpc Not enough items " + currentRecipe.name);
                return;
            }
        }
        // Remove ingredients
        foreach (var item in currentRecipe.ingredients)
        {
            // Charged ingredients lose charge and plain ingredients lose amount, in the same way
            // they were checked above.
            if (item.Key.maxCharge > 0)
                playerContainer.TryRemoveCharge(item.Key.id, item.Value, out ushort _);
            else
                playerContainer.RemoveAmount(item.Key.id, item.Value);
        }

        if (currentRecipe.itemData.containerClean != null)
        {
            var containerAmountBefore = playerContainer.GetItemAmount(currentRecipe.itemData.containerClean.id);
        }

        // The countdown starts from the recipe's full time, and FixedUpdate takes over from here.
        cookingTimeLeft = currentRecipe.cookingTime;
        SetState(State.Cooking);
    }

    [ServerRpc(RequireOwnership = false)]
    void TryPickupServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (itemAmount == 0)
            return;

        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet playerContainer))
        {
            Debug.Log($"CraftingDevice.TryPickupServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // Resolves the recipe again from the synced id, so the server uses whatever id the network
        // variable holds.
        currentRecipe = RecipeManager.Instance.GetRecipeDataById(currentRecipeId.Value);
        if (debugLog)
            Debug.Log("CookingDevice.StartCookServerRpc " + currentRecipe.name);

        // remove container
        if (currentRecipe.itemData.containerClean != null)
        {
            if (playerContainer.GetItemAmount(currentRecipe.itemData.containerClean.id) > 0)
            {
                playerContainer.RemoveAmount(currentRecipe.itemData.containerClean.id, 1);
            }
            else
            {
                if (debugLog)
                    Debug.Log("CookingDevice.StartCookServerRpc No container for " + currentRecipe.name);
                return;
            }
        };

        var item = new Item(currentRecipe.itemData);
        item.amount = 1;
        bool resultAdd = playerContainer.AddNewItem(item, out ushort _);
        // The count falls only when the add succeeds. When it reaches 0 the device goes back to
        // Empty and can take a new recipe.
        if (resultAdd)
            itemAmount--;
        if (itemAmount == 0)
        {
            SetState(State.Empty);
        }
    }


    [ServerRpc(RequireOwnership = false)]
    void ClearServerRpc()
    {
        // Only a Ruined device can be cleared, so a late or repeated hold cannot wipe a cooking or
        // ready batch.
        if (state.Value != State.Ruined)
            return;
        SetState(State.Empty);
    }

    /// <summary>
    /// Raised by the energy source after a refill. Cooking resumes only if it was paused with time
    /// still left.
    /// </summary>
    void OnEnergySupplyAdd()
    {
        if (cookingTimeLeft > 0 && state.Value == State.NoEnergy)
        {
            SetState(State.Cooking);
        }
    }


    /// <summary>
    /// Server-side tick. Empty, Ruined and NoEnergy stop the countdown, so a paused batch keeps its
    /// remaining time.
    /// </summary>
    void FixedUpdate()
    {
        if (!IsServer)
            return;
        if (state.Value == State.Empty || state.Value == State.Ruined || state.Value == State.NoEnergy)
            return;

        if (_haveEnergySource)
        {
            // Energy is checked only while Cooking. The decrement below still applies once on the
            // tick that switches to NoEnergy.
            if (energySource.charge.Value <= 0 && state.Value == State.Cooking)
            {
                SetState(State.NoEnergy);
            }
        }

        cookingTimeLeft -= Time.fixedDeltaTime;
        if (state.Value == State.Cooking)
            progress.Value = (byte)(100 * (currentRecipe.cookingTime - cookingTimeLeft) / currentRecipe.cookingTime);
        if (state.Value == State.Cooking && cookingTimeLeft <= 0)
        {
            itemAmount = currentRecipe.itemAmount;
            SetState(State.Ready);
        }
        // The Ready timer ignores energy. With cookingTime 10, the result becomes Ruined when
        // cookingTimeLeft reaches -30, that is 30 seconds after it became Ready.
        if (state.Value == State.Ready && cookingTimeLeft <= -currentRecipe.cookingTime * 3)
        {
            SetState(State.Ruined);
        }
    }



}

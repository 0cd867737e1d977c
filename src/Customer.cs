/*
 * Runs one networked tavern customer through its visit. The server assigns it a seat, walks it
 * there and sits it down, takes and rerolls its order, and feeds it served dishes one at a time.
 * It then pays out and leaves, gets drunk, storms off when the service timer runs out or a broom
 * drives it away, or flees from a hostile creature. All shared state lives in server-written
 * NetworkVariables. Every peer reacts to changes in its OnValueChanged handlers, which set the
 * collider, popups and interaction prompts. Client input arrives through Interactive callbacks and
 * goes to the server as ServerRpcs. On the server, FixedUpdate ticks the service timer and polls
 * navigation for arrival at the seat or exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public partial class Customer : NetworkBehaviour {

    /// <summary>
    /// Decides what a long press on the customer does. HandleTakeOrder sets RollOrder.
    /// RollOrderServerRpc and DisableServeAvailability set it back to Unavailable, so each order
    /// can be rerolled only once.
    /// </summary>
    private enum HoldAction {
        Unavailable,
        RollOrder
    }
    /// <summary>
    /// Raised through onSoundEvent at points in the visit; subscribers pick the sound for each
    /// value.
    /// </summary>
    public enum SoundEvent {
        Hello,
        Thanks,
        Goodbye,
        RageQuit,
        Waiting,
        EatingSpeach,
        Mumbling,
        Scream,
        BroomBanish
    }

    /// <summary>
    /// Set once in Awake from the DebugLog flags; only the exit log in CheckOnReachExit reads it.
    /// </summary>
    private bool _debugLog;

    //Networked vars
    private NetworkVariable<uint> currentDishId = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<uint> CurrentDishId { get => currentDishId; private set => currentDishId = value; }

    private NetworkVariable<CustomerState> currentState = new(CustomerState.Idle, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<CustomerState> CurrentState { get => currentState; private set => currentState = value; }

    private NetworkVariable<CustomerState> previousState = new(CustomerState.Idle, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<CustomerState> PreviousState { get => previousState; private set => previousState = value; }

    /// <summary>
    /// Created in Awake rather than at its declaration. Holds one item data id per ordered item
    /// still owed; the same ids are also registered with OrdersManager under this customer's id.
    /// </summary>
    private NetworkList<ushort> orderItemsIds;
    public NetworkList<ushort> OrderItemsIds { get => orderItemsIds; private set => orderItemsIds = value; }
    //-----

    //Navigation and animating
    [Header("Bad Service Timer")]
    public float timeUntilBadServiceExit;
    /// <summary>
    /// Seconds left before the customer rage quits. It is reset to timeUntilBadServiceExit on
    /// sitting, on order taking and on each served dish, and counted down in HandleBadServiceTimer.
    /// </summary>
    private float currentTimeUntilBadServiceExit;
    /// <summary>
    /// Server-side gate for the countdown. RestartBadServiceTimerServerRpc turns it on; each served
    /// dish and DisableServeAvailability turn it off.
    /// </summary>
    private bool isBadServiceTimerEnabled;

    [Header("Resting")]
    [SerializeField] private int maxRestAnimationDelay;

    /// <summary>
    /// Seconds between taking a dish and PutDishDown.
    /// </summary>
    [SerializeField] private float eatingTime;
    public NetworkVariable<ushort> id = new (0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [Space]
    [SerializeField] private CustomerNavigation customerNavigation;
    [SerializeField] private CustomerNameManager customerNameManager;
    [SerializeField] private CustomerAnimations customerAnimations;
    [SerializeField] private CustomerView customerView;
    [SerializeField] private CapsuleCollider customerCollider;
    [SerializeField] private Interactive interactive;
    public NetworkVariable<bool> canInteract = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    //-----
    //reward data
    public NetworkVariable<int> currentFeedPlaceId = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    /// <summary>
    /// Added to currentDrunkChance for each drink served. With 20, two drinks give 40, so rolls 0
    /// to 40 out of 0 to 100 make the customer drunk.
    /// </summary>
    [SerializeField] private int drunkChanceIncreasePerDrink = 20;
    /// <summary>
    /// Money and exp are summed per dish in CalculateReward and paid out only in IEGetUpFromTable,
    /// so a customer who leaves any other way pays nothing.
    /// </summary>
    private ulong currentMoneyReward;
    private int currentExpReward;
    /// <summary>
    /// Whole seconds left on the timer when the last dish arrived, truncated by the int cast.
    /// </summary>
    private int lastServedDishTime;
    //-----

    private NetworkObject networkObject;

    /// <summary>
    /// Server side only. It is set from currentFeedPlaceId and cleared to null by MoveToExit and
    /// RunAwayToExit.
    /// </summary>
    public TableFeedPlace CurrentFeedPlace { get; private set; }
    public NetworkVariable<int> humanTypeIndex = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    //Customer driving away from the Tavern
    private NetworkVariable<bool> canDriveAway = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    /// <summary>
    /// Kept locally in each instance and not synced, so the hits are counted on the client that
    /// swings the broom.
    /// </summary>
    private byte broomHitsLeft = 2;

    /// <summary>
    /// Networked so every client can show or hide the hold prompt in OnHoldActionChange.
    /// </summary>
    private NetworkVariable<HoldAction> allowedHoldAction = new(HoldAction.Unavailable, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    //-----

    public Action<SoundEvent> onSoundEvent;

    /// <summary>
    /// Seconds after Awake before an idle or walking customer may flee; seated customers ignore it.
    /// </summary>
    [SerializeField] private int canRunAwayDelay = 10;
    private int currentDrunkChance;
    public bool IsDrunk { get; private set; }
    private bool isOrderTaken;
    /// <summary>
    /// Becomes true once EnableRunAvailability finishes.
    /// </summary>
    private bool canRunAway;

    /// <summary>
    /// Caches components and wires the value-changed handlers before spawn, so changes made by the
    /// server also run these handlers on the server itself.
    /// </summary>
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.customersManager);

        OrderItemsIds = new NetworkList<ushort>();

        customerView = GetComponent<CustomerView>();
        customerNavigation = GetComponent<CustomerNavigation>();
        customerAnimations = GetComponent<CustomerAnimations>();
        customerCollider = GetComponent<CapsuleCollider>();

        interactive = GetComponent<Interactive>();
        networkObject = GetComponent<NetworkObject>();

        CurrentState.OnValueChanged += OnStateChanged;
        allowedHoldAction.OnValueChanged += OnHoldActionChange;
        currentFeedPlaceId.OnValueChanged += OnFeedPlaceIdAssignedToCustomer;
        canInteract.OnValueChanged += OnInteractAvailabilityChange;

        // Hook up to the interactive for client-side interaction with the customer
        interactive.onInteract += Interact;
        interactive.onInteractTool += InteractTool;
        // Starts on every instance, but only server code in RunAwayOnDanger reads canRunAway.
        StartCoroutine(EnableRunAvailability(canRunAwayDelay));

    }

    /// <summary>
    /// The server subscribes to tavern closing. A client has missed earlier change events, so it
    /// replays the current state by hand.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        { // Register to gamestatus changes on the server
            GameStatus.Instance.isTavernOpen.OnValueChanged += OnTavernClose;
            Game.Instance.InvokeGameEvent(GameEvent.CustomerSpawn, 1);
        }
        else
        { // Some values need to be called manually on a client spawn
            // PreviousState is passed so that the WaitingForOrder branch of OnStateChanged sees
            // the same transition the server saw.
            OnStateChanged(PreviousState.Value, CurrentState.Value);
            // Seated states need the sit-down collider and the order and timer UI, which
            // OnStateChanged alone would not restore for a joining client.
            if (CurrentState.Value == CustomerState.WaitingForOrder || CurrentState.Value == CustomerState.Eating)
            {
                CorrectColliderPositionOnSitDown();
                customerView.EnableOrderItemsListPopup();
                customerView.EnableBadServiceBar();
                customerView.DisableNotServedIcon();
                customerView.UpdateOrderIdsOnClientConnect();

                // The serve prompt only makes sense while items are still owed.
                if (OrderItemsIds.Count != 0)
                    interactive.SetInteractParams(Interactive.Event.UseDown, true, "InteractiveServeDish");
            }
            // The same value is passed twice because OnHoldActionChange only reads the new one.
            OnHoldActionChange(allowedHoldAction.Value, allowedHoldAction.Value);
        }
    }

    /// <summary>
    /// Undoes the Awake subscriptions. On the server it also frees the customer's list slot and
    /// name and reports the despawn.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        CurrentState.OnValueChanged -= OnStateChanged;
        currentFeedPlaceId.OnValueChanged -= OnFeedPlaceIdAssignedToCustomer;
        interactive.onInteract -= Interact;
        allowedHoldAction.OnValueChanged -= OnHoldActionChange;
        canInteract.OnValueChanged -= OnInteractAvailabilityChange;

        if (IsServer)
        {
            GameStatus.Instance.isTavernOpen.OnValueChanged -= OnTavernClose;
            CustomersManager.Instance.RemoveCustomerFromList(id.Value);
            CustomersManager.Instance.ReleaseName(humanTypeIndex.Value, customerNameManager.nameIdentifierId.Value);
            Game.Instance.InvokeGameEvent(GameEvent.CustomerDespawn, 1);
        }
    }

    /// <summary>
    /// Server only, in this order: timer first, then arrival at the seat, then arrival at the exit.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsServer)
        {
            HandleBadServiceTimer();
            CheckOnReachFeedPlace();
            CheckOnReachExit();
        }
    }

    /// <summary>
    /// Run away if the hostile and non-Passive creature is close by
    /// </summary>
    /// <param name="other">Collider of the Creature</param>
    private void OnTriggerEnter(Collider other)
    {
        // Fleeing changes networked state, so only the server decides it.
        if (!IsServer)
        {
            return;
        }

        // Flees only from a creature that is hostile, not passive and still alive, and only if not
        // already fleeing; both components are looked up on the collider's root object.
        if (CurrentState.Value != CustomerState.RunAway &&
            other.transform.root.TryGetComponent<CreatureHostile>(out var creatureHostile) &&
            other.transform.root.TryGetComponent<Vulnerable>(out var vulnerable) &&
            !creatureHostile.Passive &&
            vulnerable.hp.Value > 0)
        {
            RunAwayOnDanger();
        }
    }

    private IEnumerator EnableRunAvailability(int delay)
    {
        yield return new WaitForSeconds(delay);
        canRunAway = true;
    }


    /// <summary>
    /// Clearing canInteract anywhere, such as after the last item is served or on leaving, hides
    /// the popups on every peer.
    /// </summary>
    private void OnInteractAvailabilityChange(bool prevValue, bool newValue)
    {
        if (!newValue)
        {
            DisableServeAvailability();
        }
    }

    /// <summary>
    /// Do run away server logic
    /// </summary>
    public void RunAwayOnDanger()
    {
        // Cancels eating, rest, timer-refresh and get-up coroutines, so none of them acts after
        // the customer starts to flee.
        StopAllCoroutines();
        // RunAway and Exit match no case, so only the scream below plays.
        switch (CurrentState.Value)
        {
            case CustomerState.Idle:
            case CustomerState.WalkingToFeedPlace:
            case CustomerState.WalkingToExit: {
                
                // Idle or walking customers flee only after canRunAwayDelay seconds have passed.
                if (canRunAway)
                {
                    StartCoroutine(IERunAwayOnDanger(false));
                }
            }
                break;
            case CustomerState.WaitingForOrder:
            case CustomerState.WaitingForOrderTake:
            case CustomerState.DrunkSitting: {
                StartCoroutine(IERunAwayOnDanger(true));
            }
                break;
            case CustomerState.Eating: {
                // An eating customer drops its current dish first and clears CurrentDishId.
                PutAllDishesDownOnDanger();
                StartCoroutine(IERunAwayOnDanger(true));
            }
                break;
        }
        // Plays even when no flight was started.
        onSoundEvent?.Invoke(SoundEvent.Scream);
    }

    /// <summary>
    /// Do an order on the server if there ain't one
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TakeOrderServerRpc()
    {
        // Guards against repeated or simultaneous take requests from several clients.
        if (isOrderTaken) return;
        isOrderTaken = true;
        GenerateOrderItems();

        HandleTakeOrder();
        // The timer starts again from full once the order is known.
        RestartBadServiceTimerServerRpc();
    }

    private void GenerateOrderItems()
    {
        var orderItemsIds = OrdersManager.Instance.GetNewOrderItemsList();
        InitializeOrderItemsList(orderItemsIds);
    }

    public void InitializeOrderItemsList(List<ushort> localList)
    {
        // Each id goes both into the synced list and into OrdersManager under this customer's id;
        // RemoveOrder later undoes the second.
        for (var i = 0; i < localList.Count; i++)
        {
            OrderItemsIds.Add(localList[i]);
            OrdersManager.Instance.AddOrder(id.Value, localList[i]);
        }
    }

    private void HandleTakeOrder()
    {
        CurrentState.Value = CustomerState.WaitingForOrder;
        // Enables the one-time reroll on long press.
        allowedHoldAction.Value = HoldAction.RollOrder;
        Game.Instance.InvokeGameEvent(GameEvent.CustomerTookOrder);
        onSoundEvent?.Invoke(SoundEvent.Hello);
    }

    public void OnDishServed(ushort itemDataId)
    {
        // Runs before the timer reset below, so the reward and the just-in-time check use the time
        // left when the dish arrived.
        RemoveItemFromOrderList(itemDataId);

        // Increase the Drunk Chance for every drink
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData) && itemData.type == ItemData.Type.Drink) {
            currentDrunkChance += drunkChanceIncreasePerDrink;
        }
        
        // The timer is stopped while eating. When CheckOnEndOfRest returns to WaitingForOrder,
        // OnStateChanged restarts it.
        currentTimeUntilBadServiceExit = timeUntilBadServiceExit;
        customerView.badServiceTimerValue.Value = currentTimeUntilBadServiceExit;
        isBadServiceTimerEnabled = false;

        //start eating at the table
        if (CustomerCanStartEating())
            StartEating();
        
        Game.Instance.InvokeGameEvent(GameEvent.CustomerServed, id.Value);
        Game.Instance.InvokeGameEvent(GameEvent.DishServed, itemDataId);
        Game.Instance.InvokeGameEvent(GameEvent.CustomerServedWithDish, id.Value, itemDataId);
        
        onSoundEvent?.Invoke(SoundEvent.Thanks);
    }

    /// <summary>
    /// The customer starts eating only when not holding a dish and the seat has at least one served
    /// dish queued.
    /// </summary>
    private bool CustomerCanStartEating()
    {
        return CurrentDishId.Value == 0 && CurrentFeedPlace.servedDishesId.Count != 0;
    }

    /// <summary>
    /// Takes the oldest queued dish off the seat and marks it as being eaten. TakeDish, then
    /// PutDishDownAfterEating, later lead back into CheckOnEndOfRest.
    /// </summary>
    public void StartEating()
    {
        CurrentDishId.Value = CurrentFeedPlace.servedDishesId[0];
        CurrentFeedPlace.SetCurrentDish();
        CurrentFeedPlace.servedDishesId.Remove(CurrentFeedPlace.servedDishesId[0]);

        CurrentState.Value = CustomerState.Eating; //started eating process
        StartCoroutine(TakeDish());
    }

    private IEnumerator TakeDish()
    {
        // Waits three seconds before the take animation.
        yield return new WaitForSeconds(3.0f);
        customerAnimations.PlayTakeAnimation();

        StartCoroutine(StartPlayingRestAnimations());
        StartCoroutine(PutDishDownAfterEating());
    }

    private IEnumerator StartPlayingRestAnimations()
    {
        // Integer Random.Range excludes the upper bound; with maxRestAnimationDelay 15 the delay
        // is 8 to 14 seconds.
        var delay = UnityEngine.Random.Range(8, maxRestAnimationDelay);
        yield return new WaitForSeconds(delay);
        customerAnimations.PlayRestAnimation();
    }

    private IEnumerator PutDishDownAfterEating()
    {
        yield return new WaitForSeconds(eatingTime);
        PutDishDown();
    }


    private void PutAllDishesDownOnDanger()
    {
        customerAnimations.PutDishesDownOnDanger(CurrentDishId.Value);
        CurrentDishId.Value = 0;
    }

    /// <summary>
    /// Finishing a dish is the only point where the customer decides to eat again, wait or leave.
    /// </summary>
    private void PutDishDown()
    {
        CurrentDishId.Value = 0;
        customerAnimations.PutDishDown();
        CheckOnEndOfRest();
    }

    private void CheckOnEndOfRest()
    {
        // When nothing is queued and nothing is owed, the visit ends; the customer either gets
        // drunk and stays or leaves paid.
        if (CurrentFeedPlace.servedDishesId.Count == 0 && OrderItemsIds.Count == 0)
        {
            // If the last dish is eaten, the customer has a chance to become drunk
            if (CheckOnDrunk()) {
                // A drunk customer can be broomed out again.
                canDriveAway.Value = true;
                CurrentState.Value = CustomerState.DrunkSitting;
                IsDrunk = true;
                Game.Instance.InvokeGameEvent(GameEvent.CustomerGotDrunk, id.Value);
            }
            else
            {
                // Stops the repeating timer refresh and any pending rest animation before leaving.
                StopAllCoroutines();
                StartCoroutine(IEGetUpFromTable());
            }
        }
        else if (CustomerCanStartEating())
        {
            StartEating();
        }
        else if (OrderItemsIds.Count != 0)
        {
            // Items are still owed, so the customer waits again and OnStateChanged restarts the
            // timer.
            CurrentState.Value = CustomerState.WaitingForOrder;
        }
    }

    /// <summary>
    /// An integer roll from 0 to 100 inclusive succeeds when it is at or below currentDrunkChance,
    /// so 100 or more always succeeds.
    /// </summary>
    private bool CheckOnDrunk()
    {
        // Just a simple check with chance increasing with every drink served
        return UnityEngine.Random.Range(0, 101) <= currentDrunkChance;
    }

    //move to exit 
    private void CheckOnReachFeedPlace()
    {
        if (CurrentState.Value == CustomerState.WalkingToFeedPlace)
        {
            if (customerNavigation.IsReachFeedPlace())
            {
                // Both the seat's customer id and its reference must point here; otherwise the
                // seat went to someone else and the customer leaves.
                if (CurrentFeedPlace.currentCustomerId.Value == id.Value && CurrentFeedPlace.CurrentCustomer == this)
                {
                    SitOnPlace();
                    customerAnimations.CorrectSittingPose(CurrentFeedPlace);
                }
                else
                {
                    MoveToExit();
                }
            }
        }
    }

    private void SitOnPlace()
    {
        // Pushes the remaining time to the view once a second until StopAllCoroutines ends it.
        StartCoroutine(UpdateBadServiceTimer());
        CurrentState.Value = CustomerState.WaitingForOrderTake;
        canInteract.Value = true;
        customerNavigation.OnFeedPlaceSit();
        RestartBadServiceTimerServerRpc();
        Game.Instance.InvokeGameEvent(GameEvent.CustomerSat);
    }

    private void RemoveItemFromOrderList(ushort itemDataId)
    {
        // A dish served with 4.7 seconds left stores 4 and counts as just in time.
        lastServedDishTime = (int)currentTimeUntilBadServiceExit;

        CalculateReward(itemDataId);
        OrdersManager.Instance.RemoveOrder(id.Value, itemDataId);
        // NetworkList.Remove drops one matching entry, so a duplicate item stays owed.
        OrderItemsIds.Remove(itemDataId);

        if (OrderItemsIds.Count == 0)
        {
            canInteract.Value = false; //player no more can interact with him
        }

        if (lastServedDishTime <= 5)
        {
            Game.Instance.InvokeGameEvent(GameEvent.DishServedJustInTime, 0, 0);
        }
    }

    /// <summary>
    /// timerPercent is the share of the timer left. With timeUntilBadServiceExit 60 and 30 seconds
    /// left it is 0.5: exp and money use 0.5, and reputation gets 50.
    /// </summary>
    private void CalculateReward(int itemDataId)
    {
        var clampedLevelDependant = Mathf.Clamp(RecipeManager.Instance.GetRecipeDataByProductItemDataId((ushort)itemDataId).levelDependant, 1, 99);

        var healPercent = MessManager.Instance.GetCleanlinessPercent();
        var timerPercent = lastServedDishTime / timeUntilBadServiceExit;

        var exp = RecipeManager.Instance.GetItemExp((ushort)itemDataId, timerPercent);
        currentExpReward += exp;

        var money = RecipeManager.Instance.GetItemMoney((ushort)itemDataId, timerPercent);
        currentMoneyReward += money;

        GameStatus.Instance.UpdateReputationVariables(timerPercent * 100);
        GameStatus.Instance.UpdateTavernCleanliness(Mathf.RoundToInt(healPercent));
    }

    /// <summary>
    /// On a bad exit nothing is earned and reputation is fed 0; cleanliness is still reported.
    /// </summary>
    private void CalculateRewardOnBadService()
    {
        var healPercent = MessManager.Instance.GetCleanlinessPercent();

        GameStatus.Instance.UpdateReputationVariables(0f);
        GameStatus.Instance.UpdateTavernCleanliness(healPercent);
    }


    /// <summary>
    /// Clears canDriveAway first so the broom cannot interrupt the leaving; the payout comes after
    /// the three-second pause.
    /// </summary>
    private IEnumerator IEGetUpFromTable()
    {
        canDriveAway.Value = false;
        canInteract.Value = false;
        yield return new WaitForSeconds(3); //wait get up on his own for a bit 
        GameStatus.Instance.AddMoney(currentMoneyReward);
        GameStatus.Instance.AddExp((uint)currentExpReward);

        customerAnimations.PlayGetUpFromTableAnimation(out var delay);
        customerAnimations.LookForward();
        onSoundEvent?.Invoke(SoundEvent.Goodbye);
        yield return new WaitForSeconds(delay);
        
        MoveToExit();
    }

    /// <summary>
    /// Withdraws every owed item from OrdersManager. It walks backward but leaves the synced list
    /// unchanged, and there is no payout.
    /// </summary>
    private IEnumerator IEGetUpFromTableOnBadService()
    {
        for (var i = OrderItemsIds.Count - 1; i >= 0; i--)
        {
            OrdersManager.Instance.RemoveOrder(id.Value, OrderItemsIds[i]);
        }

        canDriveAway.Value = false;
        canInteract.Value = false;


        CalculateRewardOnBadService();


        customerAnimations.PlayGetUpFromTableAnimation(out var delay);
        onSoundEvent?.Invoke(SoundEvent.RageQuit);
        yield return new WaitForSeconds(delay);

        MoveToExit();
    }

    /// <summary>
    /// The RunAway state is set at once, so repeated triggers in OnTriggerEnter are ignored.
    /// </summary>
    private IEnumerator IERunAwayOnDanger(bool isSitting)
    {
        CurrentState.Value = CustomerState.RunAway;
        
        for (var i = OrderItemsIds.Count - 1; i >= 0; i--)
        {
            OrdersManager.Instance.RemoveOrder(id.Value, OrderItemsIds[i]);
        }
        canDriveAway.Value = false;
        canInteract.Value = false;

        CalculateRewardOnBadService();

        customerAnimations.HandleRunAwayAnimation(out var delay, isSitting);
        onSoundEvent?.Invoke(SoundEvent.RageQuit);
        yield return new WaitForSeconds(delay);
        // The state stays RunAway, which CheckOnReachExit also treats as heading out.
        RunAwayToExit();
    }

    //exit point
    //set walking state, set navigation target, remove previously occupied table place
    public void MoveToExit()
    {
        // IsDrunk changes how the customer walks out.
        customerNavigation.WalkToExit(IsDrunk);
        // Frees the seat by zeroing its customer id so it can be reassigned.
        if (CurrentFeedPlace != null)
            CurrentFeedPlace.currentCustomerId.Value = 0;
        CurrentFeedPlace = null;

        CurrentState.Value = CustomerState.WalkingToExit;
    }

    //exit point
    //set navigation target, remove previously occupied table place
    public void RunAwayToExit()
    {
        customerNavigation.RunToExit();
        if (CurrentFeedPlace != null)
            CurrentFeedPlace.currentCustomerId.Value = 0;
        CurrentFeedPlace = null;
    }

    //starting point
    //set walking state, set navigation target
    public void MoveToFeedPlace(Transform freeFeedPlace)
    {
        // Walking customers can be broomed away while on the way to the seat.
        customerNavigation.WalkToFeedPlace(freeFeedPlace);
        CurrentState.Value = CustomerState.WalkingToFeedPlace;
        canDriveAway.Value = true;
    }

    /// <summary>
    /// Despawning with true destroys the object; OnNetworkDespawn then releases the id and name.
    /// </summary>
    private void CheckOnReachExit()
    {
        if (CurrentState.Value == CustomerState.WalkingToExit || CurrentState.Value == CustomerState.RunAway)
        {
            if (customerNavigation.IsReachExit())
            {
                if(_debugLog)
                    Debug.Log($"Customer.CheckOnReachExit");
                CurrentState.Value = CustomerState.Exit;
                networkObject.Despawn(true);
            }
        }
    }

    /// <summary>
    /// Only the server resolves the id: it claims the seat, takes it off the free list and walks
    /// there. Clients ignore the change.
    /// </summary>
    public void OnFeedPlaceIdAssignedToCustomer(int prevId, int newId)
    {
        if (IsServer)
        {   //set feed place, remove it from the FeedPlacesManager list and set customer to the feed place
            CurrentFeedPlace = FeedPlacesManager.Instance.GetFeedPlaceData(newId);
            FeedPlacesManager.Instance.RemoveFeedPlaceFromList(CurrentFeedPlace);
            CurrentFeedPlace.currentCustomerId.Value = id.Value;
            MoveToFeedPlace(CurrentFeedPlace.transform);
        }
    }

    /// <summary>
    /// Runs on every peer. Animation and PreviousState are written only on the server, while the
    /// collider and UI update locally everywhere.
    /// </summary>
    public void OnStateChanged(CustomerState prevState, CustomerState newState)
    {
        if (IsServer)
        {
            customerAnimations.HandleAnimation(newState);
        }
        
        if (newState == CustomerState.WaitingForOrderTake)
        {
            CorrectColliderPositionOnSitDown();
            customerView.EnableNotServedIcon();
            customerView.EnableBadServiceBar();
            interactive.SetInteractParams(Interactive.Event.UseDown, true, "InteractiveTakeOrder");
        }

        if (newState == CustomerState.WalkingToExit)
        {
            CorrectColliderPositionOnGetUp();
        }

        if (newState == CustomerState.WaitingForOrder)
        {
            // Also fires after each dish when items remain, so waiting always starts with a full
            // timer.
            RestartBadServiceTimerServerRpc();
            interactive.SetInteractParams(Interactive.Event.UseDown, true, "InteractiveServeDish");
            // Sit-down UI is set only when arriving from the take-order state or on a client's
            // initial replay from Idle, not when returning from Eating.
            if (prevState == CustomerState.WaitingForOrderTake || prevState == CustomerState.Idle)
            {
                CorrectColliderPositionOnSitDown();
                customerView.EnableOrderItemsListPopup();
                customerView.EnableBadServiceBar();
                customerView.DisableNotServedIcon();
            }
        }

        if (newState == CustomerState.DrunkSitting) {
            if(IsServer)
                customerAnimations.PlayDrunkAnimation();
            customerView.EnableDrunkParticles();
        }

        // Update the previous state value
        if (IsServer)
        {
            // Storing the previous state lets clients joining later replay the last transition in
            // OnNetworkSpawn.
            PreviousState.Value = prevState;
        }
    }

    /// <summary>
    /// Only tool id 301 counts, and only while the customer is broomable and not eating. After two
    /// hits here the server is asked to drive the customer away.
    /// </summary>
    void InteractTool(ushort toolItemId) {

        // Is the customer idle/drunk sitting, interactable, not eating and touched with a broom?
        if(toolItemId == 301 && canDriveAway.Value && CurrentState.Value != CustomerState.Eating && broomHitsLeft > 0) {
            broomHitsLeft--;

            if(broomHitsLeft <= 0) {
                DriveAwayCustomerServerRpc();
            }
        }
    }

    /// <summary>
    /// Runs on the interacting client; each branch below checks its own condition, and any state
    /// change goes through a ServerRpc.
    /// </summary>
    public void Interact(Interactive.Event interactiveEvent, ushort itemDataId, uint itemId)
    {
        if (interactiveEvent == Interactive.Event.UseUp && IsPlayerCanServeDish())
        {
            ServeDishServerRpc(interactiveEvent, itemDataId, itemId);
        }

        if (interactiveEvent == Interactive.Event.UseUp && CurrentState.Value == CustomerState.WaitingForOrderTake)
        {
            TakeOrderServerRpc();
            customerAnimations.LookAtPlayer();
        }

        // allowedHoldAction is checked here for the prompt and again on the server to reject stale
        // requests.
        if (interactiveEvent == Interactive.Event.UseHold && allowedHoldAction.Value == HoldAction.RollOrder)
        {
            RollOrderServerRpc();
        }
        
        // Looking at a customer who can still be served opens the order popup; turning to the
        // player is skipped while walking out.
        if (interactiveEvent == Interactive.Event.LookOver && IsPlayerCanServeDish())
        {
            customerView.EnableOrderItemsListPopup();
            if(CurrentState.Value != CustomerState.WalkingToExit)
                customerAnimations.LookAtPlayer();
        }

        if (interactiveEvent == Interactive.Event.LookOut)
        {
            customerAnimations.LookOutPlayer();
        }
    }

    /// <summary>
    /// Runs on every peer when canInteract turns false. Networked flags change only on the server.
    /// </summary>
    private void DisableServeAvailability()
    {
        customerView.DisableAllPopups();
        isBadServiceTimerEnabled = false;
        interactive.IsPressAvailable = false;
        if (IsServer)
        {
            canDriveAway.Value = false;
            allowedHoldAction.Value = HoldAction.Unavailable;
        }
    }

    /// <summary>
    /// The coroutine starts once, when the time crosses zero; after that the &gt; 0 check skips
    /// every later tick.
    /// </summary>
    private void HandleBadServiceTimer()
    {
        if (!isBadServiceTimerEnabled) return;

        if (currentTimeUntilBadServiceExit > 0)
        {
            currentTimeUntilBadServiceExit -= Time.deltaTime;
            if (currentTimeUntilBadServiceExit <= 0)
            {
                StartCoroutine(IEGetUpFromTableOnBadService());
            }
        }
    }

    /// <summary>
    /// The seat does the serving, with the sender's client id so the dish comes from the right
    /// player.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ServeDishServerRpc(Interactive.Event interactiveEvent, ushort itemDataId, uint itemId, ServerRpcParams serverRpcParams = default)
    {
        // The seat takes the dish from the sender's inventory and serves it to its customer.
        CurrentFeedPlace.Interact(interactiveEvent, itemDataId, itemId, serverRpcParams.Receive.SenderClientId);
    }

    /// <summary>
    /// The server also calls this directly; there it runs locally.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void RestartBadServiceTimerServerRpc()
    {
        currentTimeUntilBadServiceExit = timeUntilBadServiceExit;
        isBadServiceTimerEnabled = true;
        customerView.EnableBadServiceBar();
    }

    /// <summary>
    /// The server checks again because the client's check used its own broom count and state.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void DriveAwayCustomerServerRpc()
    {
        if (!canDriveAway.Value || CurrentState.Value == CustomerState.Eating) return;

        // A customer still walking to the seat just turns round; a seated one goes through the
        // bad-service exit.
        if (CurrentState.Value == CustomerState.WalkingToFeedPlace)
        {
            canDriveAway.Value = false;
            canInteract.Value = false;
            MoveToExit();
            onSoundEvent?.Invoke(SoundEvent.RageQuit);
        }
        else {
            if(CurrentState.Value == CustomerState.DrunkSitting) {
                Game.Instance.InvokeGameEvent(GameEvent.DrunkCustomerBanish, id.Value);
                Game.Instance.InvokeGameEvent(GameEvent.CustomerEvent, 9);
            }

            // Stops eating and rest coroutines before the rage-quit sequence.
            StopAllCoroutines();
            StartCoroutine(IEGetUpFromTableOnBadService());
            onSoundEvent?.Invoke(SoundEvent.RageQuit);
        }

    }
    
    //This function creates new orders 
    [ServerRpc(RequireOwnership = false)]
    private void RollOrderServerRpc()
    {
        // Cleared before rerolling so a second hold cannot reroll again.
        if (allowedHoldAction.Value != HoldAction.RollOrder) return;

        allowedHoldAction.Value = HoldAction.Unavailable;
        
        // The new order has as many items as the one still owed.
        var newOrder = OrdersManager.Instance.GetRolledOrderItemsList(OrderItemsIds.Count);
        
        
        // Goes backward so removing entries does not skip any.
        for (var i = OrderItemsIds.Count - 1; i >= 0; i--)
        {
            OrdersManager.Instance.RemoveOrder(id.Value, OrderItemsIds[i]);
            OrderItemsIds.Remove(OrderItemsIds[i]);
        }

        InitializeOrderItemsList(newOrder);
    }

    /// <summary>
    /// Only the server subscribes. On closing, only customers not yet seated are sent home; seated
    /// ones finish their visit.
    /// </summary>
    public void OnTavernClose(bool prevStateTabletValue, bool newStateTabletValue)
    {
        if (!newStateTabletValue)
        {
            if (CurrentState.Value == CustomerState.Idle || CurrentState.Value == CustomerState.WalkingToFeedPlace)
            {
                MoveToExit();
            }
        }
    }


    private void OnHoldActionChange(HoldAction prevValue, HoldAction newValue)
    {
        if (newValue == HoldAction.Unavailable)
        {
            interactive.IsHoldAvailable = false;
        }

        // Shows the order and timer and enables the change-order hold prompt.
        if (newValue == HoldAction.RollOrder)
        {
            customerView.EnableOrderItemsListPopup();
            customerView.EnableBadServiceBar();
            interactive.SetInteractParams(Interactive.Event.UseHold, true, "InteractiveChangeOrder");
        }
    }

    /// <summary>
    /// Each pass yields a fresh nested run of itself, so it repeats every second until stopped.
    /// </summary>
    private IEnumerator UpdateBadServiceTimer()
    {
        yield return new WaitForSeconds(1);
        customerView.badServiceTimerValue.Value = currentTimeUntilBadServiceExit;
        yield return UpdateBadServiceTimer();
    }

    /// <summary>
    /// Both are needed: items owed and interaction enabled by the server.
    /// </summary>
    public bool IsPlayerCanServeDish()
    {
        return OrderItemsIds.Count != 0 && canInteract.Value;
    }

    public void LookAtOtherCustomer(int newId)
    {
        customerAnimations.LookAtOtherCustomer(newId);
    }

    /// <summary>
    /// Moves the capsule back to match the sitting pose; CorrectColliderPositionOnGetUp restores
    /// it.
    /// </summary>
    private void CorrectColliderPositionOnSitDown()
    {
        customerCollider.center = new Vector3(0,1,-0.35f);
    }
    
    private void CorrectColliderPositionOnGetUp()
    {
        customerCollider.center = new Vector3(0,1,0);
    }

    /// <summary>
    /// Editor context-menu helper that prints each owed item id with its index.
    /// </summary>
    [ContextMenu(nameof(LogOrderContent))]
    public void LogOrderContent()
    {
        for (var i = 0; i < OrderItemsIds.Count; i++)
        {
            Debug.Log(i + " item| Item id: " + OrderItemsIds[i]);
        }
    }
}

/*
 * Plays the game as a player would, by console lines passed to Program.Line, key presses and
 * engine runs, and then checks the bag, chests, shop, tavern guests and food menu through the
 * managers' state and the UI's texts and sprites. Since xUnit makes a new instance for each test,
 * the constructor hosts a new game before every test. The helpers read a container cell as "Name
 * xN", put items straight into the bag, list the icons of a grid, open the tavern and wait for a
 * seated guest, and walk up to one chosen guest.
 */
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The bag, chests, the shop, customers from the door to the bill, orders and the food menu, as the player does them.</summary>
public class EconomyTests : World {
    public EconomyTests() => HostNewGame();

    /// <summary>
    /// The local player's own container; Give writes to it and most At checks read it.
    /// </summary>
    static ContainerNet Bag => PlayerInventory.Instance.inventory;
    static GameStatus Status => GameStatus.Instance;

    /// <summary>What a container holds at a place: "Carrot x10", or "" when empty.</summary>
    static string At(ContainerNet container, ushort place) {
        var item = container.GetItemByPlace(place);
        // An item id of 0 marks an empty cell. Otherwise the name comes from the item data whose
        // id equals the item's dataId, so First throws when no data matches. A cell holding Carrot
        // data with amount 10 reads "Carrot x10".
        return item.id == 0 ? "" : $"{ItemManager.Instance.itemDataHub.itemData.First(d => d.id == item.dataId).name} x{item.amount}";
    }

    static void Give(string itemName, ushort amount) {
        // First throws for a name no item data has, and the Assert fails the test when the bag
        // refuses the item; the out value is discarded.
        var data = ItemManager.Instance.itemDataHub.itemData.First(i => i.name == itemName);
        Assert.True(Bag.AddNewItem(new Item(data) { amount = amount }, out _, true));
    }

    /// <summary>The item icons a grid's cells show.</summary>
    static string[] Shown(string grid) =>
        GameObject.Find(grid).GetComponentsInChildren<ContainerItemUI>().Select(c => c.GetComponent<Image>().sprite.name).ToArray();

    /// <summary>The tavern opened at its sign, and the first guest come in and seated.</summary>
    static Customer SeatedGuest() {
        Program.Line("go TavernStateTablet");
        Program.Line("key E");
        Assert.True(Status.isTavernOpen.Value);
        // Waits, with a bound of 3000, until at least one customer is waiting for its order to be
        // taken, and fails the test if none is.
        Assert.True(Engine.RunUntil(() => CustomersManager.Instance.CustomersList.Values.Any(c => c.CurrentState.Value == CustomerState.WaitingForOrderTake), 3000));
        // The guest settles on the seat.
        Engine.RunSeconds(2f);
        // When several guests wait, the first in the dictionary's order is taken, which may not be
        // the one the wait above saw first.
        return CustomersManager.Instance.CustomersList.Values.First(c => c.CurrentState.Value == CustomerState.WaitingForOrderTake);
    }

    /// <summary>The player walks up to this guest (the n-th of the guests by name).</summary>
    static void GoTo(Customer guest) {
        // Finds the guest's place among the objects named "Customer(Clone)", in the order
        // FindObjectsOfType gives them. The go target counts from 1, so index 0 becomes
        // Customer#1. A guest that is not found gives -1 and so Customer#0.
        int n = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Customer(Clone)").Select(t => t.gameObject).ToList().IndexOf(guest.gameObject);
        Program.Line($"go Customer#{n + 1}");
    }

    [Fact]
    public void ThePlayerPicksAnItemUpWithEAndDropsItWithG() {
        Program.Line("is 2");
        Program.Line("go Collectible");
        Program.Line("key E");
        // Picking up moves the whole collectible into bag cell 0 and removes it from the manager;
        // G later puts it back as a single collectible.
        Assert.Equal("Carrot x10", At(Bag, 0));
        Assert.Empty(CollectibleManager.Instance.collectibles);
        Program.Line("key G");
        Assert.Equal("", At(Bag, 0));
        Assert.Single(CollectibleManager.Instance.collectibles);
    }

    [Fact]
    public void APickupIntoANearlyFullBagTellsTheAmountTaken() {
        // Seven carrots in cell 0 and nine axes leave the pickup room only on the carrot stack. It
        // takes 3 of the collectible's carrots (7 + 3 = 10), so ItemAdded reports 3 and the panel
        // shows "3 Carrot".
        Give("Carrot", 7);
        for (int i = 0; i < 9; i++) Give("Axe", 1);
        int added = 0;
        // Keeps the value of the last ItemAdded event raised.
        Game.Instance.onGameEvent += (e, obj, value) => { if (e == GameEvent.ItemAdded) added = value; };
        Program.Line("is 2");
        Program.Line("go Collectible");
        Input.Press(KeyCode.E);
        Engine.Frame();
        Input.Release(KeyCode.E);
        Assert.Equal("Carrot x10", At(Bag, 0));
        Assert.Equal(3, added);
        Assert.Equal("3 Carrot", NewItemsPanel.Instance.GetComponentInChildren<TextMeshProUGUI>().text);
    }

    [Fact]
    public void AMoneyPickupAddsItsGoldAndIsGone() {
        Program.Line("go CollectibleMoney");
        Program.Line("key E");
        // The money pickup adds no item; the collectible's object is destroyed, so Find gives
        // null.
        Assert.Equal(100UL, Status.money.Value);
        Assert.Null(GameObject.Find("CollectibleMoney"));
    }

    [Fact]
    public void TheBagTabShowsTheBagAfterTheScreenFirstOpenedOnAnotherTab() {
        // F1 pressed twice opens the screen on another tab and closes it again, so the Tab below
        // is not the screen's first opening.
        Program.Line("key F1");
        Program.Line("key F1");
        Program.Line("is 2");
        Program.Line("go Collectible");
        Program.Line("key E");
        Assert.Empty(CollectibleManager.Instance.collectibles);
        Program.Line("key Tab");
        Assert.Equal("10", GameObject.Find("Bag").GetComponentInChildren<TextMeshProUGUI>().text);
    }

    [Fact]
    public void TheBagTabShowsTheCellsThatADragMovesStacksAndSwapsAndSortPacks() {
        Give("Carrot", 4);
        Give("Carrot", 3);
        Give("Axe", 1);
        Program.Line("key Tab");
        Assert.Equal(new[] { "Carrot", "Carrot", "Axe" }, Shown("Bag"));
        // The backpack grid is bound to the bag's own container instance, so cells changed through
        // the UI are the same ones that At reads.
        Assert.Same(Bag, GameObject.Find("Backpack").GetComponent<ContainerUI>().container);
        // Dropping the 4 carrots on the stack of 3 merges them: cell 1 then holds 4 + 3 = 7. The
        // next drag swaps that stack with the axe, and dropping the axe on the grid itself puts it
        // in cell 5.
        Program.Line("drag Carrot Carrot#2");
        Assert.Equal("Carrot x7", At(Bag, 1));
        Program.Line("drag Carrot Axe");
        Assert.Equal("Axe x1", At(Bag, 1));
        Program.Line("drag Axe Bag");
        Assert.Equal("Axe x1", At(Bag, 5));
        Program.Line("Sort");
        Assert.Equal(new[] { "Axe x1", "Carrot x7" }, new[] { At(Bag, 0), At(Bag, 1) });
    }

    [Fact]
    public void AChestOpenedWithEShowsItsItemsAndTakeAllEmptiesItIntoTheBag() {
        Program.Line("go Chest");
        Program.Line("key E");
        // Opening a chest switches the player's inventory into its Storage state. TakeAll then
        // moves the chest's items into bag cells 0 and 1 in the chest's order and leaves the
        // opened container empty.
        Assert.Equal(PlayerInventory.State.Storage, PlayerInventory.Instance.state);
        Assert.Equal(new[] { "Bowl", "Axe" }, Shown("ChestItems"));
        Program.Line("TakeAll");
        Assert.Equal(new[] { "Bowl x5", "Axe x1" }, new[] { At(Bag, 0), At(Bag, 1) });
        Assert.True(PlayerInventory.Instance.extContainer.IsEmpty());
    }

    [Fact]
    public void ASharedChestOpensThroughItsShelfAndItsItemsDragIntoTheBag() {
        Program.Line("go SharedChest");
        Program.Line("key E");
        var store = ContainerManager.Instance.chestContainers[0];
        // The shared chest opens the manager's first chest container rather than a container on
        // the chest object.
        Assert.Same(store, PlayerInventory.Instance.extContainer);
        Program.Line("drag Carrot Carrot#2");
        Assert.Equal("Carrot x7", At(store, 1));
        Program.Line("drag Carrot Hotbar");
        // A drop on the hotbar grid lands in bag cell 5, and it empties the chest's store.
        Assert.Equal("Carrot x7", At(Bag, 5));
        Assert.True(store.IsEmpty());
    }

    [Fact]
    public void ABagKeptForAPlayerWhoIsAwayOpensAtItsChest() {
        Program.Line("connect Guest");
        Program.Line("is 2");
        // The guest picks the carrots up (what its client asks the host).
        CollectibleManager.Instance.collectibles.Values.Single().PickupServerRpc(new ServerRpcParams { Receive = { SenderClientId = 1 } });
        var kept = ContainerManager.Instance.playerContainers[1];
        Program.Line("go PlayerChest1");
        Program.Line("key E");
        // While the guest is still connected its chest stays shut; only after disconnect 1 does it
        // open onto the kept container and its carrots.
        Assert.Null(PlayerInventory.Instance.extContainer);
        Program.Line("disconnect 1");
        Program.Line("go PlayerChest1");
        Program.Line("key E");
        Assert.Same(kept, PlayerInventory.Instance.extContainer);
        Assert.Equal("Carrot x10", At(kept, 0));
    }

    [Fact]
    public void AChestsStartItemsAreItsOwnAndAKeptChestIsFoundByItsId() {
        var chest = GameObject.Find("Chest").GetComponent<ContainerNet>();
        var store = ContainerManager.Instance.chestContainers[0];
        foreach (var c in new[] { chest, store })
            Assert.All(c.items.AsEnumerable(), i => Assert.Equal(c.id.Value, ItemManager.Instance.GetItemContainer(i.id)));
        // The lookup by id value gives back the very same container instance.
        Assert.True(ContainerManager.Instance.GetContainer(store.id.Value, out var found));
        Assert.Same(store, found);
    }

    [Fact]
    public void TheShopBoardOpensTheShopWhereTheMoneyBuysAndABagItemSells() {
        Program.Line("ma 20");
        Program.Line("go ShopBoard");
        Program.Line("key E");
        Program.Line("Consumables");
        Program.Line("Carrot/Buy");
        // Buying carrots costs 2 and gives a stack of 10: 20 - 2 = 18. Selling that stack by right
        // click brings back the 2, giving 20 again, and empties cell 0.
        Assert.Equal(18UL, Status.money.Value);
        Assert.Equal("Carrot x10", At(Bag, 0));
        Program.Line("Sell");
        Program.Line("rclick Shop/Bag/Carrot");
        Assert.Equal(20UL, Status.money.Value);
        Assert.Equal("", At(Bag, 0));

        // The grocery and furniture tabs sell theirs.
        Program.Line("ma 23");
        foreach (var line in new[] { "Grocery", "Bread/Buy", "Furniture", "Table/Buy" }) Program.Line(line);
        Assert.Equal(new[] { "Bread x10", "Table x1" }, new[] { At(Bag, 0), At(Bag, 1) });
    }

    [Fact]
    public void AGuestComesToTheOpenTavernOrdersIsServedEatsPaysAndLeaves() {
        var guest = SeatedGuest();
        GoTo(guest);
        Program.Line("key E");
        // Taking the order gives recipe id 1, which both the order desk and the popup above the
        // guest show as "Stew".
        Assert.Equal(new ushort[] { 1 }, guest.OrderItemsIds.AsEnumerable());
        Assert.Equal("Stew", GameObject.Find("OrderDesk").GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal("Stew", guest.GetComponentInChildren<OrderPopupItem>().GetComponentInChildren<TextMeshProUGUI>().text);

        Program.Line("is 1");
        Program.Line("go Collectible");
        Program.Line("key E");
        ulong money = Status.money.Value;
        GoTo(guest);
        Program.Line("key E");
        Assert.Equal(CustomerState.Eating, guest.CurrentState.Value);
        // The check uses Unity's object test: a guest whose object is destroyed counts as false,
        // so the wait ends when the guest has left the scene.
        Assert.True(Engine.RunUntil(() => !guest, 3000), "the guest leaves");
        // Serving and paying adds exactly 14 to the money held before the guest was served.
        Assert.Equal(money + 14, Status.money.Value);
        // The dirty bowl stays on the table.
        Assert.Contains(CollectibleManager.Instance.collectibles.Values, c => c.item.Value.dataId == 107);
    }

    [Fact]
    public void AGuestNotServedLeavesWithoutPaying() {
        var guest = SeatedGuest();
        GoTo(guest);
        Program.Line("key E");
        ulong money = Status.money.Value;
        // Waits exactly the guest's own bad-service time after the order is taken; by then the
        // guest walks to the exit and the money is unchanged.
        Engine.RunSeconds(guest.timeUntilBadServiceExit);
        Assert.Equal(CustomerState.WalkingToExit, guest.CurrentState.Value);
        Assert.Equal(money, Status.money.Value);
    }

    [Fact]
    public void TwoStrokesOfTheBroomDriveASeatedGuestOut() {
        Give("Broom", 1);
        var guest = SeatedGuest();
        GoTo(guest);
        Program.Line("key Mouse0 1.2");
        // The guest is walking to the exit straight after this one key line, with no extra run
        // time.
        Assert.Equal(CustomerState.WalkingToExit, guest.CurrentState.Value);
    }

    [Fact]
    public void AGuestRunsFromAHostileCreature() {
        var guest = SeatedGuest();
        GoTo(guest);
        Program.Line("scr 1");
        // Waits, with a bound of 1500, for the guest to switch to RunAway after scr 1.
        Assert.True(Engine.RunUntil(() => guest.CurrentState.Value == CustomerState.RunAway, 1500), "the boar comes near and the guest runs");
    }

    [Fact]
    public void TheMenuBoardsToggleAddsADishToTheMenuAndTakesItOff() {
        Program.Line("go FoodMenuBoard");
        Program.Line("key E");
        Program.Line("Stew/Toggle");
        // One toggle puts recipe id 1, the Stew a guest orders, on the menu; a second toggle takes
        // it off and leaves the menu empty.
        Assert.Equal(new ushort[] { 1 }, RecipeManager.Instance.menuRecipes.AsEnumerable());
        Program.Line("Stew/Toggle");
        Assert.Empty(RecipeManager.Instance.menuRecipes.AsEnumerable());
    }

    [Fact]
    public void AGuestOrdersTheSoupWhenTheMenuHoldsItOnceItsScrollIsFound() {
        foreach (var line in new[] { "go RecipeScroll", "key E", "go FoodMenuBoard", "key E", "Soup/Toggle", "key Escape" }) Program.Line(line);
        var guest = SeatedGuest();
        GoTo(guest);
        Program.Line("key E");
        // After the scroll is picked up and Soup is toggled onto the menu, the guest orders recipe
        // id 46.
        Assert.Equal(new ushort[] { 46 }, guest.OrderItemsIds.AsEnumerable());
    }

    [Fact]
    public void TheTavernStartsAsCleanAsItsMessIs() {
        // The opening cleanliness must equal the percent MessManager computes from the mess
        // present at the start.
        Assert.Equal(MessManager.Instance.GetCleanlinessPercent(), Status.cleanliness.Value);
    }
}

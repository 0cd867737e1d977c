// The game scene's economy: the items' icons, the bag's and an opened chest's grids, a chest, a shared chest, the
// players' kept bags' chests, the shop with its board, the open/close sign, the customers' pacing, orders with their
// desk of stickers, the dish served on the table, and the food menu with its board. Wired as the inspector would wire
// them; built after the HUD.
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    static void EconomyScene(ItemData[] items, Func<string, ItemData> item, RecipeData stew) {
        // Placeholder icons named after their items: the cells, shop tiles, stickers and popups show them.
        foreach (var data in items) data.icon = new Sprite { name = data.name };
        item("Stew").netPrefab = Engine.NewPrefab("StewDish", typeof(NetworkObject));
        var ui = hudRoot.GetComponent<PlayerUI>();

        // The bag's tab sorts its bag. Beside the hotbar, the backpack: the bag's places after the hotbar's ten (the
        // players' bags here have none). An opened chest shows above the hotbar, with sort and take-all.
        var bag = hudRoot.Find("InfoScreen/InventoryPanel/Bag").GetComponent<ContainerUI>();
        Btn(bag.transform.parent, "Sort", bag.Sort);
        var backpack = Grid(hudRoot.Find("Game"), "Backpack", hudCell);
        backpack.size = new Vector2Int(10, 1);
        backpack.offset = 10;
        Set(ui, "invBP", backpack);
        var storage = StatePanel(PlayerInventory.State.Storage, "Storage");
        var chestGrid = Grid(storage, "ChestItems", hudCell);
        Set(ui, "invExt", chestGrid);
        Btn(storage, "Sort", chestGrid.Sort);
        Btn(storage, "TakeAll", chestGrid.TakeAll);

        // A chest of its own, opened with E; and the store room's chest, kept by ContainerManager, that a shelf opens.
        var chest = Prop<ContainerNet>("Chest", new Vector3(4, 0.5f, -3), "Chest", "InteractiveOpen");
        Set(chest, "interactive", chest.GetComponent<Interactive>());
        chest.initSize = new Vector2Int(5, 2);
        chest.initItems = new[] { new Item(item("Bowl")), new Item(item("Axe")) };
        var store = Obj<ContainerNet>();
        store.name = "StoreRoom";
        store.initSize = new Vector2Int(5, 2);
        store.initItems = new[] { new Item(item("Carrot")) { amount = 4 }, new Item(item("Carrot")) { amount = 3 } };
        Set(store, "_manualRegister", true);
        var containers = UnityEngine.Object.FindObjectOfType<ContainerManager>();
        containers.chestContainers = new[] { store };
        var shelf = Prop<ContainerRef>("SharedChest", new Vector3(-4, 0.5f, -3), "SharedChest", "InteractiveOpen");
        Set(shelf, "_interactive", shelf.GetComponent<Interactive>());
        shelf.containerId.Value = 5;
        // A chest per player index: the bag kept for a player who is away opens at its chest.
        for (byte i = 0; i < containers.playerContainers.Length; i++) {
            var kept = Prop<PlayerContainerRef>("PlayerChest" + i, new Vector3(-6 - 1.5f * i, 0.5f, -3), "PlayerChest", "InteractiveOpen");
            Set(kept, "_interactive", kept.GetComponent<Interactive>());
            Set(kept, "playerIndex", i);
        }

        Shop();
        Board("ShopBoard", new Vector3(6, 1, 2), PlayerInventory.State.Shop);

        // The open/close sign: E flips it, and the tavern opens or closes; a quest's task marks it by its type.
        var sign = Prop<TavernStateTablet>("TavernStateTablet", new Vector3(-3, 1, 3), "OpenCloseSign", "InteractiveFlip");
        Set(sign.GetComponent<Interactive>(), "_isPressAvailable", true);
        sign.gameObject.AddComponent<InteractiveObject>().type = InteractiveObject.Type.OpenCloseBoard;
        var model = Child<Animator>(sign.transform, "Model");
        Set(sign, "animator", model);
        Set(sign, "animListener", model.gameObject.AddComponent<AnimListener>());
        Set(sign, "hitParticles", Child<ParticleSystem>(sign.transform, "Particles"));

        // Guests come every 20 to 40 s (less 7 s a player), now and then a few together.
        var customers = UnityEngine.Object.FindObjectOfType<CustomersManager>();
        Set(customers, "minDelayBetweenSpawn", 20);
        Set(customers, "maxDelayBetweenSpawn", 40);
        Set(customers, "burstSpawnChance", 10);
        Set(customers, "maxBurstSpawnedCustomers", 3);

        // Orders: the dish a guest asks for when the menu is empty, and the desk's stickers of the open orders.
        var orders = Obj<OrdersManager>();
        Set(orders, "defaultDishRecipe", stew);
        var desk = Obj<OrderStickersDesk>();
        desk.name = "OrderDesk";
        desk.transform.position = new Vector3(3, 1, 3);
        var sticker = Engine.NewPrefab("OrderSticker", typeof(RectTransform), typeof(Image), typeof(OrderSticker)).GetComponent<OrderSticker>();
        Set(sticker, "stickerIcon", sticker.GetComponent<Image>());
        Set(sticker, "stickerText", Child<TextMeshProUGUI>(sticker.transform, "Text"));
        Set(desk, "orderStickerPrefab", sticker);
        Set(desk, "stickersPanel", Child<RectTransform>(desk.transform, "Stickers"));

        FoodMenu();
        Board("FoodMenuBoard", new Vector3(-6, 1, 2), PlayerInventory.State.FoodMenu);
    }

    /// <summary>A thing the player uses with E: its script on an object with a box on the Interactive layer, and its prompt.</summary>
    static T Prop<T>(string name, Vector3 position, string title, string press) where T : Component {
        var prop = Obj<T>();
        prop.name = name;
        prop.transform.position = position;
        prop.gameObject.layer = LayerMask.NameToLayer("Interactive");
        prop.gameObject.AddComponent<BoxCollider>();
        var interactive = prop.gameObject.AddComponent<Interactive>();
        Set(interactive, "_objectTitle", title);
        Set(interactive, "_pressDescr", press);
        return prop;
    }

    /// <summary>A board that opens a panel: E puts the player in its state.</summary>
    static void Board(string name, Vector3 position, PlayerInventory.State state) {
        var board = Prop<PlayerStateSwitch>(name, position, name, "InteractiveOpen");
        board.interactive = board.GetComponent<Interactive>();
        board.state = state;
    }

    /// <summary>The shop (ShopUI): a tab each for groceries, consumables and furniture, each with its tiles, one to sell,
    /// and beside them the bag, whose items a right click sells.</summary>
    static void Shop() {
        var panel = StatePanel(PlayerInventory.State.Shop, "Shop");
        var shop = panel.gameObject.AddComponent<ShopUI>();
        var panels = Tabs(shop, panel, typeof(ShopUI.State));
        Set(shop, "groceryCont", panels[0]);
        Set(shop, "consumablesCont", panels[1]);
        Set(shop, "furnitureCont", panels[2]);
        Set(shop, "decorCont", Child<RectTransform>(panels[2], "Decor"));
        shop.invBP = Grid(panel, "Bag", hudCell);
        Set(shop, "moneyText", Child<TextMeshProUGUI>(panel, "Money"));
        Set(shop, "shopItemPool", Panel(panel, "Pool"));
        Set(shop, "_gpHint", Panel(panel, "GamepadHint").gameObject);
        Set(shop, "_gpHintBuy", Panel(panel, "GamepadHintBuy").gameObject);

        // A tile: its item's name (first, its label), icon, stack and price, the buy button, the lock, the marks.
        var tile = Engine.NewPrefab("ShopItem", typeof(RectTransform), typeof(Image), typeof(ShopItemUI)).GetComponent<ShopItemUI>();
        Set(tile, "title", Child<TextMeshProUGUI>(tile.transform, "Title"));
        Set(tile, "backImage", tile.GetComponent<Image>());
        Set(tile, "icon", Child<Image>(tile.transform, "Icon"));
        Set(tile, "amount", Child<TextMeshProUGUI>(tile.transform, "Amount"));
        Set(tile, "price", Child<TextMeshProUGUI>(tile.transform, "Price"));
        var buy = Btn(tile.transform, "Buy");
        Set(tile, "buttonBuy", buy);
        Set(tile, "buyButtonGroup", buy.gameObject);
        var locked = Panel(tile.transform, "Lock");
        Set(tile, "lockGroup", locked.gameObject);
        Set(tile, "lockLevel", Child<TextMeshProUGUI>(locked, "Level"));
        Set(tile, "selectedGO", Panel(tile.transform, "Selected").gameObject);
        Set(tile, "newSign", Panel(tile.transform, "New").gameObject);
        var arrow = Child<Image>(tile.transform, "QuestArrow");
        arrow.gameObject.SetActive(false);
        Set(tile, "_questTaskArrow", arrow);
        Set(shop, "shopItemUI", tile);
    }

    /// <summary>The food menu (FoodMenuUI): the open dishes' rows, each with its toggle, and a tab per kind of dish.</summary>
    static void FoodMenu() {
        var panel = StatePanel(PlayerInventory.State.FoodMenu, "FoodMenu");
        var menu = panel.gameObject.AddComponent<FoodMenuUI>();
        var scroll = Child<ScrollRect>(panel, "Scroll");
        var auto = scroll.gameObject.AddComponent<AutoScrollRect>();
        auto.scrollRect = scroll;
        auto.viewportRectTransform = (RectTransform)scroll.transform;
        auto.contentRectTransform = Child<RectTransform>(scroll.transform, "Dishes");
        Set(menu, "itemMenuView", auto.contentRectTransform);
        Set(menu, "_autoScrollRect", auto);
        Set(menu, "stateButtons", new[] { "All", "Boiled", "Fried", "Baked", "Drinks" }.Select(n => Btn(panel, n)).ToArray());
        Set(menu, "buttonFontColor", Color.white);
        Set(menu, "buttonSelFontColor", Color.yellow);
        Set(menu, "_gpHint", Panel(panel, "GamepadHint").gameObject);

        // A row: the dish's name (first, its label), icon, reward and exp, its toggle on the menu.
        var row = Engine.NewPrefab("MenuRow", typeof(RectTransform), typeof(RecipeMenuElement)).GetComponent<RecipeMenuElement>();
        Set(row, "_name", Child<TextMeshProUGUI>(row.transform, "Name"));
        Set(row, "_icon", Child<Image>(row.transform, "Icon"));
        Set(row, "_reward", Child<TextMeshProUGUI>(row.transform, "Reward"));
        Set(row, "_variety", Child<TextMeshProUGUI>(row.transform, "Exp"));
        Set(row, "toggle", Tog(row.transform, "Toggle"));
        Set(row, "selectedGO", Panel(row.transform, "Selected").gameObject);
        Set(menu, "recipeMenuElement", row);
    }
}

// The game scene's devices and the panels they open, wired as the inspector would wire them: the stove with its
// firebox (CookUI), the workbench with its forge (CraftUI), the item places, the combiner's juice table, the shelf,
// the water tap, the chopping block, the carrot crate and the serving table; the sink with its washing minigame, the
// auto dishwasher, the grape basket and the wine press; the alchemy lab (LabUI), the info screen's recipe book and
// a secret recipe's scroll. The data they need (items and recipes in Assets/) gets its references here. Each part
// the player looks at is an object of its own with its collider on the Interactive layer; the devices stand in rows
// east of the players' spawn: cooking and item devices at z = -6, washing and wine at z = -12, the lab at z = -18.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes {
    static void DevicesScene(ItemData[] items, RecipeData[] recipes) {
        ItemData Item(string name) => items.First(i => i.name == name);
        // The references between the assets: a placeholder icon named for each item (what a bag's cell shows), the
        // clean and dirty containers, the models an item place shows, the dishes' networked models.
        foreach (var item in items) {
            if (item.icon == null) item.icon = new Sprite { name = item.name };
            if (item.netPrefab == null && item.type is ItemData.Type.FoodSpoon or ItemData.Type.FoodFork or ItemData.Type.Drink)
                item.netPrefab = Engine.NewPrefab(item.name + "Dish", typeof(NetworkObject));
        }
        foreach (var (item, container) in new[] { ("Stew", "Bowl"), ("Soup", "Bowl"), ("Juice", "Bottle"), ("Water", "Bottle"), ("Wine", "Bottle"),
            ("DirtyMug", "Mug"), ("DirtyPlate", "Plate"), ("DirtyBowl", "Bowl") })
            Item(item).containerClean = Item(container);
        foreach (var name in new[] { "Log", "Carrot", "Onion" }) Item(name).tpPrefab ??= Engine.NewPrefab(name + "Tp");
        // The recipes make the item of their name. The stew cooks in two stages: the carrots, then the onion; the soup in one.
        RecipeData Recipe(string name, params (string item, byte amount)[] ingredients) {
            var recipe = recipes.First(r => r.name == name);
            recipe.itemData ??= Item(name);
            foreach (var (item, amount) in ingredients) recipe.ingredients.Add(Item(item), amount);
            return recipe;
        }
        var stew = Recipe("Stew", ("Onion", 1));
        stew.ingredientsByStages = new[] { new RecipeData.ItemDataByte(), new RecipeData.ItemDataByte() };
        stew.ingredientsByStages[0].Add(Item("Carrot"), 2);
        stew.ingredientsByStages[1].Add(Item("Onion"), 1);
        var plank = Recipe("Plank", ("Log", 3));
        var juice = Recipe("Juice", ("Carrot", 2));
        var salad = Recipe("Salad", ("Carrot", 1), ("Onion", 1));
        Recipe("Elixir", ("Herb", 1), ("Root", 1));
        var soup = Recipe("Soup", ("Carrot", 1), ("Stew", 1));
        soup.ingredientsByStages = new[] { soup.ingredients };

        Cooking(new[] { stew, soup }, Item("Stove"), Item("Firewood"));
        Crafting(plank, Item("Firewood"));
        ItemDevices(Item, juice, salad);
        Washing(Item);
        Wine(Item);
        Lab(Item("Stuff"), soup);
        RecipeBook(hudRoot.GetComponentInChildren<RecipeAdvUI>(true));
    }

    /// <summary>A part the player looks at and uses: an object on the Interactive layer with its box (standing on its
    /// point), its Interactive (titled with its name) and the script. A part of its own (no parent) that is networked
    /// gets its NetworkObject; a child part is networked by its parent's.</summary>
    static T Part<T>(Transform parent, string name, Vector3 at, float size = 1f) where T : Component {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        else if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<NetworkObject>();
        go.transform.localPosition = at;
        go.layer = LayerMask.NameToLayer("Interactive");
        var box = go.AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        box.center = new Vector3(0, size / 2, 0);
        Set(go.AddComponent<Interactive>(), "_objectTitle", name);
        return typeof(T) == typeof(Interactive) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    /// <summary>A networked object holding parts (no collider of its own).</summary>
    static T Unit<T>(string name, Vector3 at) where T : Component {
        var go = new GameObject(name);
        go.AddComponent<NetworkObject>();
        go.transform.position = at;
        return go.AddComponent<T>();
    }

    /// <summary>A patch of floor the player walks onto: a trigger box on the ground, with its script.</summary>
    static T Pad<T>(Transform parent, string name, Vector3 at) where T : Component {
        var pad = Child<BoxCollider>(parent, name);
        pad.transform.localPosition = at;
        pad.isTrigger = true;
        pad.size = new Vector3(1.2f, 0.5f, 1.2f);
        pad.center = new Vector3(0, 0.25f, 0);
        return pad.gameObject.AddComponent<T>();
    }

    /// <summary>A supply source on its own part: what the player puts in it, and the units each item gives.</summary>
    static SupplySource Supply(Transform parent, string name, Vector3 at, ushort max, Interactive.Event put, Interactive.Event putAll,
        params (ItemData item, byte unit)[] units) {
        var supply = Part<SupplySource>(parent, name, at, 0.8f);
        supply.interactive = supply.GetComponent<Interactive>();
        supply.maxValue = max;
        supply.putEvent = put;
        supply.putAllEvent = putAll;
        foreach (var (item, unit) in units) supply.supplyItemUnitValue.Add(item, unit);
        return supply;
    }

    /// <summary>The panel over a device that shows what it makes (icon, name, amount, progress, broken and paused marks); off at first.</summary>
    static ItemCraftPreview Preview(Transform device, out GameObject canvas) {
        canvas = Child<Canvas>(device, "Canvas").gameObject;
        canvas.transform.localPosition = new Vector3(0, 2, 0);
        canvas.SetActive(false);
        var preview = Child<ItemCraftPreview>(canvas.transform, "Preview");
        foreach (var image in new[] { "_icon", "_progressBar", "_brokenIcon", "_pausedIcon" }) Set(preview, image, Child<Image>(preview.transform, image.Substring(1)));
        foreach (var text in new[] { "_name", "_amount" }) Set(preview, text, Child<TextMeshProUGUI>(preview.transform, text.Substring(1)));
        return preview;
    }

    /// <summary>A fire fed with an item: the source of energy and the flames that show while it burns.</summary>
    static EnergySource Fire(Transform parent, string name, Vector3 at, ItemData fuel, float size = 0.8f) {
        var fire = Part<EnergySource>(parent, name, at, size);
        fire.interactive = fire.GetComponent<Interactive>();
        fire.supplyItemData = fuel;
        var flames = fire.gameObject.AddComponent<EnergySourceFire>();
        flames.energySource = fire;
        flames.fireGO = Child<Transform>(fire.transform, "Flames").gameObject;
        return fire;
    }

    /// <summary>A row of a panel's list standing alone (the selected recipe, a result).</summary>
    static ListElement Row(Transform parent, string name) {
        var row = Object.Instantiate(ListElementPrefab(), parent, false);
        row.name = name;
        return row;
    }

    /// <summary>A panel's drop target for the bag's items (a pot, a cauldron), with room to drop on.</summary>
    static CookingPotUI Pot(Transform parent) {
        var pot = Child<RectTransform>(parent, "Pot");
        pot.sizeDelta = new Vector2(200, 200);
        return pot.gameObject.AddComponent<CookingPotUI>();
    }

    // ---- 1. cooking ----

    /// <summary>The stove's prefab (a piece of furniture with its cooking device, view and sound, its firebox at its foot;
    /// a new game puts it on its slot), and the cook panel: the recipe list, then the pot with the recipe's stages, the amount,
    /// Cook and Clear, beside the bag.</summary>
    static void Cooking(RecipeData[] recipes, ItemData stoveItem, ItemData fuel) {
        var root = Engine.NewPrefab("Stove", typeof(NetworkObject), typeof(Interactive), typeof(InteractiveObject), typeof(Furniture), typeof(CookingDevice));
        InteractiveBox(root, new Vector3(0, 0.8f, 0), new Vector3(1, 1.6f, 1));
        var stove = root.GetComponent<CookingDevice>();
        stove.interactive = root.GetComponent<Interactive>();
        Set(stove.interactive, "_objectTitle", "Stove");
        stove.interactive.layer = Interactive.Layer.Furniture;
        root.GetComponent<InteractiveObject>().type = InteractiveObject.Type.Stove;
        stove.recipes = recipes;
        stove.energySource = Fire(root.transform, "Firebox", new Vector3(0, 0, 0.8f), fuel, 0.6f);
        var furniture = root.GetComponent<Furniture>();
        furniture.itemData = stoveItem;
        Set(furniture, "interactive", stove.interactive);
        furniture.cookingDevices = new[] { stove };
        stove.furniture = furniture;
        stoveItem.netPrefab = root;
        var view = stove.gameObject.AddComponent<CookingDeviceView>();
        view.cookingDevice = stove;
        view.itemCraftPreview = Preview(stove.transform, out view.canvasGO);
        Set(stove.gameObject.AddComponent<CookingDeviceSound>(), "_cookingDevice", stove);

        var panel = StatePanel(PlayerInventory.State.Cook, "CookPanel");
        var ui = panel.gameObject.AddComponent<CookUI>();
        ui.invBP = Grid(panel, "CookBag", hudCell);
        // Both halves are on in the prefab (CookUI finds the Clear button's label as it wakes); it shows one of them.
        var list = Panel(panel, "Recipes", true);
        Set(ui, "RecipeListPanel", list);
        Set(ui, "recipeListView", Child<RectTransform>(list, "RecipeList"));
        Set(ui, "_emptyGO", Panel(list, "NoRecipes").gameObject);
        var pot = Panel(panel, "CookPot", true);
        Set(ui, "CookPanel", pot);
        ui.selectedRecipeListElement = Row(pot, "SelectedRecipe");
        Set(ui, "itemListView", Child<RectTransform>(pot, "Ingredients"));
        Set(ui, "cookingPotUI", Pot(pot));
        Set(ui, "craftButton", Btn(pot, "Cook"));
        Set(ui, "clearButton", Btn(pot, "Clear"));
        Set(ui, "less", Btn(pot, "Less"));
        Set(ui, "more", Btn(pot, "More"));
        Set(ui, "_hrPrefab", Engine.NewPrefab("StageLine", typeof(RectTransform)));
        Set(ui, "_deviceNameText", Child<TextMeshProUGUI>(panel, "DeviceName"));
        Set(ui, "_reliabilityText", Child<TextMeshProUGUI>(panel, "Reliability"));
        Set(ui, "_reliabilityImage", Child<Image>(panel, "ReliabilityBar"));
        Set(ui, "selectedFrame", Panel(panel, "SelectedFrame"));
        Set(ui, "_clearText", Child<TextMeshProUGUI>(panel, "GamepadClear"));
        var cook = Child<Image>(panel, "GamepadCook");
        Set(ui, "_gButtonCookIcon", cook);
        Set(ui, "_gButtonCookText", Child<TextMeshProUGUI>(cook.transform, "Text"));
    }

    // ---- 2. crafting ----

    /// <summary>The workbench (its crafting device by its forge, and the pot view over it), and the craft panel: the
    /// open recipes, the selected one's ingredients as have/need, Craft.</summary>
    static void Crafting(RecipeData plank, ItemData fuel) {
        var bench = Part<CraftingDevice>(null, "Workbench", new Vector3(6, 0, -6));
        bench.interactive = bench.GetComponent<Interactive>();
        bench.recipes = new[] { plank };
        bench.energySource = Fire(null, "Forge", new Vector3(6, 0, -8.5f), fuel);
        var pot = bench.gameObject.AddComponent<PotCD>();
        pot.itemCraftPreview = Preview(bench.transform, out pot.canvasGO);
        pot.fireGO = Child<Transform>(bench.transform, "Fire").gameObject;

        var ui = StatePanel(PlayerInventory.State.Craft, "CraftPanel").gameObject.AddComponent<CraftUI>();
        ui.recipeListView = Child<RectTransform>(ui.transform, "RecipeList");
        ui.itemListView = Child<RectTransform>(ui.transform, "Ingredients");
        ui.craftButton = Btn(ui.transform, "Craft");
    }

    // ---- 3. item places and devices ----

    /// <summary>An item place: what may be put on it, put with use, taken back with a held remove; the placed item shows on its spot.</summary>
    static ItemPlace Place(string name, Vector3 at, ItemData item) {
        var place = Part<ItemPlace>(null, name, at, 0.8f);
        place.interactive = place.GetComponent<Interactive>();
        place.itemDatas.Add(item);
        place.putEvent = Interactive.Event.UseDown;
        place.takeEvent = Interactive.Event.RemoveHold;
        place.spawnItem = true;
        place.spawnTransform = Child<Transform>(place.transform, "Spot");
        place.previewMaterial = new Material(new Shader());
        return place;
    }

    /// <summary>The log's place; the juice table (a combiner of the carrots' and the onions' places, making juice in a
    /// bottle or, from one of each, a salad); the carrot shelf; the water tap filling a bottle; the chopping block
    /// splitting a log; the carrot crate; the serving table's two slots.</summary>
    static void ItemDevices(Func<string, ItemData> item, RecipeData juice, RecipeData salad) {
        Place("LogPlace", new Vector3(9, 0, -6), item("Log"));

        // The places come first: each learns of its item before the combiner hears of the change.
        var places = new[] { Place("CarrotPlace", new Vector3(12, 0, -3.5f), item("Carrot")), Place("OnionPlace", new Vector3(14.5f, 0, -6), item("Onion")) };
        var combiner = Part<ItemCombiner>(null, "JuiceTable", new Vector3(12, 0, -6));
        combiner.interactive = combiner.GetComponent<Interactive>();
        combiner.itemPlaces = places;
        combiner.recipeDatas = new[] { juice, salad };
        combiner.takeEvent = Interactive.Event.UseDown;
        var view = combiner.gameObject.AddComponent<ItemCombinerView>();
        view.itemCombiner = combiner;
        view.itemCraftPreview = Preview(combiner.transform, out view.canvasGO);
        Set(combiner.gameObject.AddComponent<ItemCombinerSound>(), "_itemCombiner", combiner);

        var shelf = Part<ItemShelf>(null, "CarrotShelf", new Vector3(18, 0, -6));
        Set(shelf, "itemData", item("Carrot"));
        Set(shelf, "itemsView", Enumerable.Range(0, 3).Select(i => Child<Transform>(shelf.transform, "Carrot" + i)).ToArray());

        var tap = Part<ItemCharger>(null, "WaterTap", new Vector3(21, 0, -6), 0.6f);
        tap.interactive = tap.GetComponent<Interactive>();
        tap.itemDatas.Add(item("Water"));
        tap.takeEvent = Interactive.Event.UseDown;

        var block = Part<ItemTransformer>(null, "ChoppingBlock", new Vector3(24, 0, -6), 0.8f);
        block.interactive = block.GetComponent<Interactive>();
        var split = ScriptableObject.CreateInstance<TransitionData>();
        split.name = "SplitLog";
        split.itemIn = item("Log");
        split.itemOut = item("Firewood");
        block.transitionDatas = new[] { split };
        block.iEvent = Interactive.Event.UseDown;
        block.collectibleSpawn = Child<Transform>(block.transform, "Out");

        var crate = Part<ItemDispenser>(null, "CarrotCrate", new Vector3(27, 0, -6), 0.8f);
        crate.interactive = crate.GetComponent<Interactive>();
        crate.itemData = item("Carrot");
        crate.takeEvent = Interactive.Event.UseDown;

        // Hold use at a slot to serve every dish of the bag, press it to serve the held dish or take one back.
        var table = Unit<ServingTable>("ServingTable", new Vector3(30, 0, -6));
        for (int i = 0; i < 2; i++) {
            var slot = Part<ServingTableSlot>(table.transform, "ServingSlot", new Vector3(i * 1.5f - 0.75f, 0.6f, 0), 0.4f);
            Set(slot, "table", table);
            Set(slot, "id", i);
            Set(slot, "selectionObject", Child<Transform>(slot.transform, "Selection").gameObject);
            table.slots.Add(slot);
        }
        Set(new GameObject("ServingTableManager").AddComponent<ServingTableManager>(), "servingTables", new List<ServingTable> { table });
    }

    // ---- 4. dishwashing and supplies ----

    /// <summary>A dirty dish as the sink's minigame shows it: its mesh with the dirt mask to scrub off.</summary>
    static GameObject DishPrefab(string name) {
        var dish = Engine.NewPrefab(name, typeof(MeshRenderer), typeof(BoxCollider), typeof(DirtClean));
        var clean = dish.GetComponent<DirtClean>();
        Set(clean, "dirtMaskBase", new Texture2D(8, 8));
        Set(clean, "brush", new Texture2D(2, 2));
        Set(clean, "dirtMaskMaterial", new Material(new Shader()));
        Set(clean, "dishMeshRenderer", dish.GetComponent<MeshRenderer>());
        return dish;
    }

    /// <summary>Models shown one per unit of a supply (dirty or clean dishes in a stack).</summary>
    static GameObject[] Stack(Transform parent, string name) =>
        Enumerable.Range(0, 3).Select(i => Child<Transform>(parent, name + i).gameObject).ToArray();

    /// <summary>The sink (water filled by the bottle, or all at once with a held use; dirty mugs and plates put in its
    /// stacks) whose washing minigame scrubs the dirty dish of the bag first, then the stacks'; and the auto dishwasher
    /// washing its dirty stacks into clean ones while it has water, the clean dishes taken from their stacks.</summary>
    static void Washing(Func<string, ItemData> item) {
        var sink = Unit<Dishwasher>("SinkUnit", new Vector3(3, 0, -12));
        var mg = sink.gameObject.AddComponent<DishwasherMG>();
        var basin = Part<Interactive>(sink.transform, "Sink", Vector3.zero);
        Set(sink, "dishwasherInteractive", basin);
        Set(sink, "waterMesh", Child<Transform>(basin.transform, "Water"));
        var cam = Child<Transform>(sink.transform, "SinkCamera");
        cam.localPosition = new Vector3(0, 1.8f, -0.6f);
        Set(sink, "camTransform", cam);
        Set(sink, "_ssWater", Supply(sink.transform, "SinkWater", new Vector3(2.5f, 0, 0), 10, Interactive.Event.UseDown, Interactive.Event.UseHold, (item("Water"), 3)));
        Set(sink, "_ssDirtyMugs", Supply(sink.transform, "SinkMugs", new Vector3(5, 0, 0), 3, 0, Interactive.Event.UseDown, (item("DirtyMug"), 1)));
        Set(sink, "_ssDirtyPlates", Supply(sink.transform, "SinkPlates", new Vector3(7.5f, 0, 0), 3, 0, Interactive.Event.UseDown, (item("DirtyPlate"), 1)));
        Set(sink, "_dirtyMugs", Stack(sink.transform, "DirtyMug"));
        Set(sink, "_dirtyPlates", Stack(sink.transform, "DirtyPlate"));
        Set(sink, "waterBucketItemData", item("Water"));
        Set(sink, "dirtyMugItemData", item("DirtyMug"));
        Set(sink, "dirtyPlateItemData", item("DirtyPlate"));
        Set(mg, "spongePrefab", Engine.NewPrefab("Sponge"));
        foreach (var (field, y) in new[] { ("spawnPlace", 0.8f), ("centerPlace", 1.2f), ("waterPlace", 0.6f), ("endPlace", 1.0f) }) {
            var place = Child<Transform>(sink.transform, field);
            place.localPosition = new Vector3(0, y, 0.3f);
            Set(mg, field, place);
        }
        Set(mg, "dishWasher", sink);
        var particles = Child<Transform>(sink.transform, "WashParticles").gameObject;
        particles.SetActive(false);
        Set(mg, "washParticles", particles);
        Set(mg, "canvasGroup", Child<CanvasGroup>(sink.transform, "AfkHint"));
        Set(mg, "dirtyDishPrefabs", new List<GameObject> { DishPrefab("MugDish"), DishPrefab("PlateDish"), DishPrefab("BowlDish") });

        var auto = Unit<AutoDishwasher>("AutoDishwasher", new Vector3(15, 0, -12));
        Set(auto, "_ssWater", Supply(auto.transform, "AutoWater", Vector3.zero, 10, Interactive.Event.UseDown, Interactive.Event.UseHold, (item("Water"), 3)));
        Set(auto, "_ssDirtyMugs", Supply(auto.transform, "AutoDirtyMugs", new Vector3(2.5f, 0, 0), 3, 0, Interactive.Event.UseDown, (item("DirtyMug"), 1)));
        Set(auto, "_ssDirtyPlates", Supply(auto.transform, "AutoDirtyPlates", new Vector3(5, 0, 0), 3, 0, Interactive.Event.UseDown, (item("DirtyPlate"), 1)));
        foreach (var (kind, x) in new[] { ("Mug", 7.5f), ("Plate", 10f) }) {
            var clean = Supply(auto.transform, $"AutoClean{kind}s", new Vector3(x, 0, 0), 3, 0, 0);
            var take = clean.gameObject.AddComponent<ItemDispenser>();
            take.interactive = clean.interactive;
            take.supplySource = clean;
            take.itemData = item(kind);
            take.takeEvent = Interactive.Event.UseDown;
            var root = Child<Transform>(clean.transform, "Stack");
            Set(auto, $"_ssClean{kind}s", clean);
            Set(auto, $"_clean{kind}sRoot", root.gameObject);
            Set(auto, $"_clean{kind}s", Stack(root, kind));
            Set(auto, $"_clean{kind}ItemData", item(kind));
        }
        Set(auto, "_waterBucketItemData", item("Water"));
        Set(auto, "_dirtyMugItemData", item("DirtyMug"));
        Set(auto, "_dirtyPlateItemData", item("DirtyPlate"));
        Set(auto, "_waterGO", Child<Transform>(auto.transform, "Water"));
        Set(auto, "workAnimationItems", new List<Transform> { Child<Transform>(auto.transform, "Suds") });
    }

    // ---- 4. wine ----

    /// <summary>The grape basket (grapes put in all at once; stomped on its pad beside it until the wine is ready,
    /// taken in a bottle) and the wine press (grapes in its tub, pressed into wort on its pad, the wort drawn off
    /// into a bottle of wine), with the bunch that shows how full it is.</summary>
    static void Wine(Func<string, ItemData> item) {
        var unit = new GameObject("Basket");
        unit.AddComponent<NetworkObject>();
        unit.transform.position = new Vector3(3, 0, -18);
        var grapes = Supply(unit.transform, "GrapeBasket", Vector3.zero, 3, 0, Interactive.Event.UseDown, (item("Grapes"), 1));
        var basket = grapes.gameObject.AddComponent<WineCrushBasket>();
        Set(basket, "bunchMesh", Child<Transform>(grapes.transform, "Bunch"));
        Set(basket, "itemData", item("Wine"));
        Set(basket, "takeEvent", Interactive.Event.UseDown);
        Set(basket, "requiresContainer", true);
        var pad = Pad<WineCrushTrigger>(unit.transform, "BasketPad", new Vector3(2, 0, 0));
        Set(pad, "basket", basket);
        Set(pad, "supplySource", grapes);

        var press = new GameObject("Press");
        press.AddComponent<NetworkObject>();
        press.transform.position = new Vector3(9, 0, -18);
        var tub = Supply(press.transform, "PressTub", Vector3.zero, 10, 0, Interactive.Event.UseDown, (item("Grapes"), 1));
        var wort = Supply(press.transform, "PressWort", new Vector3(4, 0, 0), 10, 0, 0);
        var bunch = Child<Transform>(tub.transform, "Bunch");
        var pressPad = Pad<WinePress>(press.transform, "PressPad", new Vector3(2, 0, 0));
        Set(pressPad, "grapesSS", tub);
        Set(pressPad, "wineWortSS", wort);
        Set(pressPad, "bunchMesh", bunch);
        var visual = tub.gameObject.AddComponent<BunchVisualizer>();
        Set(visual, "bunchMesh", bunch);
        Set(visual, "grapeSupplySource", tub);
        Set(visual, "wortSupplySource", wort);
        Set(visual, "fillBar", Child<Image>(wort.transform, "FillBar"));
        var draw = wort.gameObject.AddComponent<ItemCharger>();
        draw.interactive = wort.interactive;
        draw.itemDatas.Add(item("Wine"));
        draw.ingredientsAmount.Add(wort, 3);
        draw.takeEvent = Interactive.Event.UseDown;
    }

    // ---- 5. the alchemy lab, the recipe book, the secret recipe ----

    /// <summary>The alchemy lab and its panel (two ingredients dropped or double-clicked from the bag, the result when
    /// its recipe is known, Brew and Clear); the scroll of a secret recipe lying in the world, put there by the recipe
    /// manager while the recipe is closed.</summary>
    static void Lab(ItemData stuff, RecipeData secret) {
        var lab = Part<LabDevice>(null, "AlchemyLab", new Vector3(3, 0, -24));
        lab.interactive = lab.GetComponent<Interactive>();
        Set(lab, "_stuffItemData", stuff);

        var panel = StatePanel(PlayerInventory.State.Lab, "LabPanel");
        var ui = panel.gameObject.AddComponent<LabUI>();
        ui.invBP = Grid(panel, "LabBag", hudCell);
        Set(ui, "cookingPotUI", Pot(panel));
        var ingredients = Child<RectTransform>(panel, "Ingredients");
        Set(ui, "itemListView", ingredients);
        Set(ui, "_dummies", new[] { Panel(ingredients, "Empty0").gameObject, Panel(ingredients, "Empty1").gameObject });
        Set(ui, "resultListElement", Row(panel, "Result"));
        Set(ui, "craftButton", Btn(panel, "Brew"));
        Set(ui, "clearButton", Btn(panel, "Clear"));
        Set(ui, "selectedFrame", Panel(panel, "SelectedFrame"));
        Set(ui, "_unknownIcon", new Sprite { name = "Unknown" });
        Set(ui, "_clearText", Child<TextMeshProUGUI>(panel, "GamepadClear"));
        var brew = Child<Image>(panel, "GamepadBrew");
        Set(ui, "_gButtonCookIcon", brew);
        Set(ui, "_gButtonCookText", Child<TextMeshProUGUI>(brew.transform, "Text"));

        var scroll = Engine.NewPrefab("RecipeScroll", typeof(NetworkObject), typeof(BoxCollider), typeof(Interactive), typeof(InteractiveObject), typeof(CollectibleRecipe));
        scroll.layer = LayerMask.NameToLayer("Interactive");
        Set(scroll.GetComponent<Interactive>(), "_isPressAvailable", true);
        scroll.GetComponent<InteractiveObject>().type = InteractiveObject.Type.CollecibleRecipe;
        var manager = Object.FindObjectOfType<RecipeManager>();
        manager.collectibleRecipePrefab = scroll.GetComponent<CollectibleRecipe>();
        var marker = Object.Instantiate(manager.collectibleRecipePrefab, new Vector3(9, 0.5f, -24), Quaternion.identity);
        marker.recipe = secret;
        manager.secretCollectibles = new[] { marker };
    }

    /// <summary>The info screen's recipe book: a tab per recipe type (but the ingredients), the list of recipes and the
    /// chosen one's ingredients, each ingredient made by a recipe followed by its own, indented.</summary>
    static void RecipeBook(RecipeAdvUI book) {
        var t = book.transform;
        Set(book, "recipeListView", Child<RectTransform>(t, "RecipeList"));
        Set(book, "itemListView", Child<RectTransform>(t, "IngredientTree"));
        Set(book, "stateButtons", Enum.GetNames(typeof(RecipeData.Type)).Skip(1).Select(n => Btn(t, n)).ToArray());
        Set(book, "buttonFontColor", Color.white);
        Set(book, "buttonSelFontColor", Color.yellow);
        var row = Engine.NewPrefab("IngredientRow", typeof(RectTransform), typeof(IngredientListElement)).GetComponent<IngredientListElement>();
        Set(row, "_icon", Child<Image>(row.transform, "Icon"));
        Set(row, "_name", Child<TextMeshProUGUI>(row.transform, "Name"));
        Set(row, "_property", Child<TextMeshProUGUI>(row.transform, "Amount"));
        Set(row, "lert", row.transform);
        Set(row, "arrows", Enumerable.Range(0, 3).Select(i => Panel(row.transform, "Arrow" + i).gameObject).ToArray());
        Set(row, "selectedGO", Panel(row.transform, "Selected").gameObject);
        Set(book, "rlePrefab", row);
        Set(book, "_gpHint", Panel(t, "GamepadHint").gameObject);
        Set(book, "_autoScrollRect", Child<ScrollRect>(t, "Scroll").gameObject.AddComponent<AutoScrollRect>());
    }
}

// The world around the tavern: the furniture's slots and pieces (a table on its slot, a grill that wears as it cooks,
// breaks and is mended with the hammer at its break points, leaving puddles), the mess (webs, junk) the broom cleans,
// the garden bed and a fruit tree, the paddock with its chickens, troughs and nest, and the fishing spot with the rod
// and its fight panel. Wired as the inspector would wire them; the tools' first-person prefabs come from Tool(...).
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static partial class Scenes {
    static void WorldScene(Func<string, ItemData> item, RecipeData stew) {
        Furniture(item, stew);
        MessScene(item("Broom"));
        Garden(item);
        PaddockScene(item);
        Fishing(item);
    }

    /// <summary>A box collider on the Interactive layer, as every object the player's look reaches has.</summary>
    static BoxCollider InteractiveBox(GameObject go, Vector3 center, Vector3 size) {
        go.layer = LayerMask.NameToLayer("Interactive");
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    // ---- furniture ----

    /// <summary>The furniture's slots (a new game puts the table on the first, the grill on the third, the stove and the
    /// jukebox on theirs), the table's and the grill's prefabs (the stove's: DevicesScene, the jukebox's: MiscScene), the
    /// placing tools, the preview material the placing tools tint.</summary>
    static void Furniture(Func<string, ItemData> item, RecipeData stew) {
        var manager = UnityEngine.Object.FindObjectOfType<FurnitureManager>();
        manager.previewMaterial = new Material((Shader)null);
        manager.raycastLM = LayerMask.GetMask("FurniturePlace", "Default");
        var places = (Transform)typeof(FurnitureManager).GetField("furniturePlacesRoot", System.Reflection.BindingFlags.Instance
            | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
        FurnitureSlot(places, "TableSlot1", new Vector3(-2, 0, 5), FurniturePlaceType.RectangleTable);
        FurnitureSlot(places, "TableSlot2", new Vector3(4, 0, 5), FurniturePlaceType.RectangleTable);
        FurnitureSlot(places, "GrillSlot", new Vector3(-5, 0, 5), FurniturePlaceType.None);
        FurnitureSlot(places, "StoveSlot", new Vector3(3, 0, -6), FurniturePlaceType.None);
        FurnitureSlot(places, "JukeboxSlot", new Vector3(4, 0, 7), FurniturePlaceType.None);

        var table = item("Table");
        table.netPrefab = TablePrefab(table).gameObject;
        var tableTool = Engine.NewPrefab("TableFp", typeof(PlaceSnapFurnitureTool)).GetComponent<PlaceSnapFurnitureTool>();
        tableTool.placeType = FurniturePlaceType.RectangleTable;
        Child<MeshRenderer>(tableTool.transform, "TablePreview");
        table.fpPrefab = tableTool.gameObject;
        table.tpPrefab = Engine.NewPrefab("TableTp");

        var grill = item("Grill");
        grill.netPrefab = GrillPrefab(grill, stew).gameObject;
        foreach (var piece in new[] { grill, item("Stove"), item("Jukebox") }) FreePlacing(piece);

        Set(manager, "_newGameFurniture",
            new FurnitureManager.ByteItemData { { 1, table }, { 3, grill }, { 4, item("Stove") }, { 5, item("Jukebox") } });
    }

    /// <summary>A piece placed freely on the ground, turned with R: its placing tool in hand, its model in the third person's hand.</summary>
    static void FreePlacing(ItemData piece) {
        var tool = Engine.NewPrefab(piece.name + "Fp", typeof(SurfaceSnapFurnitureTool)).GetComponent<SurfaceSnapFurnitureTool>();
        Set(tool, "_surfaceLM", (LayerMask)LayerMask.GetMask("Default"));
        Set(tool, "_canRotate", true);
        Set(tool, "_surfaceCheckPoints", new Transform[0]);
        Child<MeshRenderer>(tool.transform, piece.name + "Preview");
        piece.fpPrefab = tool.gameObject;
        piece.tpPrefab = Engine.NewPrefab(piece.name + "Tp");
    }

    /// <summary>A furniture slot: its placeholder (hidden, on the FurniturePlace layer) for the kind of piece it takes.</summary>
    static void FurnitureSlot(Transform root, string name, Vector3 position, FurniturePlaceType type) {
        var place = Child<FurniturePlace>(root, name);
        place.transform.position = position;
        if (type == FurniturePlaceType.None) return;
        var preview = Child<BoxCollider>(place.transform, name + "Preview");
        preview.gameObject.layer = LayerMask.NameToLayer("FurniturePlace");
        preview.center = new Vector3(0, 0.4f, 0);
        preview.size = new Vector3(1.6f, 0.8f, 0.8f);
        preview.gameObject.SetActive(false);
        place.allowedFurniture.Add(new FurnitureSubPlace { placeholderPreview = preview.gameObject, furniturePlaceType = type });
    }

    /// <summary>The table (a piece of furniture) with one seat and its dish spots, where a customer is fed.</summary>
    static Furniture TablePrefab(ItemData itemData) {
        var root = Engine.NewPrefab("Table", typeof(NetworkObject), typeof(Interactive), typeof(InteractiveObject), typeof(Furniture), typeof(CustomerTable));
        InteractiveBox(root, new Vector3(0, 0.4f, 0), new Vector3(1.6f, 0.8f, 0.8f));
        root.GetComponent<Interactive>().layer = Interactive.Layer.Furniture;
        root.GetComponent<InteractiveObject>().type = InteractiveObject.Type.SmallTable;
        var table = root.GetComponent<Furniture>();
        table.itemData = itemData;
        Set(table, "interactive", root.GetComponent<Interactive>());
        var customerTable = root.GetComponent<CustomerTable>();
        Set(customerTable, "furniture", table);
        var seat = Child<TableFeedPlace>(table.transform, "Seat");
        seat.sittingPosition = seat.transform;
        Set(seat, "dishSpawnPoints", Enumerable.Range(0, 3).Select(i => Child<DishSpawnPoint>(table.transform, "DishSpot" + i)).ToList());
        Set(seat, "<Table>k__BackingField", customerTable);
        Set(seat, "<LookAtTarget>k__BackingField", table.transform);
        customerTable.FeedPlaces.Add(seat);
        Set(table, "_breakPoints", new[] { BreakPoint(root.transform, "BreakPoint0", new Vector3(0, 0.85f, 0)) });
        return table;
    }

    /// <summary>The grill: a cooking device on a piece of furniture that wears as it cooks; a break opens one or two of
    /// its break points (cracks the hammer mends, each with its repair bar) and may leave puddles at its mess points.</summary>
    static Furniture GrillPrefab(ItemData itemData, RecipeData stew) {
        var root = Engine.NewPrefab("Grill", typeof(NetworkObject), typeof(Interactive), typeof(InteractiveObject), typeof(Furniture),
            typeof(CookingDevice), typeof(FurnitureBreakMess));
        InteractiveBox(root, new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1));
        var interactive = root.GetComponent<Interactive>();
        interactive.layer = Interactive.Layer.Furniture;
        root.GetComponent<InteractiveObject>().type = InteractiveObject.Type.Grill;
        var grill = root.GetComponent<Furniture>();
        grill.itemData = itemData;
        Set(grill, "interactive", interactive);
        var device = root.GetComponent<CookingDevice>();
        device.recipes = new[] { stew };
        device.interactive = interactive;
        device.furniture = grill;
        grill.cookingDevices = new[] { device };
        // The cracks open on the grill's top, at its two ends.
        Set(grill, "_breakPoints", new[] { -0.3f, 0.3f }.Select((x, i) => BreakPoint(root.transform, "BreakPoint" + i, new Vector3(x, 1.05f, 0))).ToArray());
        var messPoints = Child<Transform>(root.transform, "MessPoints");
        Child<Transform>(messPoints, "MessPoint0").localPosition = new Vector3(-1, 0, -1);
        Child<Transform>(messPoints, "MessPoint1").localPosition = new Vector3(1, 0, -1);
        var mess = root.GetComponent<FurnitureBreakMess>();
        Set(mess, "_messPointsRoot", messPoints);
        Set(mess, "_messType", Mess.Type.Puddle);
        return grill;
    }

    /// <summary>A break point: its crack on the piece's top (hidden until the piece breaks) that the hammer strikes, and its repair bar.</summary>
    static BreakPoint BreakPoint(Transform piece, string name, Vector3 at) {
        var point = Child<BreakPoint>(piece, name);
        var crack = Child<Interactive>(point.transform, "Crack");
        crack.layer = Interactive.Layer.Breakage;
        InteractiveBox(crack.gameObject, at, new Vector3(0.3f, 0.1f, 0.3f));
        crack.gameObject.SetActive(false);
        Set(point, "_interactive", crack);
        Set(point, "_breakageGO", crack.gameObject);
        var ui = point.gameObject.AddComponent<BreakPointUI>();
        var bar = Child<RectTransform>(point.transform, "RepairBar");
        bar.gameObject.SetActive(false);
        Set(ui, "_breakPoint", point);
        Set(ui, "_ui", bar.gameObject);
        Set(ui, "_progressBar", Child<Image>(bar, "Fill"));
        return point;
    }

    // ---- mess ----

    /// <summary>The mess manager's webs (their places in the tavern and in the hall), its junk (hay lying in the hall
    /// until it opens), its prefabs, and the tavern's own area, open from the start, whose webs it spawns.</summary>
    static void MessScene(ItemData broom) {
        var mess = UnityEngine.Object.FindObjectOfType<MessManager>();
        mess.tavernAreaManager.unlockableAreas.Insert(0, new TavernAreaManager.UnlockableArea { name = "Tavern", messArea = 0, unlockLevel = 0 });
        mess.needSpawnWeb = true;
        mess.minSpawnTime = 30;
        mess.maxSpawnTime = 60;
        mess.webPrefab = MessPrefab(Mess.Type.Web, broom);
        mess.junkPrefabs = new[] { MessPrefab(Mess.Type.Puddle, broom), MessPrefab(Mess.Type.Hay, broom) };
        mess.webSpawnPositionsAreas = new List<MessManager.WebSpawnPositionsArea> {
            new MessManager.WebSpawnPositionsArea { websRoot = Point("Webs", Vector3.zero), webSpawnPositions = { new Vector3(-3, 2, 8), new Vector3(3, 2, 8) } },
            new MessManager.WebSpawnPositionsArea { websRoot = Point("HallWebs", Vector3.zero), webSpawnPositions = { new Vector3(0, 2, 18) } },
        };
        mess.junkAreas = new List<MessManager.JunkArea> {
            new MessManager.JunkArea { junkRoot = Point("Junk", Vector3.zero) },
            new MessManager.JunkArea { junkRoot = Point("HallJunk", Vector3.zero), junkList = {
                new MessManager.SavedGO { id = 100, type = (byte)Mess.Type.Hay, position = new Vector3(1, 0, 17), rotation = Quaternion.identity, scale = Vector3.one } } },
        };
        mess.destructibleAreas = mess.junkAreas.Select(a => new MessManager.JunkArea { junkRoot = Point("Destructibles", Vector3.zero) }).ToList();
    }

    /// <summary>A mess the broom sweeps away: two pieces, one a stroke.</summary>
    static Mess MessPrefab(Mess.Type type, ItemData broom) {
        var root = Engine.NewPrefab(type.ToString(), typeof(NetworkObject), typeof(InteractiveObject), typeof(Interactive), typeof(Mess));
        InteractiveBox(root, new Vector3(0, 0.2f, 0), new Vector3(1, 0.4f, 1));
        root.GetComponent<Interactive>().layer = Interactive.Layer.Mess;
        var mess = root.GetComponent<Mess>();
        mess.type = type;
        mess.pieceType = Mess.PieceType.Model;
        Set(mess, "interactive", root.GetComponent<Interactive>());
        Set(mess, "_toolData", broom);
        Set(mess, "pieces", Enumerable.Range(0, 2).Select(i => Child<Transform>(root.transform, "Piece" + i).gameObject).ToList());
        return mess;
    }

    // ---- garden ----

    /// <summary>A garden bed the hoe plows, the carrot seed's plant, and an apple tree.</summary>
    static void Garden(Func<string, ItemData> item) {
        Tool(item("Hoe"), Interactive.Layer.GardenBed);
        Tool(item("WateringCan"), Interactive.Layer.GardenBed);
        var carrot = ScriptableObject.CreateInstance<PlantData>();
        var seed = item("CarrotSeed");
        carrot.id = seed.id;
        carrot.name = "Carrot";
        carrot.seedItem = seed;
        carrot.grownPlantItem = item("Carrot");
        carrot.growTime = 20;
        carrot.takeAmount = 3;
        var view = Engine.NewPrefab("CarrotPlant");
        Child<Transform>(view.transform, "Sprout").gameObject.SetActive(false);
        Child<Transform>(view.transform, "Grown").gameObject.SetActive(false);
        carrot.plantView = view;
        var garden = new GameObject("GardenManager").AddComponent<GardenManager>();
        garden.dataHub = ScriptableObject.CreateInstance<GardenDataHub>();
        garden.dataHub.plantData = new[] { carrot };
        garden.gardenBeds = new[] { GardenBed(new Vector3(10, 0, 0), item("Compost")) };

        var tree = Obj<FruitHarvest>();
        tree.name = "AppleTree";
        tree.transform.position = new Vector3(10, 0, -5);
        InteractiveBox(tree.gameObject, new Vector3(0, 1.5f, 0), new Vector3(1, 3, 1));
        tree.gameObject.AddComponent<Interactive>().holdTime = 2;
        Set(tree, "_fruitsGO", Child<Transform>(tree.transform, "Apples").gameObject);
        Set(tree, "_fruitItemData", item("Apple"));
        Set(tree, "_growTime", 30f);
    }

    /// <summary>A garden bed: its soil, grass, the plant's spot and preview, its grow indicator and particles.</summary>
    static GardenBed GardenBed(Vector3 position, ItemData compost) {
        var go = new GameObject("GardenBed", typeof(NetworkObject));
        go.transform.position = position;
        InteractiveBox(go, new Vector3(0, 0.15f, 0), new Vector3(2, 0.3f, 1));
        go.AddComponent<Interactive>().layer = Interactive.Layer.GardenBed;
        var bed = go.AddComponent<GardenBed>();
        Set(bed, "plantSpawnPoint", Child<Transform>(go.transform, "PlantSpot"));
        Set(bed, "bedRenderer", Child<MeshRenderer>(go.transform, "Soil"));
        var preview = Child<Transform>(go.transform, "PlantPreview").gameObject;
        preview.SetActive(false);
        Set(bed, "plantPreview", preview);
        Set(bed, "abandonedGrass", Child<Transform>(go.transform, "Grass").gameObject);
        var indicator = Child<RectTransform>(go.transform, "GrowIndicator");
        Set(bed, "growIndicatorContainer", indicator.gameObject);
        Set(bed, "growIndicatorOuter", Child<Image>(indicator, "Outer"));
        Set(bed, "growItemImage", Child<Image>(indicator, "Item"));
        Set(bed, "hitParticles", Engine.NewPrefab("HoeHitParticles", typeof(ParticleSystem)));
        Set(bed, "particlesSpawnPoint", go.transform);
        foreach (var material in new[] { "abandonedMaterial", "plowedMaterial", "fertilizedMaterial" }) Set(bed, material, new Material((Shader)null));
        Set(bed, "compostData", compost);
        Set(bed, "collectPlantParticles", Child<ParticleSystem>(go.transform, "CollectParticles"));
        Set(bed, "layerObjects", new[] { go });
        return bed;
    }

    // ---- paddock ----

    /// <summary>The paddock's chickens (each a collectible the player carries), its troughs filled with barley and
    /// water, the nest laying eggs; breeding every half minute to a minute.</summary>
    static void PaddockScene(Func<string, ItemData> item) {
        // The paddock (Game registers its animal count), its troughs and the animals' raid.
        var paddock = Obj<Paddock>();
        paddock.transform.position = new Vector3(-15, 0, -10);
        var pen = paddock.gameObject.AddComponent<BoxCollider>();
        pen.isTrigger = true;
        pen.center = new Vector3(0, 1, 0);
        pen.size = new Vector3(8, 2, 8);
        Set(paddock, "castCollider", pen);
        Set(paddock, "minIncreasePopulationTime", 30f);
        Set(paddock, "maxIncreasePopulationTime", 60f);
        Set(paddock, "animalsLayerMask", (LayerMask)LayerMask.GetMask("Interactive"));
        paddock.feederBarley = Trough(Feeder.Type.Food);
        paddock.feederWater = Trough(Feeder.Type.Water);
        paddock.tavernAnimalsRaidEvent = Obj<TavernAnimalsRaidEvent>();
        Set(paddock.tavernAnimalsRaidEvent, "paddock", paddock);
        Set(paddock.tavernAnimalsRaidEvent, "walkToTarget", Point("RaidTarget", new Vector3(0, 0, 5)));
        var chicken = item("Chicken");
        chicken.collectiblePrefab = ChickenPrefab(chicken).gameObject;
        Set(paddock, "animalPrefabs", new[] { chicken.collectiblePrefab.GetComponent<PaddockAnimal>() });
        foreach (var (trough, name, supply, unit, x) in new[] { (paddock.feederBarley, "FeederBarley", item("Barley"), 5, -4f), (paddock.feederWater, "FeederWater", item("WaterBucket"), 10, 4f) }) {
            trough.name = name;
            trough.transform.position = paddock.transform.position + new Vector3(x, 0, -5);
            InteractiveBox(trough.gameObject, new Vector3(0, 0.3f, 0), new Vector3(1.5f, 0.6f, 0.6f));
            var source = trough.supplySource;
            source.interactive = trough.gameObject.AddComponent<Interactive>();
            source.putEvent = Interactive.Event.UseDown;
            source.supplyItemUnitValue.Add(supply, (byte)unit);
        }
        var nest = Obj<EggsSource>();
        nest.name = "Nest";
        nest.transform.position = paddock.transform.position + new Vector3(3, 0, 3);
        var egg = item("Egg");
        var eggPrefab = Engine.NewPrefab("Egg", typeof(NetworkObject), typeof(Rigidbody), typeof(Interactive), typeof(CollectibleNet));
        InteractiveBox(eggPrefab, new Vector3(0, 0.05f, 0), Vector3.one * 0.1f);
        eggPrefab.GetComponent<CollectibleNet>().itemData = egg;
        eggPrefab.GetComponent<CollectibleNet>().interactive = eggPrefab.GetComponent<Interactive>();
        egg.collectiblePrefab = eggPrefab;
        Set(nest, "spawnItems", new List<ItemData> { egg });
        Set(nest, "minSpawnTime", 30);
    }

    /// <summary>A paddock trough with its supply.</summary>
    static Feeder Trough(Feeder.Type type) {
        var supply = Obj<SupplySource>();
        supply.maxValue = 10;
        var feeder = supply.gameObject.AddComponent<Feeder>();
        feeder.type = type;
        feeder.supplySource = supply;
        return feeder;
    }

    /// <summary>A chicken: a friendly creature of the paddock that the player picks up and drops as an item.</summary>
    static CreaturePaddockAnimal ChickenPrefab(ItemData itemData) {
        var root = Engine.NewPrefab("Chicken", typeof(NetworkObject), typeof(NavMeshAgent), typeof(Rigidbody), typeof(Animator), typeof(NetworkAnimator),
            typeof(Interactive), typeof(Vulnerable), typeof(CollectibleNet), typeof(PaddockAnimal), typeof(AgentLinkMover), typeof(CreaturePaddockAnimal));
        root.GetComponent<Rigidbody>().isKinematic = true;
        InteractiveBox(root, new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.5f, 0.5f));
        root.GetComponent<Interactive>().layer = Interactive.Layer.Animal;
        root.GetComponent<Vulnerable>().hpInit = 20;
        var collectible = root.GetComponent<CollectibleNet>();
        collectible.itemData = itemData;
        collectible.interactive = root.GetComponent<Interactive>();
        collectible.doNotAutoDespawn = true;
        Set(root.GetComponent<PaddockAnimal>(), "<AnimalType>k__BackingField", PaddockAnimal.Type.Chicken);
        var animal = root.GetComponent<CreaturePaddockAnimal>();
        Set(animal, "agentLinkMover", root.GetComponent<AgentLinkMover>());
        return animal;
    }

    // ---- fishing ----

    /// <summary>The pond (a fishing spot, its water a trigger), the rod with its float, and the fight's panel that the
    /// fishing state opens.</summary>
    static void Fishing(Func<string, ItemData> item) {
        var data = ScriptableObject.CreateInstance<FishingData>();
        data.items = new[] { new LootItemFishing { itemData = item("Fish"), dropChance = 1 } };
        // The fish holds still: the player keeps the line on it, or steers it off with the mouse and loses it.
        data.difficulties = new List<FishingData.FishingDifficulty> { new FishingData.FishingDifficulty { name = "Calm", minTime = 1, maxTime = 2, holdTime = 5 } };

        var spot = Obj<FishingSpot>();
        spot.name = "FishingSpot";
        spot.tag = "Water";
        spot.transform.position = new Vector3(15, 0, -10);
        var water = spot.gameObject.AddComponent<BoxCollider>();
        water.isTrigger = true;
        water.center = new Vector3(0, 0.25f, 0);
        water.size = new Vector3(6, 0.5f, 6);
        Set(spot, "fishingData", data);
        Set(spot, "minBiteTime", 5);
        Set(spot, "maxBiteTime", 6);

        var rod = item("FishingRod");
        rod.fpPrefab = FishingRodPrefab(rod).gameObject;
        rod.tpPrefab = Engine.NewPrefab("FishingRodTp");

        var panel = StatePanel(PlayerInventory.State.Fishing, "FishingUI");
        var ui = panel.gameObject.AddComponent<FishingUI>();
        ui.fishingData = data;
        Set(ui, "playerPiece", Child<RectTransform>(panel, "PlayerPiece"));
        Set(ui, "fishPiece", Child<RectTransform>(panel, "FishPiece"));
        Set(ui, "fillText", Child<TextMeshProUGUI>(panel, "Fill"));
        Set(ui, "gradient", new Gradient());
    }

    /// <summary>The rod in first person: its tip, the line, the float it casts, and a model child whose animator casts
    /// at the throw's event.</summary>
    static FishingRodTool FishingRodPrefab(ItemData rod) {
        var fp = Engine.NewPrefab("FishingRodFp", typeof(FishingRodTool), typeof(LineRenderer)).GetComponent<FishingRodTool>();
        var model = Child<Animator>(fp.transform, "Model");
        model.runtimeAnimatorController = Controller("FishingRod");
        var tip = Child<Transform>(fp.transform, "Tip");
        tip.localPosition = new Vector3(0.2f, 0.3f, 1f);
        var bobber = Engine.NewPrefab("Float", typeof(Rigidbody), typeof(BoxCollider), typeof(FishingFloat)).GetComponent<FishingFloat>();
        bobber.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
        bobber.tip = bobber.transform;
        Set(bobber, "floatCollider", bobber.GetComponent<BoxCollider>());
        Set(bobber, "particle", Child<ParticleSystem>(bobber.transform, "Splash"));
        Set(fp, "toolData", rod);
        Set(fp, "maxFloatDistance", 15f);
        Set(fp, "forwardThrowForce", 6f);
        Set(fp, "upThrowForce", 3f);
        Set(fp, "floatPrefab", bobber);
        Set(fp, "fishingRodTip", tip);
        Set(fp, "animListener", model.gameObject.AddComponent<AnimListener>());
        Set(fp, "fpAnimator", model);
        Set(fp, "lineRenderer", fp.GetComponent<LineRenderer>());
        return fp;
    }
}

/*
 * Plays through the world around the tavern with input lines and console commands: moving and
 * mending furniture, mess and cleaning, the garden bed and apple tree, the paddock's chickens,
 * fishing, and furniture kept through a save and load. The constructor hosts a new game and then
 * records every game event the Game singleton raises into a list, which the tests search by kind
 * or by exact tuple. Helpers look up item data by name, put items straight into the bag, select an
 * item's slot with its number key, and run a device through the cook panel's steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The world around the tavern: furniture, mess and cleaning, the garden and fruit tree, the paddock, fishing.</summary>
public class WorldTests : World {
    /// <summary>
    /// A new list for each test instance, so events never leak from one test into another.
    /// </summary>
    readonly List<(GameEvent e, uint obj, int value)> events = new List<(GameEvent, uint, int)>();

    public WorldTests() {
        HostNewGame();
        // The handler is subscribed after HostNewGame, so events raised while the game starts are
        // not recorded.
        Game.Instance.onGameEvent += (e, obj, value) => events.Add((e, obj, value));
    }

    static ContainerNet Bag => PlayerInventory.Instance.inventory;

    /// <summary>
    /// First throws when no item has that name, which fails the test at once.
    /// </summary>
    static ItemData Data(string name) => ItemManager.Instance.itemDataHub.itemData.First(i => i.name == name);

    static void Give(string name, ushort amount = 1) => Assert.True(Bag.AddNewItem(new Item(Data(name)) { amount = amount }, out _));

    /// <summary>Puts the item in hand: the key of its bag slot.</summary>
    static void Hold(string name) {
        // Takes the first bag item with the named data id and throws if the bag holds none.
        var item = Bag.items.AsEnumerable().First(i => i.dataId == Data(name).id);
        // Slot order 0 maps to Alpha1 and order 9 to Alpha0: (order + 1) % 10 gives 1 through 9,
        // then 0.
        Program.Line($"key Alpha{(item.order + 1) % 10}");
    }

    bool Saw(GameEvent e) => events.Any(x => x.e == e);

    /// <summary>
    /// Matches by name prefix and takes the first hit, so the name given must single out the object
    /// wanted.
    /// </summary>
    static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(c => c.name.StartsWith(name));

    /// <summary>What the cook panel does for the player (its recipe row; each stage's ingredient loaded, Cook), then the cook's time.</summary>
    static void Cook(CookingDevice device) {
        // Recipe 1 is set, then fed four carrots and two onions, one stage each.
        device.SetRecipeServerRpc(1);
        foreach (var (ingredient, amount) in new[] { ("Carrot", (ushort)4), ("Onion", (ushort)2) }) {
            Give(ingredient, amount);
            // OnItemDrop takes the bag item's own id, not its data id.
            device.OnItemDrop(Bag.items.AsEnumerable().First(i => i.dataId == Data(ingredient).id).id);
            device.Cook();
            // Each stage gets eight seconds to cook before the next ingredient is loaded.
            Engine.RunSeconds(8f);
        }
    }

    [Fact]
    public void FurnitureIsPickedUpPlacedOnASlotAndFreelyAndAWornPieceBreaksAndIsMendedWithTheHammer() {
        Program.Line("go Table");
        // Holding X for 2.5 seconds picks the piece up into the bag.
        Program.Line("key X 2.5");
        Assert.Equal(1u, Bag.GetItemAmount(Data("Table").id));
        Program.Line("go TableSlot2");
        Program.Line("key E");
        Assert.True(FurnitureManager.Instance.IsPlaceOccupied(2));
        Assert.Equal(new Vector3(4, 0, 5), Find<Furniture>("Table").transform.position);

        Program.Line("go Grill");
        Program.Line("key X 2.5");
        // R turns the held grill before E places it freely, which gives the 45 degree yaw checked
        // below.
        Program.Line("key R");
        Program.Line("key E");
        var grill = Find<Furniture>("Grill");
        Assert.Equal(45f, grill.transform.eulerAngles.y, 1);
        // There are two placements: the table on its slot and the grill.
        Assert.Equal(2, events.Count(x => x.e == GameEvent.FurniturePlace));

        // The first cook wears the grill out; the second breaks it.
        Cook(grill.cookingDevices[0]);
        Program.Line("go Grill");
        Program.Line("key E");
        // After the first cook, reliability has reached 0, so the second cook breaks the grill.
        Assert.Equal(0, grill.reliability.Value);
        Cook(grill.cookingDevices[0]);
        Assert.True(grill.isBroken.Value);
        Assert.True(Saw(GameEvent.FurnitureGotBroken));

        Give("Hammer");
        Hold("Hammer");
        // ToList copies the active points first, because mending one changes isActive while the
        // loop is running.
        foreach (var point in grill.GetComponentsInChildren<BreakPoint>().Where(p => p.isActive.Value).ToList()) {
            Program.Line($"go Grill/{point.name}");
            // Five seconds of hammering on each active point.
            Program.Line("key Mouse0 5");
        }
        Assert.False(grill.isBroken.Value);
        // One repair is counted, and reliability comes back at 90, not full.
        Assert.Equal(1, grill.repairCount);
        Assert.Equal(90, grill.reliability.Value);
        Assert.True(Saw(GameEvent.FurnitureFix));
    }

    [Fact]
    public void WebsAndJunkAppearAndTheBroomSweepsThemAwayAsTheCleanlinessFollows() {
        Give("Broom");
        // Over one minute webs and junk appear and cleanliness drops to 96; sweeping the web
        // brings it back to 100.
        Engine.RunSeconds(60f);
        Assert.Equal(96, GameStatus.Instance.cleanliness.Value);
        Program.Line("go Web");
        Program.Line("key Mouse0 1");
        Assert.Empty(Object.FindObjectsOfType<Mess>().Where(m => m.type == Mess.Type.Web));
        Assert.Equal(100, GameStatus.Instance.cleanliness.Value);

        // The hall's hay lies there from the start, and counts once the hall opens.
        Program.Line("xa 40");
        // Once the hall opens at 40 exp, the hay is the only active junk.
        Assert.Single(MessManager.Instance.activeJunk);
        Program.Line("go Hay");
        Program.Line("key Mouse0 1");
        Assert.Empty(MessManager.Instance.activeJunk);
        // Two ClearArea events: one for the web and one for the hay.
        Assert.Equal(2, events.Count(x => x.e == GameEvent.ClearArea));
    }

    [Fact]
    public void ABedIsPlowedFedPlantedAndWateredItsPlantTakenAndTheAppleTreeHarvestedAndRegrown() {
        // The key lines below depend on this order: Alpha4 picks Compost, Alpha3 CarrotSeed and
        // Alpha2 WateringCan.
        foreach (var item in new[] { "Hoe", "WateringCan", "CarrotSeed", "Compost" }) Give(item);
        Program.Line("go GardenBed");
        Program.Line("key Mouse0 1");
        Program.Line("key Alpha4");
        Program.Line("key E");
        Program.Line("key Alpha3");
        Program.Line("key E");
        Program.Line("key Alpha2");
        Program.Line("key Mouse0 0.5");
        var bed = Find<GardenBed>("GardenBed");
        Assert.True(bed.isWatered.Value);
        Assert.Equal(0u, Bag.GetItemAmount(Data("Compost").id));
        // Ten seconds for the carrot to grow before E harvests three.
        Program.Line("wait 10");
        Program.Line("key E 2.5");
        Assert.Equal(3u, Bag.GetItemAmount(Data("Carrot").id));
        // Assert.Equal compares sequences, so these three kinds must occur in this order once
        // other kinds are filtered out.
        Assert.Equal(new[] { GameEvent.PlowBed, GameEvent.PlantSeed, GameEvent.TakePlant },
            events.Select(x => x.e).Where(e => e is GameEvent.PlowBed or GameEvent.PlantSeed or GameEvent.TakePlant));

        Program.Line("go AppleTree");
        Program.Line("key E 2.5");
        uint apples = Bag.GetItemAmount(Data("Apple").id);
        // A harvest gives between 2 and 5 apples.
        Assert.InRange(apples, 2u, 5u);
        // A second harvest right away gives nothing; after 30 seconds the tree gives more.
        Program.Line("key E 2.5");
        Assert.Equal(apples, Bag.GetItemAmount(Data("Apple").id));
        Program.Line("wait 30");
        Program.Line("key E 2.5");
        Assert.True(Bag.GetItemAmount(Data("Apple").id) > apples, "the tree has grown new apples");
    }

    [Fact]
    public void ChickensCarriedIntoThePenAreCountedFedBredAndWalkedOffByTheRaid() {
        Give("Chicken");
        Give("Chicken");
        Give("Barley", 2);
        Give("WaterBucket");
        Program.Line("go Paddock");
        Program.Line("key W 0.5");
        // G is pressed twice, with Alpha2 in between, to put both chickens into the pen.
        Program.Line("key G");
        Program.Line("key Alpha2");
        Program.Line("key G");
        // The paddock's count and the recorded event both report 2 animals for object 0.
        Assert.Equal(2, Paddock.Instance.GetAnimalCount(GameEvent.AnimalCountInPaddock, 0));
        Assert.Contains((GameEvent.AnimalCountInPaddock, 0u, 2), events);

        Program.Line("key Alpha3");
        Program.Line("go FeederBarley");
        Program.Line("key E");
        Program.Line("key Alpha4");
        Program.Line("go FeederWater");
        Program.Line("key E");
        // Feeders 1 and 2 each report a fill of 10.
        Assert.Contains((GameEvent.PaddockFeederFill, 1u, 10), events);
        Assert.Contains((GameEvent.PaddockFeederFill, 2u, 10), events);
        Program.Line("wait 60");
        Assert.Contains((GameEvent.AnimalBorn, 1u, 1), events);
        Program.Line("go Egg");
        Program.Line("key E");
        Assert.True(Bag.GetItemAmount(Data("Egg").id) > 0);

        // The chickens have wandered and stood still; the raid sends them all to the tavern.
        var chickens = Object.FindObjectsOfType<PaddockAnimal>();
        // One hatches every 30 to 60 s: a second may have within the minute.
        Assert.InRange(chickens.Length, 3, 4);
        Program.Line("tra");
        Program.Line("wait 5");
        // The array was captured before the raid, so each chicken found then must end within 4
        // units of (0, 0, 5).
        Assert.All(chickens, c => Assert.InRange(Vector3.Distance(c.transform.position, new Vector3(0, 0, 5)), 0f, 4f));
    }

    [Fact]
    public void ALooseChickenWandersOnTheGround() {
        Program.Line("is 61");
        // The spawned item is found through its CreaturePaddockAnimal component.
        var chicken = Object.FindObjectOfType<CreaturePaddockAnimal>().transform;
        var from = chicken.position;
        Program.Line("wait 40");
        Assert.NotEqual(from, chicken.position);
        // Forty seconds must move it, yet it stays on the ground at y 0.
        Assert.Equal(0f, chicken.position.y, 3);
    }

    [Fact]
    public void TheRodCastAtTheSpotCatchesAFishHeldOnItAndLosesOneSteeredOffAndWearsOut() {
        Give("FishingRod");
        Program.Line("go FishingSpot");
        Program.Line("key Mouse0");
        Program.Line("wait 10");
        // One Fish, recorded under its data id, is caught within ten seconds of the cast.
        Assert.Contains((GameEvent.FishCaught, (uint)Data("Fish").id, 1), events);
        // After one catch the rod holds 10 durability.
        Assert.Equal(10, Bag.items.AsEnumerable().First(i => i.dataId == Data("FishingRod").id).durability);

        Program.Line("key Mouse0");
        Program.Line("wait 3");
        // The axis line pulls MouseY while a second fish is hooked; afterwards the player is back
        // in Play, only the first fish is in the bag, and the rod has left it.
        Program.Line("axis MouseY 5 4");
        Assert.Equal(PlayerInventory.State.Play, PlayerInventory.Instance.state);
        Assert.Equal(1u, Bag.GetItemAmount(Data("Fish").id));
        Assert.Equal(0u, Bag.GetItemAmount(Data("FishingRod").id));
    }

    [Fact]
    public void APieceMendedWithTheHammerCanBePickedUpAgain() {
        // The debug build's Delete key breaks the piece in sight.
        Master.Instance.isDebug = true;
        Program.Line("go Table");
        Program.Line("key Delete");
        var table = Find<Furniture>("Table");
        Assert.True(table.isBroken.Value);
        Give("Hammer");
        Program.Line("go BreakPoint0");
        Program.Line("key Mouse0 5");
        // Five seconds of hammering on the table's break point mends it.
        Assert.False(table.isBroken.Value);
        Program.Line("go Table");
        Program.Line("key X 2.5");
        // Once mended, the table can be picked up again.
        Assert.Equal(1u, Bag.GetItemAmount(Data("Table").id));
    }

    [Fact]
    public void ANewGamesFurnitureKeepsItsSlot() {
        // In a new game a table already holds slot 1.
        Assert.True(FurnitureManager.Instance.IsPlaceOccupied(1));
        Give("Table");
        // A second passes with a table in the bag, so the full slot 1 shows no preview and the
        // empty slot 2 shows one.
        Engine.RunSeconds(1f);
        Assert.False(Find<FurniturePlace>("TableSlot1").allowedFurniture[0].placeholderPreview.activeSelf);
        Assert.True(Find<FurniturePlace>("TableSlot2").allowedFurniture[0].placeholderPreview.activeSelf);
    }

    [Fact]
    public void EveryPieceComesBackOnLoadAndAJukeboxPickedUpLeavesTheWorldForTheBag() {
        Give("Table");
        Program.Line("go TableSlot2");
        Program.Line("key E");
        // These lines press, in order, the Escape key and then the Save, Exit, ConfirmExit,
        // LoadGame and Load buttons, which reload the save into Playtest.
        foreach (var line in new[] { "key Escape", "Save", "Exit", "ConfirmExit", "LoadGame", "Load" }) Program.Line(line);
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        // Order sorts the names, so the check does not depend on dictionary order; the two tables
        // are the starting one and the one placed on slot 2.
        Assert.Equal(new[] { "Grill", "Jukebox", "Stove", "Table", "Table" }, FurnitureManager.Instance.furniture.Values.Select(f => f.itemData.name).Order());
        Assert.True(FurnitureManager.Instance.IsPlaceOccupied(2));

        Program.Line("go Jukebox");
        Program.Line("key X 2.5");
        Assert.Equal(1u, Bag.GetItemAmount(Data("Jukebox").id));
        // A picked-up jukebox leaves no object behind in the scene.
        Assert.Null(Object.FindObjectOfType<Jukebox>());
    }

    [Fact]
    public void APlacedPieceKeepsItsWearAndRepairsOnASlotAndFreely() {
        // The item's durability and repair count become the placed piece's reliability and repair
        // count.
        Assert.True(Bag.AddNewItem(new Item(Data("Table")) { durability = 70, repairCount = 2 }, out _));
        Program.Line("go TableSlot2");
        Program.Line("key E");
        var table = Object.FindObjectsOfType<Furniture>().First(f => f.placeId == 2);
        Assert.Equal((70, 2), (table.reliability.Value, table.repairCount));

        Assert.True(Bag.AddNewItem(new Item(Data("Grill")) { durability = 50, repairCount = 1 }, out _));
        Program.Line("go PlayerSpawn3");
        Program.Line("key E");
        // placeId 0 picks out the grill placed freely at the spawn point, not on a slot.
        var grill = Object.FindObjectsOfType<Furniture>().First(f => f.itemData.name == "Grill" && f.placeId == 0);
        Assert.Equal((50, 1), (grill.reliability.Value, grill.repairCount));
    }
}

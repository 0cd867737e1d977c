/*
 * Drives the game's devices with the same input lines a player would use, starting each test from
 * a newly hosted game, then checks the bag, the devices' network variables and the supply values.
 * Helpers find item data by name, put items into the local player's container and read amounts
 * back by item id. They also find spawned components by object name. Lines hands each input line
 * to Program.Line in the order given, so every step acts on the state the previous one left. A few
 * tests call a server RPC or set a network variable directly to reach a timing or a sender that
 * input lines cannot produce.
 */
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

/// <summary>The devices as the player uses them: cooking, crafting, the item places and devices, washing, supplies and
/// wine, the alchemy lab and the recipe book; and the faults mended in their rules.</summary>
public class DeviceTests : World {
    /// <summary>
    /// xUnit builds a new instance for every test, so each test hosts its own fresh game and shares
    /// no device state with the others.
    /// </summary>
    public DeviceTests() => HostNewGame();

    /// <summary>
    /// The local player's own container; every Give, Has and bag check in these tests goes through
    /// it.
    /// </summary>
    static ContainerNet Bag => PlayerInventory.Instance.inventory;

    /// <summary>
    /// First throws when no item data has that name, so a misspelt name fails the test at once
    /// instead of yielding null.
    /// </summary>
    static ItemData Data(string name) => ItemManager.Instance.itemDataHub.itemData.First(i => i.name == name);

    /// <summary>Puts items in the bag, in its first free slot.</summary>
    static void Give(string name, ushort amount = 1) => Assert.True(Bag.AddNewItem(new Item(Data(name)) { amount = amount }, out _));

    /// <summary>
    /// Counts by the item data's id, which is why the tests can assert 0 for something that was
    /// used up.
    /// </summary>
    static uint Has(string name) => Bag.GetItemAmount(Data(name).id);

    /// <summary>
    /// Each line runs only after the previous one, so "go Stove" followed by "key E" uses the stove
    /// and not whatever stood near before.
    /// </summary>
    static void Lines(params string[] lines) {
        foreach (var line in lines) Program.Line(line);
    }

    /// <summary>
    /// Looks devices up by object name, for example "Stove(Clone)" for the instantiated stove;
    /// First throws when no object matches.
    /// </summary>
    static T Device<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(d => d.name == name);

    /// <summary>Stands on a pad and jumps on it: each landing enters it again.</summary>
    static void Stomp(string pad, int jumps) {
        // Walking onto the pad with W for 0.3 s counts as the first landing, and each later jump
        // adds one, so jumps = 3 means the walk-on plus two jumps.
        Lines("go " + pad, "key W 0.3");
        for (int i = 1; i < jumps; i++) Lines("key Space", "wait 1");
    }

    /// <summary>Fuels the forge, opens the workbench and crafts planks from three logs.</summary>
    static void CraftPlanks(ushort firewood) {
        // Three logs make the plank recipe; the firewood decides how long the forge burns, with 2
        // letting it die and 10 keeping it lit.
        Give("Log", 3);
        Give("Firewood", firewood);
        // The forge is lit before the workbench is opened, and "Plank" picks the recipe so that
        // Craft can be pressed.
        Lines("go Forge", "key E", "go Workbench", "key E", "Plank", "Craft");
    }

    /// <summary>
    /// The cook is asked for before any fire is lit, so the stove must wait in NoEnergy; each of
    /// the stew's two stages then needs its own ingredients and its own four seconds of fire.
    /// </summary>
    [Fact]
    public void AStewCooksInTwoStagesOverTheFireAndComesInABowl() {
        Give("Firewood", 10);
        Give("Carrot", 2);
        Give("Onion", 1);
        Give("Bowl", 1);
        Lines("go Stove", "key E", "Stew", "Less", "dclick CookBag/Carrot", "Cook");
        var stove = Device<CookingDevice>("Stove(Clone)");
        // With no lit energy source the cook is accepted but held in NoEnergy.
        Assert.Equal((byte)CookingDevice.State.NoEnergy, stove.state.Value);
        // An amount asked for before the cook reached the host changes nothing once it has begun.
        stove.SetItemAmountServerRpc(2);
        Assert.Equal((byte)CookingDevice.State.NoEnergy, stove.state.Value);
        // Four seconds of fire end the first stage: cookingStage is 1 and the state is Loading,
        // waiting for the onion.
        Lines("go Firebox", "key E", "wait 4");
        Assert.Equal((byte)CookingDevice.State.Loading, stove.state.Value);
        Assert.Equal(1, stove.cookingStage.Value);
        Assert.True(stove.GetComponent<CookingDeviceView>().canvasGO.activeSelf, "the stove shows the stew between its stages");
        // The onion starts the second stage, and four more seconds make the stew Ready.
        Lines("go Stove", "key E", "dclick CookBag/Onion", "Cook", "wait 4");
        Assert.Equal((byte)CookingDevice.State.Ready, stove.state.Value);
        // Taking the dish uses up the bowl as well, so the bag ends with the stew and none of its
        // ingredients or the bowl.
        Lines("key E");
        Assert.Equal(1u, Has("Stew"));
        Assert.Equal(0u, Has("Bowl") + Has("Carrot") + Has("Onion"));
    }

    /// <summary>
    /// Reading the recipe scroll first unlocks Soup; a stew made earlier is itself one of its
    /// ingredients.
    /// </summary>
    [Fact]
    public void TheScrollsSoupCooksOnTheStoveFromACarrotAndAStewAndComesInABowl() {
        Give("Firewood", 4);
        Give("Carrot");
        Give("Stew");
        Give("Bowl");
        Lines("go RecipeScroll", "key E", "go Firebox", "key E", "go Stove", "key E", "Soup", "dclick CookBag/Carrot", "dclick CookBag/Stew",
            "Cook", "wait 10", "go Stove", "key E");
        Assert.Equal(1u, Has("Soup"));
        Assert.Equal(0u, Has("Bowl") + Has("Carrot") + Has("Stew"));
    }

    /// <summary>
    /// The second stage starts shortly before the fire's charge runs out; the stew that becomes
    /// ready by then must still come out.
    /// </summary>
    [Fact]
    public void ADishReadyWhenTheFireDiesCanStillBeTaken() {
        Give("Firewood", 4);
        Give("Carrot", 2);
        Give("Onion", 1);
        Give("Bowl", 1);
        Lines("go Firebox", "key E", "go Stove", "key E", "Stew", "Less", "dclick CookBag/Carrot", "Cook", "wait 4",
            "go Stove", "key E", "dclick CookBag/Onion", "Cook");
        var fire = Device<EnergySource>("Firebox");
        // RunUntil gives up at its limit of 2000 and returns false, which fails the test with the
        // message.
        Assert.True(Engine.RunUntil(() => fire.charge.Value <= 0, 2000), "the fire dies");
        Lines("wait 2", "key E");
        Assert.Equal(1u, Has("Stew"));
    }

    /// <summary>
    /// Saving in the middle of the first stage, leaving to the main menu and loading must bring the
    /// stove back in that stage and not in the whole recipe.
    /// </summary>
    [Fact]
    public void AStewSavedInItsFirstStageKeepsThatStagesTimeOnceLoaded() {
        Give("Firewood", 10);
        Give("Carrot", 2);
        // Escape opens the pause menu; the game is saved before Exit and ConfirmExit leave it.
        Lines("go Stove", "key E", "Stew", "Less", "dclick CookBag/Carrot", "Cook", "key Escape", "Save", "Exit", "ConfirmExit");
        RunUntilScene("MainMenu");
        Lines("LoadGame", "Load");
        RunUntilScene("Playtest");
        var stove = Device<CookingDevice>("Stove(Clone)");
        // Loaded without a lit fire, the stove again waits for energy.
        Assert.Equal((byte)CookingDevice.State.NoEnergy, stove.state.Value);
        // Lit, the first of its two stages takes its 5 s, not the whole recipe's 10.
        Lines("go Firebox", "key E", "wait 4");
        Assert.Equal((byte)CookingDevice.State.Loading, stove.state.Value);
        Assert.Equal(1, stove.cookingStage.Value);
    }

    /// <summary>
    /// The craft takes all three logs at once, and the two planks then come out one per use key
    /// press.
    /// </summary>
    [Fact]
    public void TheWorkbenchCraftsPlanksTakenOneAtATime() {
        CraftPlanks(10);
        Assert.Equal(0u, Has("Log"));
        // Four seconds finish the craft, so the first press already gives a plank.
        Lines("wait 4", "key E");
        Assert.Equal(1u, Has("Plank"));
        Lines("key E");
        Assert.Equal(2u, Has("Plank"));
        // With both planks taken, the bench returns to Empty.
        Assert.Equal(CraftingDevice.State.Empty, Device<CraftingDevice>("Workbench").state.Value);
    }

    /// <summary>
    /// FindButton returns null while no recipe is chosen, so the Craft button appears only after
    /// "Plank".
    /// </summary>
    [Fact]
    public void TheCraftPanelOpensWithCraftOffUntilARecipeIsChosen() {
        Give("Log", 3);
        Lines("go Workbench", "key E");
        Assert.Null(Program.FindButton("Craft"));
        Lines("Plank");
        Assert.NotNull(Program.FindButton("Craft"));
    }

    /// <summary>
    /// Two firewood let the forge burn out; once its charge reaches 0, a plank that is ready must
    /// still be given out.
    /// </summary>
    [Fact]
    public void PlanksReadyWhenTheForgeDiesCanStillBeTaken() {
        CraftPlanks(2);
        var forge = Device<EnergySource>("Forge");
        Assert.True(Engine.RunUntil(() => forge.charge.Value <= 0, 2000), "the forge dies");
        Lines("wait 2", "key E");
        Assert.Equal(1u, Has("Plank"));
    }

    /// <summary>
    /// Despawn(false) removes the bench from the network but keeps the object in the scene, so the
    /// use key must open nothing and the player stays in Play.
    /// </summary>
    [Fact]
    public void ADespawnedWorkbenchNoLongerAnswersTheUseKey() {
        Device<CraftingDevice>("Workbench").GetComponent<Unity.Netcode.NetworkObject>().Despawn(false);
        Lines("go Workbench", "key E");
        Assert.Equal(PlayerInventory.State.Play, PlayerInventory.Instance.state);
    }

    /// <summary>
    /// Twelve seconds are well past the end of the craft; progress must stay at 100 while the
    /// planks sit Ready.
    /// </summary>
    [Fact]
    public void TheCraftProgressStaysFullWhileThePlanksWait() {
        CraftPlanks(10);
        Lines("wait 12");
        var bench = Device<CraftingDevice>("Workbench");
        Assert.Equal(CraftingDevice.State.Ready, bench.state.Value);
        Assert.Equal(100, bench.progress.Value);
    }

    /// <summary>
    /// One long tour of the item places: the two uses at the shelf take 2 of the 10 carrots from
    /// the bag, leaving 8.
    /// </summary>
    [Fact]
    public void TheShelfThePlacesTheJuiceTableTheTapTheBlockTheCrateAndTheServingTable() {
        Give("Carrot", 10);
        Give("Onion", 1);
        Give("Bottle");
        Give("Bottle");
        Give("Log", 10);
        Lines("go CarrotShelf", "key E 2.5", "key E");
        Assert.Equal(8u, Has("Carrot"));
        // Give fills the first free slot in order, so Alpha2 selects the onion for the onion place
        // before the juice table is used.
        Lines("go CarrotPlace", "key E", "key Alpha2", "go OnionPlace", "key E", "go JuiceTable", "key E");
        Assert.Equal(1u, Has("Juice"));
        // The tap fills the remaining empty bottle, so no bottle is left after juice and water.
        Lines("go WaterTap", "key E");
        Assert.Equal(1u, Has("Water"));
        Assert.Equal(0u, Has("Bottle"));
        // Alpha5 selects the logs, and the log place takes all ten.
        Lines("key Alpha5", "go LogPlace", "key E");
        Assert.Equal(0u, Has("Log"));
        // Locked and unlocked again, as a quest does, the place still gives its logs back.
        Device<ItemPlace>("LogPlace").inactive.Value = true;
        Device<ItemPlace>("LogPlace").inactive.Value = false;
        // Holding X for 2.5 s takes all ten logs back from the place.
        Lines("key X 2.5");
        Assert.Equal(10u, Has("Log"));
        // The chopping block turns one log into firewood, leaving 9 logs, and the carrot crate
        // leaves one carrot in the bag.
        Lines("key Alpha3", "go ChoppingBlock", "key E", "go CarrotCrate", "key E");
        Assert.Equal(9u, Has("Log"));
        Assert.Equal(1u, Has("Firewood"));
        Assert.Equal(1u, Has("Carrot"));
        // Holding E puts the juice on the serving slot, whose itemDataId then holds the juice's
        // id; the next press takes it back.
        Lines("go ServingSlot", "key E 2.5");
        Assert.Equal(0u, Has("Juice"));
        Assert.Equal(Data("Juice").id, Device<ServingTableSlot>("ServingSlot").itemDataId.Value);
        Lines("key E");
        Assert.Equal(1u, Has("Juice"));
    }

    /// <summary>
    /// The bottle must end up as juice, with no salad made from the carrots left over.
    /// </summary>
    [Fact]
    public void JuiceIsMadeInItsBottleEvenWhenTheLeftoversMakeASalad() {
        Give("Carrot", 3);
        Give("Onion", 1);
        Give("Bottle");
        Lines("go CarrotPlace", "key E", "key Alpha2", "go OnionPlace", "key E", "go JuiceTable", "key E");
        Assert.Equal(1u, Has("Juice"));
        Assert.Equal(0u, Has("Bottle") + Has("Salad"));
    }

    /// <summary>
    /// With a juice also in the bag, the tap fills only the empty bottle and leaves the juice
    /// alone.
    /// </summary>
    [Fact]
    public void AJuiceHeldAtTheTapIsNotPouredOutForWater() {
        Give("Juice");
        Give("Bottle");
        Lines("go WaterTap", "key E");
        Assert.Equal(1u, Has("Juice"));
        Assert.Equal(1u, Has("Water"));
        Assert.Equal(0u, Has("Bottle"));
    }

    /// <summary>
    /// The mug sits in the first slot and the water in the second, so Alpha2 pours the water into
    /// the sink before washing.
    /// </summary>
    [Fact]
    public void TheSinkWashesTheCarriedMugAndTheBasketAndThePressMakeWine() {
        Give("DirtyMug");
        Give("Water");
        Lines("key Alpha2", "go SinkWater", "key E", "go Sink", "key E");
        // Washing is a minigame; holding the left mouse button for 2 s finishes it and returns the
        // player to Play.
        Assert.Equal(PlayerInventory.State.Minigame, PlayerInventory.Instance.state);
        Lines("key Mouse0 2", "wait 2");
        Assert.Equal(1u, Has("Mug"));
        Assert.Equal(0u, Has("DirtyMug"));
        // A bottle of water adds 3 units and the wash uses 1, leaving 2.
        Assert.Equal(2, Device<SupplySource>("SinkWater").value.Value);
        Assert.Equal(PlayerInventory.State.Play, PlayerInventory.Instance.state);

        // Six grapes and two bottles: the basket crushed three times gives one wine, and the press
        // tub gives the other.
        Give("Grapes", 6);
        Give("Bottle");
        Give("Bottle");
        Lines("go GrapeBasket", "key E");
        Stomp("BasketPad", 3);
        Lines("go GrapeBasket", "key E");
        Assert.Equal(1u, Has("Wine"));
        Lines("go PressTub", "key E");
        Stomp("PressPad", 3);
        // Three landings in the tub leave 3 units of wort, enough to fill the second bottle.
        Assert.Equal(3, Device<SupplySource>("PressWort").value.Value);
        Lines("go PressWort", "key E");
        Assert.Equal(2u, Has("Wine"));
        Assert.Equal(0u, Has("Bottle"));
    }

    /// <summary>
    /// Each water bottle adds 3 units, so two poured together with a 2.5 s hold give 6.
    /// </summary>
    [Fact]
    public void PouringAllTheWaterInCountsEachBottlesUnitsAndOneAtATimeStopsAtTheMaximum() {
        Give("Water");
        Give("Water");
        Lines("go SinkWater", "key E 2.5");
        Assert.Equal(6, Device<SupplySource>("SinkWater").value.Value);
        Give("Water");
        Give("Water");
        // One more bottle makes 9; the next would make 12 but stops at the maximum, 10.
        Lines("key E", "key Alpha2", "key E");
        Assert.Equal(10, Device<SupplySource>("SinkWater").value.Value);
    }

    /// <summary>
    /// Five dirty plates and 6 units of water: after 10 s three plates are clean, and once no clean
    /// plate fits, the mugs are washed.
    /// </summary>
    [Fact]
    public void TheAutoDishwasherWashesMugsOnceNoCleanPlateFits() {
        Give("DirtyPlate", 5);
        Give("DirtyMug", 2);
        Give("Water");
        Give("Water");
        Lines("go AutoDirtyPlates", "key E", "go AutoWater", "key E 2.5", "wait 10");
        Assert.Equal(3, Device<SupplySource>("AutoCleanPlates").value.Value);
        Lines("go AutoDirtyPlates", "key E", "go AutoDirtyMugs", "key E", "wait 8");
        Assert.Equal(2, Device<SupplySource>("AutoCleanMugs").value.Value);
        Lines("go AutoCleanMugs", "key E");
        Assert.Equal(1u, Has("Mug"));
    }

    /// <summary>
    /// One bottle holds 3 units, exactly enough for three mugs, so the suds turn off when the last
    /// mug is washed.
    /// </summary>
    [Fact]
    public void TheAutoDishwasherStopsOnceItsLastWaterWashesItsLastDish() {
        Give("DirtyMug", 3);
        Give("Water");
        var suds = Device<AutoDishwasher>("AutoDishwasher").transform.Find("Suds").gameObject;
        Lines("go AutoDirtyMugs", "key E", "go AutoWater", "key E 2.5");
        Assert.True(suds.activeSelf, "it works");
        Lines("wait 8");
        Assert.Equal(3, Device<SupplySource>("AutoCleanMugs").value.Value);
        Assert.False(suds.activeSelf, "nothing left, it stops");
    }

    /// <summary>
    /// Taken without a bottle, the wine's 3 units stay in the basket; after a bottle is given, the
    /// same take yields one wine.
    /// </summary>
    [Fact]
    public void AWineTakenWithoutABottleStaysInTheBasket() {
        Give("Grapes", 3);
        Lines("go GrapeBasket", "key E");
        Stomp("BasketPad", 3);
        Lines("go GrapeBasket", "key E");
        Assert.Equal(3, Device<SupplySource>("GrapeBasket").value.Value);
        Give("Bottle");
        Lines("key E");
        Assert.Equal(1u, Has("Wine"));
        // A guest's take that reaches the host once the wine is gone makes none.
        Lines("connect Guest");
        // The guest's container is held under client id 1, the id the RPC below names as its
        // sender.
        Assert.True(ContainerManager.Instance.GetPlayerContainer(1, out var guestBag));
        Assert.True(guestBag.AddNewItem(new Item(Data("Bottle")), out _));
        // Calling the server RPC directly with SenderClientId 1 plays a guest's take arriving at
        // the host after the basket is empty.
        Device<WineCrushBasket>("GrapeBasket").TakeInteractServerRpc(0, new ServerRpcParams { Receive = { SenderClientId = 1 } });
        Assert.Equal(0u, guestBag.GetItemAmount(Data("Wine").id));
    }

    /// <summary>
    /// Herb with amanita is a wrong pair and brews Stuff; herb with root brews the Elixir.
    /// </summary>
    [Fact]
    public void TheLabBrewsStuffFromAWrongPairAndAnElixirAndTheBookShowsTheScrollsRecipeWithItsIngredients() {
        Give("Herb");
        Give("Root");
        Give("MushroomAmanita");
        Lines("go AlchemyLab", "key E", "dclick LabBag/Herb", "dclick LabBag/MushroomAmanita", "Brew");
        Assert.Equal(1u, Has("Stuff"));
        Give("Herb");
        Lines("dclick LabBag/Herb", "dclick LabBag/Root", "Brew");
        Assert.Equal(1u, Has("Elixir"));
        var soup = RecipeManager.Instance.recipeDataHub.recipeData.First(r => r.name == "Soup");
        // Tab and then F1 open the recipe book; before the scroll is read, the soup appears as "?
        // ? ?".
        Lines("key Tab", "key F1");
        Assert.Contains("? ? ?", Book());
        Lines("key F1", "go RecipeScroll", "key E");
        Assert.True(RecipeManager.Instance.IsRecipeOpen(soup.id));
        Lines("key F1", "Stew", "Soup");
        // Skip(2) drops the two recipe names the book lists, leaving the ingredient names in the
        // order the book shows them.
        Assert.Equal(new[] { "Carrot", "Stew", "Carrot", "Onion" }, Book().Skip(2).ToArray());
    }

    /// <summary>The recipe book's texts: the recipes listed, then the chosen one's ingredients.</summary>
    static string[] Book() => PlayerUI.Instance.RecipeAdvUI.GetComponentsInChildren<TMP_Text>()
        .Where(t => t.name == "Name" && t.text != "").Select(t => t.text).ToArray();
}

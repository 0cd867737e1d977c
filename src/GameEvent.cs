/// <summary>
/// Byte-backed, so every value must stay within 0..255. Explicit numbers pin each group, but
/// members without one take the previous value plus one.
/// </summary>
public enum GameEvent : byte
{
    /// <summary>
    /// Undefined is 0, the default value of an unset field.
    /// </summary>
    Undefined,
    Game, // Paused, Sped up
    //------------------
    PlayerSpawn, // [OwnerClientId]
    PlayerDespawn, // [OwnerClientId]
    TavernStatus, // [Started or Ended]
    Time, // [Time in seconds]
    Save, // [Save (triggers after saving info)]
    PlayerSpawnLocal,
    PlayerDeath,
    //------------------ Money
    MoneyAdded = 10, // [float Money (triggers NOT CHANGED), float Increment]
    MoneyRemoved = 11, // [float Money (triggers NOT CHANGED), float Decrement]
    ExpAdded = 12, // [int Experience]
    //----------------- Recipes
    RecipeCollected = 14, // [recipe Name (triggers after already collected)]
    //----------------- Items
    ItemAdded = 15, // [item Name (triggers NOT CHANGED), int Increment]
    ItemRemoved = 16, // [item Name (triggers NOT CHANGED), int Decrement]
    ItemCreated = 17, // [item Name (triggers NOT CHANGED), int Count]
    ItemTransformed = 18, // [item From Name, item To Name, int Count (triggers NOT CHANGED)]
    ItemHave = 19, // [item Name, bool Result]
    OneItemRemoved = 20, // [item Name]
    //----------------- Signals
    ItemBuy = 21, // [item Name]
    ItemSell = 22, // [item Name]
    ItemUse = 23, // [item Name]
    //----------------
    ItemPut,
    ItemTake,
    ItemGive,
    ItemCreatedCounter/* [item Name]*/,
    ItemDeliver = 29, // [Name] (counter)
    /// <summary>
    /// CustomerSpawn through SimultaneousCustomerCount take 30..40, continuing from ItemDeliver =
    /// 29. More than seven additions would reach CustomerEvent's 48 and produce duplicate values.
    /// </summary>
    CustomerSpawn,
    CustomerDespawn,
    CustomerSat,
    CustomerTookOrder,
    CustomerServed,
    DishServed,
    CustomerServedWithDish/*[item Name]*/,
    CustomerServedCounter/* [item Name]*/,
    CustomerGotDrunk,
    DrunkCustomerBanish,
    SimultaneousCustomerCount,
    CustomerEvent = 48, // [Customer event]
    CustomerEventCounter = 49, // [Customer event]
    /// <summary>
    /// FurniturePlace through VulnerableDeathCounter take 50..56, so at most three members fit
    /// before ItemPlaceAdd = 60.
    /// </summary>
    FurniturePlace, // [Furniture name]
    FurnitureRemove, // [Furniture name]
    FurnitureCount, // [Furniture name]
    FurnitureGotBroken, // [Furniture name]
    FurnitureFix, // [Furniture name]
    VulnerableDeath, // [Name]
    VulnerableDeathCounter, // [Name]
    //----------------- Item Place
    ItemPlaceAdd = 60, // [item Name, int Count, ItemPlace place]
    ItemPlaceRemove = 61, // [item Name, int Count, ItemPlace place]
    CollectibleSpawned = 62, // [string Client Id]
    CollectibleDespawned = 63, // [string Client Id]
    InteractiveTriggerArea = 69,
    LowVariety = 70,
    FireExtinguish = 71,
    PlowBed = 72, // [plantName, furnitureName]
    PlantSeed = 73, // [plantName, furnitureName]
    TakePlant = 74, // [plantName, furnitureName]
    //----------------- Item Shelf
    ItemShelfTake = 80, // [item Name, int Count, item Shelf]
    ItemShelfTakeCounter = 81, // [item Name, int Count, item Shelf]
    ItemShelfPut = 82, // [item Name, int Count, item Shelf]
    ItemShelfPutCounter = 83, // [item Name, int Count, item Shelf]
    //------------ FIshing
    FishCaught = 90, // [item Name]
    //----------------- Potions
    PotionCreated = 95, // [item Name]
    //----------------- Recipe Book
    MenuFood = 100, // [GameObject Room, ItemFood Food]
    DishwasherWash = 105, // [item Name (triggers NOT CHANGED), int Count]
    DishwasherFill = 106, // [item Name (triggers NOT CHANGED), int Count]
    DishwasherWashCounter = 107, // [int Count (triggers NOT CHANGED), int Count]
    DishwasherFillCounter = 108, // [item Name, int Count (triggers NOT CHANGED), int Count]
    // Things you need to clean
    ClearArea = 110, // [float ClearPoints]
    ClearAreaCounter = 111, // [float ClearPoints]

    AddAnimalInPaddock = 115, // [string animalName, int count]
    AnimalCountInPaddock = 116, // [Animal Type]
    PaddockFeederFill = 117, // [WaterFeeder Name]
    PaddockFeederFillCounter = 118, // [WaterFeeder Name]
    AnimalBorn = 119,
    BellRing = 130, // [Name]
    BellRingCounter = 131, // [Name]
    AllCaveTorchesFired = 150,
    GotTank = 151,
    WorldWall = 152,
    KissedTowerOrc = 153,
    DishServedJustInTime = 154,
    AllPotionsOpen = 155,
    //--------------- Quest Giver
    QuestGiverTalk = 200,
    QuestGiverReturn = 201,
    QuestStart = 202, // Name, QuestGiverName, Completed, IdCode, id
    QuestFinish = 203, // Name, On Completion Message
    QuestActive = 204,
    QuestCompleted = 205,
    //---------------
    CustomerAwayFeedPlaces = 220,
    CustomerAwayReputation = 221,
    CustomerAwayCleanliness = 222,
    CustomerAwayCantReachPlace = 223,
    GenericQuestSpawned = 230,
    DeliverFoodToCustomer = 231, // [string FoodID]
    EnemyWaveStarted = 240, // [string Wave id]
    EnemyWaveExterminated = 241, // [string Wave id, bool]
    EnemyWaveExterminatedCounter = 242, // [string Wave id, bool]
    /// <summary>
    /// QuestEvent and SpecialEvent sit at the top of the byte range. SpecialEvent is 255, so any
    /// member after it without an explicit value would overflow the byte range.
    /// </summary>
    QuestEvent = 254, // [object Type, string, bool]
    SpecialEvent = 255 // [object Type, string, bool]
}
/// <summary>
/// Byte-backed, with Undefined as 0 for the default value.
/// </summary>
public enum GenericQuestType : byte
{
    Undefined,
    FoodDelivery,
    FallenTree,
    Bandits
}

/*
 * Serializable snapshot of a whole game. SaveManager.SaveGameData fills it field by field and
 * JsonUtility writes it as JSON. Scene managers such as RecipeManager read it back when
 * SaveManager.isLoadingGame is set. The nested Saved classes carry per-object state in the same
 * form. Arrays and objects stay null when their manager was missing at save time, when a counter
 * had nothing to save, or when SaveManager cleared a demo save, so readers check for null before
 * use.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

[Serializable]
public class SaveData
{
    //save info
    public string dateTime;
    public string tavernName;

    //game status
    public ulong money;
    public uint exp;
    public byte level;
    /// <summary>
    /// Time of day in whole seconds, from DayNight's hour value times 3600 with the fraction
    /// dropped.
    /// </summary>
    public ulong dayTimeSeconds;
    /// <summary>
    /// These byte values are copied straight from GameStatus's networked values.
    /// </summary>
    public byte reputation;
    public byte serviceSpeed;
    public byte cleanliness;
    public byte allDishesVariety;
    /// <summary>
    /// Product item id in x and repetition count in y, as RecipeManager keeps them.
    /// </summary>
    public V2Ushort[] dishCount;
    /// <summary>
    /// Each entry holds a game event counter key in x and y and its count in z; null when no event
    /// had been counted.
    /// </summary>
    public Vector3Int[] gameEventCounter;
    public ushort[] servingTable; //last 4, first 1 chairId, second itemDataId
    public ushort[] destroyedDestructibles;
    public ushort[] activeWebs;
    public MessManager.SavedGO[] junk;

    public ushort[] completedQuests;
    public ushort[] activeQuests;
    public Vector2Int[] questTaskValues;
    public V2Ushort[] questTaskOrder;
    public GenericQuestRaw[] genericQuestRaw;

    public SavedQuestGiver[] questGivers;

    /// <summary>
    /// Each entry is a player container's id with a copy of its items.
    /// </summary>
    public SavedCont[] containers;
    /// <summary>
    /// Collectibles whose item data is flagged doNotSave are left out.
    /// </summary>
    public SavedColl[] collectibles;
    public SavedDevice[] devices;
    public ushort[] menuRecipes;
    public ushort[] secretRecipes;
    public byte[] openMusicTracks;

    public SavedGardenBed[] gardenBeds;

    public SavedPaddock paddock;

    public SavedTutorialTavernLight savedTutorialTavernLight;

    public ulong[] lastPlayerPlatformIdByPlayerIndex;

    public SavedCave cave;
}

[Serializable]
public class SavedCont
{
    public ushort id;
    public Item[] items;
    public SavedCont(ushort id, Item[] items) { this.id = id; this.items = items; }
}

[Serializable]
public class SavedColl
{
    public uint id;
    public Item item;
    public Vector3 pos;
    public Quaternion rot;
    public SavedColl(uint id, Item item, Vector3 pos, Quaternion rot) { this.id = id; this.item = item; this.pos = pos; this.rot = rot; }
}

[Serializable]
public class SavedQuestGiver
{
    public byte id;
    public bool isActive;
    public byte questState;
    public byte dialogState;
    public byte lineState;
    public SavedQuestGiver(byte id, bool isActive, byte questState, byte dialogState, byte lineState)
    { this.id = id; this.isActive = isActive; this.questState = questState; this.dialogState = dialogState; this.lineState = lineState; }
}

/// <summary>
/// Built by each Furniture's GetSavedDevice; the typed arrays and objects below are filled
/// according to the kind of device.
/// </summary>
[Serializable]
public class SavedDevice
{
    public ushort id;
    public ushort itemDataId;
    public ushort placeId;
    public Vector3 position;
    public Quaternion rotation;
    public ushort reliability;
    public bool isBroken;
    public byte repairCount;

    //device type
    public CookingDevice[] cookingDevices; //if mortar
    public ItemPlace[] itemPlaces; //if plate (for dish) and noticeBoard
    public ItemShelf[] itemShelves;
    public SupplySource[] supplySources;
    public Container container;
    public Jukebox jukebox;
    public LabDevice labDevice;

    [Serializable]
    public class CookingDevice
    {
        public ushort currentRecipeId;// = DevicePlace.shelfCount (10000) if ingredientShelf
        public byte itemAmount; //itemOnTray.Count or Difference.Count (retort with burnProcNS) || menuGenerator_itemAmountInNextMenu
        public byte progress; //0-100, start-complete //affects product quality ||for difference (retort with burnProcNS)
        public Item[] items; //for difference(retort with burnProcNS)  || menuGenerator_itemDataIdInNextMenu
        public byte state; //generic state ||retort: clean / ready to use / broken / no cell / have cell / cooking(doesnt needed?) / burn (progress>=MaxProgress) || grinder 0,1,4
        public byte cookingStage; //progress up if 3, do not move if 0,1,2 (retort)
    }
    [Serializable]
    public class ItemPlace
    {
        public Item item;
    }
    [Serializable] 
    public class SupplySource
    {
        public ushort value; //supplySource
    }
    [Serializable]
    public class ItemShelf
    {
        public byte count; //for ingredientSheves
    }

    [Serializable]
    public class Container
    {
        public ushort id; //id
        public Vector2Int size; //size
        public Item[] items; // id:count
    }
    [Serializable]
    public class Jukebox
    {
        public byte[] checkedMusicTracks;
        public bool loop;
        public byte volume; //0-255 -> 0-1
        public bool isPlaying;
    }
    [Serializable]
    public class LabDevice
    {
        public ushort[] itemDataIds;
    }
}

[Serializable]
public class SavedGardenBed
{
    public byte state;
    public ushort currentSeedId;
    public ushort remainingGrowTime;
    public ushort remainingWateringTime;
    public ushort remainingFertilizeTime;

    public SavedGardenBed(byte state, ushort currentSeedId, ushort remainingGrowTime, ushort remainingWateringTime, ushort remainingFertilizeTime)
    { this.state = state; this.currentSeedId = currentSeedId; this.remainingGrowTime = remainingGrowTime; 
        this.remainingWateringTime = remainingWateringTime; this.remainingFertilizeTime = remainingFertilizeTime; }
}

[Serializable]
public class SavedPaddock
{
    public ushort barleyFeeder;
    public ushort waterFeeder;
    public byte[] animals;

    /// <summary>
    /// animals is not set by this constructor; SaveGameData assigns it afterwards.
    /// </summary>
    public SavedPaddock(ushort barleyFeeder, ushort waterFeeder)
    { this.barleyFeeder = barleyFeeder; this.waterFeeder = waterFeeder; }
}

[Serializable]
public class SavedTutorialTavernLight
{
    public bool candleWasLighted;
    public SavedTutorialTavernLight(bool candleWasLighted) { this.candleWasLighted = candleWasLighted; }
}

[Serializable]
public class SavedCave
{
    public bool canSpawnByTimer;
    public byte remainingCaveLoot;
    public byte remainingCaveCreatures;
    public bool isBossKilled;
    public bool[] levers;
    /// <summary>
    /// The constructor takes levers before isBossKilled, the reverse of the field order, so
    /// positional calls must follow this order.
    /// </summary>
    public SavedCave(bool canSpawnByTimer, byte remainingCaveLoot, byte remainingCaveCreatures, bool[] levers, bool isBossKilled)
    {
        this.canSpawnByTimer = canSpawnByTimer;
        this.remainingCaveLoot = remainingCaveLoot;
        this.remainingCaveCreatures = remainingCaveCreatures;
        this.levers = levers;
        this.isBossKilled = isBossKilled;
    }
}

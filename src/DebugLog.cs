/*
 * Holds a persistent set of Inspector toggles that decide which subsystems write debug logs. Awake
 * publishes the instance and keeps it across scene loads. Consumers such as the text chat UIs read
 * it in their own Awake, so this Awake must run first, and flags changed later are not seen by
 * them.
 */
using UnityEngine;

public class DebugLog : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake to the last instance that ran it.
    /// </summary>
    public static DebugLog Instance;
    
    /// <summary>
    /// Turns logging on for every subsystem, whatever its own flag says.
    /// </summary>
    public bool logAll;
    /// <summary>
    /// Overrides both logAll and the individual flags. Consumers check it first, as in !logNothing
    /// &amp;&amp; (logAll || flag).
    /// </summary>
    public bool logNothing;

    /// <summary>
    /// Headers only group the flags in the Inspector and have no effect at run time.
    /// </summary>
    [Header("Main")]
    public bool master;
    
    public bool netManager;
    public bool appSettingsManager;
    public bool saveManager;
    public bool soundManager;
    public bool gameMusic;
    public bool cdeManager;
    public bool collectibleManager;
    public bool customersManager;
    public bool storageManager;
    public bool dayNight;
    public bool furnitureManager;
    public bool game;
    public bool gameStatus;
    public bool gameEventText;
    public bool interactiveManager;
    public bool itemManager;
    public bool inventoryItemUseManager;
    public bool playerManager;
    public bool recipeManager;
    public bool spawnManager;
    public bool questManager;
    public bool messManager;
    public bool gardenManager;
    public bool ordersManager;
    public bool achievements;
    public bool textChat;
    public bool fishing;
    public bool gamepad;
    public bool shop;

    [Header("Player")]
    public bool playerCamera;
    public bool playerInventory;
    public bool playerNet;
    public bool playerAnimTP;

    [Header("Interactive")]
    public bool interactive;
    public bool interactiveObject;

    public bool dishwasher;
    public bool collectible;
    public bool storage;
    public bool cookingDevice;
    public bool craftingDevice;
    public bool energySource;
    public bool furniture;
    public bool itemCombiner;
    public bool itemCharger;
    public bool itemDispenser;
    public bool itemPlace;
    public bool itemTransformer;
    public bool playerStateSwitch;
    public bool questGiver;
    public bool supplySource;
    public bool vulnerable;
    public bool vulnerableGroup;

    public bool gardenBed;
    public bool paddock;
    public bool fruitHarvest;

    public bool mess;

    public bool ordersDesk;

    public bool jukebox;

    public bool labDevice;

    public bool wallTorch;
    public bool caveLever;

    [Header("UI")]
    public bool appSettingsMenu;
    public bool craftUI;
    public bool cookUI;
    public bool cookingPotUI;
    public bool currentQuestUI;
    public bool foodMenuUI;
    public bool recipeMenuElementUI;
    public bool gameMenu;
    public bool inventoryUI;
    public bool mainMenu;
    public bool playerUI;
    public bool questBoardUI;
    public bool questMarksUI;
    public bool questUI;
    public bool recipeUI;
    public bool shopUI;
    public bool storageUI;
    public bool storageItemUI;

    [Header("Misc")]
    public bool gunTool;
    public bool interactiveTool;
    public bool enemyMelee;
    public bool enemyMeleeAir;

    public bool foodDeliveryController;
    public bool furnitureBreakMess;
    public bool banditCamp;

    public bool farmQuest;
    public bool breedingQuest;
    public bool huntQuest;
    public bool fishingQuest;
    public bool coachmanQuest;
    public bool herbalistQuest;
    public bool hermitQuest;
    public bool defenceQuest;
    public bool caveQuest;

    void Awake()
    {
        Instance = this;
        // Keeps this object across scene loads, so the flags stay in one place for the whole
        // session.
        DontDestroyOnLoad(this);
    }
}

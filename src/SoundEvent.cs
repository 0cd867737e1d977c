/*
 * Defines the 16-bit sound cue identifiers, from UI clicks and player steps through tools,
 * devices, creatures and customers to numbered voice lines and quest effects. Each area gets its
 * own numeric band. Within a band, cues take explicit bases, usually ten apart, and members
 * without an initializer count up by one from the member written just above them. Every real cue
 * carries an InspectorName path whose slashes group it into nested menus in the Unity inspector
 * dropdown. Members with no attribute are aliases that reuse another member's number. Unity saves
 * an enum field as its number, not its name, so saved scenes and assets depend on the numbers.
 */
using UnityEngine;

/// <summary>
/// Unity-serialized fields of this type hold the underlying ushort. Renaming a member leaves saved
/// data intact. Changing a member's value makes every saved field that held the old number point at
/// whatever member now owns it, or at no member.
/// </summary>
[System.Serializable]
public enum SoundEvent : ushort // < 65,535
{
    /// <summary>
    /// None is 0, the default of any field or array slot of this type that was never assigned. No
    /// other member uses 0, so an unset field reads as None rather than as a real cue.
    /// </summary>
    None = 0,

    // UI (1–999)
    [InspectorName("UI/MenuOpen")]       MenuOpen = 1,
    /// <summary>
    /// MenuClose takes 2 right after MenuOpen at 1. From InvOpen on, UI cues step by 10, which
    /// leaves nine unused values after each cue.
    /// </summary>
    [InspectorName("UI/MenuClose")]      MenuClose = 2,
    /// <summary>
    /// Open and close cues for the same screen sit on consecutive tens: InvOpen 10 and InvClose 20,
    /// ShopOpen 30 and ShopClose 40.
    /// </summary>
    [InspectorName("UI/InvOpen")]        InvOpen = 10,
    [InspectorName("UI/InvClose")]       InvClose = 20,
    [InspectorName("UI/ShopOpen")]       ShopOpen = 30,
    [InspectorName("UI/ShopClose")]      ShopClose = 40,
    /// <summary>
    /// ShopBuy 50 and ShopSell 60 continue the shop's tens after ShopClose.
    /// </summary>
    [InspectorName("UI/ShopBuy")]        ShopBuy = 50,
    [InspectorName("UI/ShopSell")]       ShopSell = 60,
    [InspectorName("UI/NewLevel")]       NewLevel = 70,
    /// <summary>
    /// The quest board uses 80, 90 and 100 for open, close and take. Page follows at 110.
    /// </summary>
    [InspectorName("UI/QuestBoardOpen")] QuestBoardOpen = 80,
    [InspectorName("UI/QuestBoardClose")] QuestBoardClose = 90,
    [InspectorName("UI/QuestBoardTake")] QuestBoardTake = 100,
    [InspectorName("UI/Page")]           Page = 110,
    /// <summary>
    /// FoodMenuOpen 120 and FoodMenuClose 130, then ChestOpen 140 and ChestClose 150, keep the
    /// open-then-close order.
    /// </summary>
    [InspectorName("UI/FoodMenuOpen")]   FoodMenuOpen = 120,
    [InspectorName("UI/FoodMenuClose")]  FoodMenuClose = 130,
    [InspectorName("UI/ChestOpen")]      ChestOpen = 140,
    [InspectorName("UI/ChestClose")]     ChestClose = 150,
    /// <summary>
    /// ItemUp and ItemDown have no initializer, so they become 161 and 162. DishwasherDishClean
    /// restarts at 170, so only 163 to 169 can take further implicit members here without reaching
    /// it.
    /// </summary>
    [InspectorName("UI/ItemTake")]       ItemTake = 160,
    [InspectorName("UI/ItemUp")]         ItemUp,
    [InspectorName("UI/ItemDown")]       ItemDown,
    /// <summary>
    /// ButtonPlus and ButtonMinus have no value of their own: they equal ItemUp (161) and ItemDown
    /// (162). A comparison between an alias and its target is always true. A switch cannot carry
    /// case labels for both, because the compiler rejects duplicate label values. Enum.ToString or
    /// Enum.GetName on 161 may return either name.
    /// </summary>
    ButtonPlus = ItemUp,
    ButtonMinus = ItemDown,
    /// <summary>
    /// DishwasherDishClean needs its explicit 170. Without it, the member would take ButtonMinus +
    /// 1, that is 163, because C# counts an implicit value from the member written just before it,
    /// alias or not.
    /// </summary>
    [InspectorName("UI/DishwasherDishClean")] DishwasherDishClean = 170,
    /// <summary>
    /// DishwasherDishIn at 175 gives DishwasherDishOut 176 implicitly. DishwasherDishDip is pinned
    /// at 180, so 177 to 179 stay free.
    /// </summary>
    [InspectorName("UI/DishwasherDishIn")] DishwasherDishIn = 175,
    [InspectorName("UI/DishwasherDishOut")] DishwasherDishOut,
    [InspectorName("UI/DishwasherDishDip")] DishwasherDishDip = 180,
    /// <summary>
    /// NewQuest at 190 sits between the dishwasher cues and the cook cues at 200, 210 and 220.
    /// </summary>
    [InspectorName("UI/NewQuest")]       NewQuest = 190,
    [InspectorName("UI/CookOpen")]       CookOpen = 200,
    [InspectorName("UI/CookClose")]      CookClose = 210,
    [InspectorName("UI/CookAddItem")]    CookAddItem = 220,
    /// <summary>
    /// LabOpen's explicit 230 is the base of the implicit lab run that follows.
    /// </summary>
    [InspectorName("UI/LabOpen")]        LabOpen = 230,
    /// <summary>
    /// LabClose through LabPotionFail are implicit: 231, 232, 233 and 234. LabItemDrop is 235 and
    /// ToolRepair at 240 leaves 236–239 free.
    /// </summary>
    [InspectorName("UI/LabClose")]       LabClose,
    [InspectorName("UI/LabAddItem")]     LabAddItem,
    [InspectorName("UI/LabPotionSuccess")] LabPotionSuccess,
    [InspectorName("UI/LabPotionFail")] LabPotionFail,
    /// <summary>
    /// LabItemDrop's explicit 235 equals the value the count would have given after LabPotionFail
    /// (234). Inserting a member anywhere in the implicit run above it would push LabPotionFail to
    /// 235, the same value as LabItemDrop, and make the two aliases of each other.
    /// </summary>
    [InspectorName("UI/LabItemDrop")] LabItemDrop = 235,
    /// <summary>
    /// ToolRepair sits right after the lab run. Moving it below 236 would share a value with a lab
    /// cue.
    /// </summary>
    [InspectorName("UI/ToolRepair")] ToolRepair = 240,

    /// <summary>
    /// The consumable cues jump to 500 and step by 10 to 520. That leaves 241 to 499 and 521 to 979
    /// unused inside the UI band.
    /// </summary>
    [InspectorName("UI/PotionUse")]      PotionUse = 500,
    [InspectorName("UI/DrinkUse")]       DrinkUse = 510,
    [InspectorName("UI/FoodUse")]        FoodUse = 520,

    /// <summary>
    /// UIButton sits at 980 and UIButtonSort takes 981 implicitly. The aliases below each resolve
    /// to one of these two values, so getting the name of 980 by value can return UIButton,
    /// UIClick, UI_SELECT or LabButton, with no fixed choice.
    /// </summary>
    [InspectorName("UI/Button")]         UIButton = 980,
    [InspectorName("UI/ButtonSort")]     UIButtonSort,
    /// <summary>
    /// An alias is a compile-time constant. A field set to UIClick in code and one set to UIButton
    /// in the inspector hold the same 980 at run time and cannot be told apart.
    /// </summary>
    UIClick = UIButton,
    UI_SELECT = UIButton,
    LabButton = UIButton,
    /// <summary>
    /// UISort follows UIButtonSort (981). UICheck below needs its explicit 990, or it would take
    /// 982.
    /// </summary>
    UISort = UIButtonSort,
    /// <summary>
    /// UICheck at 990 is the last UI cue, leaving 991 to 999 before the player band.
    /// </summary>
    [InspectorName("UI/Check")]          UICheck = 990,


    // FP (1000–1999)
    [InspectorName("Player/Main/FPStep")] FPStep = 1000,
    /// <summary>
    /// Player movement cues step by 10 from FPStep at 1000. Where a Female variant exists it sits
    /// at its base plus one: 1020 and 1021, 1040 and 1041, 1050 and 1051, 1060 and 1061, 1090 and
    /// 1091.
    /// </summary>
    [InspectorName("Player/Main/TPStep")] TPStep = 1010,
    [InspectorName("Player/Main/Jump")] PlayerJump = 1020,
    [InspectorName("Player/Main/JumpFemale")] PlayerJumpFemale = 1021,
    /// <summary>
    /// PlayerLand at 1030 has no Female partner, so 1031 is unused.
    /// </summary>
    [InspectorName("Player/Main/Land")] PlayerLand = 1030,
    [InspectorName("Player/Main/Damage")] PlayerDamage = 1040,
    [InspectorName("Player/Main/DamageFemale")] PlayerDamageFemale = 1041,
    /// <summary>
    /// PlayerHeavyDamage 1050 follows PlayerDamage 1040 and keeps the same plus-one Female pairing.
    /// </summary>
    [InspectorName("Player/Main/HeavyDamage")] PlayerHeavyDamage = 1050,
    [InspectorName("Player/Main/HeavyDamageFemale")] PlayerHeavyDamageFemale = 1051,
    [InspectorName("Player/Main/Death")] PlayerDeath = 1060,
    [InspectorName("Player/Main/DeathFemale")] PlayerDeathFemale = 1061,
    /// <summary>
    /// 1070 and 1080 are unused between PlayerDeathFemale (1061) and PlayerDemoShield (1090).
    /// </summary>
    [InspectorName("Player/Main/DemoShield")] PlayerDemoShield = 1090,
    [InspectorName("Player/Main/DemoShieldFemale")] PlayerDemoShieldFemale = 1091,
    /// <summary>
    /// Teleportate at 1100 is the last player cue. 1101 to 1999 stay free in this band.
    /// </summary>
    [InspectorName("Player/Main/Teleportate")] Teleportate = 1100,

    /// <summary>
    /// The interaction cues use 2010–2230 in steps of 10 and sit outside the 1000–1999 span named
    /// by the section header above.
    /// </summary>
    [InspectorName("Player/Interaction/DrinkPut")] DrinkPut = 2010,
    /// <summary>
    /// Drink and food cues come as put, take and fill triples in the same order: 2010 to 2030 for
    /// drink, 2040 to 2060 for food.
    /// </summary>
    [InspectorName("Player/Interaction/DrinkTake")] DrinkTake = 2020,
    [InspectorName("Player/Interaction/DrinkFill")] DrinkFill = 2030,
    [InspectorName("Player/Interaction/FoodPut")] FoodPut = 2040,
    [InspectorName("Player/Interaction/FoodTake")] FoodTake = 2050,
    [InspectorName("Player/Interaction/FoodFill")] FoodFill = 2060,

    /// <summary>
    /// The garden cues continue the steps of 10 at 2070, 2080, 2090 and 2100 with no gaps.
    /// </summary>
    [InspectorName("Player/Interaction/GardenFertilize")] GardenFertilize = 2070,
    [InspectorName("Player/Interaction/GardenPlantSeed")] GardenPlantSeed = 2080,
    [InspectorName("Player/Interaction/GardenPlantTake")] GardenPlantTake = 2090,
    [InspectorName("Player/Interaction/GardenPlow")] GardenPlow = 2100,
    [InspectorName("Player/Interaction/MessClean")] MessClean = 2110,
    /// <summary>
    /// MOP_CLEAN is an alias for MessClean and equals 2110. FurnitureSet keeps its explicit 2120,
    /// so it does not depend on the alias above it.
    /// </summary>
    MOP_CLEAN = MessClean,
    [InspectorName("Player/Interaction/FurnitureSet")] FurnitureSet = 2120,
    /// <summary>
    /// BucketFilling 2130 and BucketFill 2140 are two separate values. Selecting one never plays
    /// the other.
    /// </summary>
    [InspectorName("Player/Interaction/BucketFilling")] BucketFilling = 2130,
    [InspectorName("Player/Interaction/BucketFill")] BucketFill = 2140,
    /// <summary>
    /// MugPut, PlatePut and BarrelPut take 2150, 2160 and 2170 in sequence.
    /// </summary>
    [InspectorName("Player/Interaction/MugPut")] MugPut = 2150,
    [InspectorName("Player/Interaction/PlatePut")] PlatePut = 2160,
    [InspectorName("Player/Interaction/BarrelPut")] BarrelPut = 2170,
    [InspectorName("Player/Interaction/ScrollTake")] ScrollTake = 2180,
    [InspectorName("Player/Interaction/ApplesCollect")] ApplesCollect = 2190,
    [InspectorName("Player/Interaction/Lever")] Lever = 2200,
    /// <summary>
    /// RockButton equals Lever (2200), so the two names play the same cue. OpenCloseSign's explicit
    /// 2210 keeps it off the implicit 2201 that would follow the alias.
    /// </summary>
    RockButton = Lever,
    [InspectorName("Player/Interaction/OpenCloseSign")] OpenCloseSign = 2210,
    [InspectorName("Player/Interaction/MoneyLoot")] MoneyLoot = 2220,
    /// <summary>
    /// RingBell at 2230 ends the interaction run. 2231 to 3009 are unused before the first tool
    /// cue.
    /// </summary>
    [InspectorName("Player/Interaction/RingBell")] RingBell = 2230,

    // Tools (3000–3999)
    [InspectorName("Tools/Axe/Whoosh")]      AxeWhoosh = 3010,
    /// <summary>
    /// Axe, Torch, Broom, Hoe and Melee share one layout: swing at the base, hit at base + 10,
    /// break at base + 15. For example, AxeWhoosh 3010, AxeHit 3020 and AxeBreak 3025.
    /// </summary>
    [InspectorName("Tools/Axe/Hit")]         AxeHit = 3020,
    [InspectorName("Tools/Axe/Break")]         AxeBreak = 3025,
    /// <summary>
    /// The fishing rod block runs from 3030 to 3081. Fail sits at 3045, halfway between Catch
    /// (3040) and Break (3050).
    /// </summary>
    [InspectorName("Tools/FishingRod/Whoosh")] FishingRodWhoosh = 3030,
    [InspectorName("Tools/FishingRod/Catch")] FishingRodCatch = 3040,
    [InspectorName("Tools/FishingRod/Fail")] FishingRodFail = 3045,
    [InspectorName("Tools/FishingRod/Break")] FishingRodBreak = 3050,
    /// <summary>
    /// FishingRodBreaking equals FishingRodBreak (3050). FishingRodPullOut needs its explicit 3060,
    /// or it would become 3051.
    /// </summary>
    FishingRodBreaking = FishingRodBreak,
    [InspectorName("Tools/FishingRod/PullOut")] FishingRodPullOut = 3060,
    [InspectorName("Tools/FishingRod/Fishing")] FishingRodFishing = 3070,
    [InspectorName("Tools/FishingRod/BobberHitWater")] FishingRodBobberHitWater = 3080,
    /// <summary>
    /// The two bobber cues pair at 3080 and 3081, the ground variant at plus one.
    /// </summary>
    [InspectorName("Tools/FishingRod/BobberHitGround")] FishingRodBobberHitGround = 3081,
    /// <summary>
    /// The gun uses fire 3090, reload 3100, empty 3110 and break 3115. The crossbow repeats that
    /// layout 30 higher: 3120, 3130, 3140 and 3145.
    /// </summary>
    [InspectorName("Tools/Gun/Fire")]        GunFire = 3090,
    [InspectorName("Tools/Gun/Reload")]        GunReload = 3100,
    [InspectorName("Tools/Gun/Empty")]        GunEmpty = 3110,
    [InspectorName("Tools/Gun/Break")]         GunBreak = 3115,
    /// <summary>
    /// CrossbowFire 3120 minus GunFire 3090 is 30, the same offset as between each matching pair of
    /// gun and crossbow cues.
    /// </summary>
    [InspectorName("Tools/Crossbow/Fire")]   CrossbowFire = 3120,
    [InspectorName("Tools/Crossbow/Reload")] CrossbowReload = 3130,
    [InspectorName("Tools/Crossbow/Empty")]  CrossbowEmpty = 3140,
    [InspectorName("Tools/Crossbow/Break")]  CrossbowBreak = 3145,
    /// <summary>
    /// TorchWhoosh 3150, TorchHit 3160 and TorchBreak 3165 follow the swing, hit and break layout.
    /// </summary>
    [InspectorName("Tools/Torch/Whoosh")]    TorchWhoosh = 3150,
    [InspectorName("Tools/Torch/Hit")]       TorchHit = 3160,
    [InspectorName("Tools/Torch/Break")]       TorchBreak = 3165,
    /// <summary>
    /// TorchBurnLoop has no initializer, so it takes 3166. BroomWhoosh restarts at 3170, so 3167 to
    /// 3169 stay free.
    /// </summary>
    [InspectorName("Tools/Torch/BurnLoop")]    TorchBurnLoop,
    [InspectorName("Tools/Broom/Whoosh")]    BroomWhoosh = 3170,
    [InspectorName("Tools/Broom/Hit")]       BroomHit = 3180,
    [InspectorName("Tools/Broom/Break")]       BroomBreak = 3185,
    /// <summary>
    /// BroomCustomer takes 3186 after BroomBreak. SND_CUSTOMER_BROOM is an alias of that value, and
    /// HoeWhoosh's explicit 3190 keeps the alias from shifting what follows.
    /// </summary>
    [InspectorName("Tools/Broom/Customer")]       BroomCustomer,
    SND_CUSTOMER_BROOM = BroomCustomer,
    /// <summary>
    /// The hoe repeats the layout at 3190, 3200 and 3205.
    /// </summary>
    [InspectorName("Tools/Hoe/Whoosh")]      HoeWhoosh = 3190,
    [InspectorName("Tools/Hoe/Hit")]         HoeHit = 3200,
    [InspectorName("Tools/Hoe/Break")]       HoeBreak = 3205,
    /// <summary>
    /// The watering can has no swing cue. It has pour at 3210, fill at 3220 and break at 3225.
    /// </summary>
    [InspectorName("Tools/WateringCan/Pour")] WateringCanPour = 3210,
    [InspectorName("Tools/WateringCan/Fill")] WateringCanFill = 3220,
    [InspectorName("Tools/WateringCan/Break")] WateringCanBreak = 3225,
    /// <summary>
    /// RepairHammerHit at 3230 is the only hammer cue. 3231 to 3239 are unused.
    /// </summary>
    [InspectorName("Tools/RepairHammer/Hit")] RepairHammerHit = 3230,
    /// <summary>
    /// The melee cues use the plain names Whoosh and Break, while every other tool's break cue
    /// carries its tool prefix. Break is 3255, the last tool value.
    /// </summary>
    [InspectorName("Tools/Melee/Whoosh")]    Whoosh = 3240,
    [InspectorName("Tools/Melee/Slice")]     MeleeSlice = 3250,
    [InspectorName("Tools/Melee/Break")]     Break = 3255,

    /// <summary>
    /// CookReady is 4000 and CookPause takes 4001 implicitly, leaving 4002 to 4009 free before the
    /// cooking loops.
    /// </summary>
    [InspectorName("Devices/CookReady")] CookReady = 4000,
    [InspectorName("Devices/CookPause")] CookPause,
    /// <summary>
    /// One cooking cue per device steps by 10 from PotCooking 4010 to AlembicCooking 4060.
    /// </summary>
    [InspectorName("Devices/PotCooking")] PotCooking  = 4010,
    [InspectorName("Devices/PanCooking")] PanCooking = 4020,
    [InspectorName("Devices/OvenCooking")] OvenCooking = 4030,
    [InspectorName("Devices/BrewCooking")] BrewCooking = 4040,
    [InspectorName("Devices/FermentCooking")] FermentCooking = 4050,
    [InspectorName("Devices/AlembicCooking")] AlembicCooking = 4060,
    /// <summary>
    /// The C# names here do not match their inspector paths: CookingDevice_Under_Steam shows as
    /// Devices/CookSteam, CookingDevice_ContainerRemove as Devices/CookTake, and Pick as
    /// Devices/CombinerTake. Code uses the left-hand name, while the dropdown shows the path.
    /// </summary>
    [InspectorName("Devices/CookSteam")] CookingDevice_Under_Steam = 4070,
    [InspectorName("Devices/CookTake")] CookingDevice_ContainerRemove = 4080,
    [InspectorName("Devices/CombinerTake")] Pick = 4090,
    /// <summary>
    /// DishwasherFill at 4100 precedes the auto dishwasher's loop at 4110.
    /// </summary>
    [InspectorName("Devices/DishwasherFill")] DishwasherFill = 4100,
    /// <summary>
    /// 4071–4079, 4081–4089, 4091–4099 and 4120–4999 are unused.
    /// </summary>
    [InspectorName("Devices/AutoDishwasherWorkLoop")] AutoDishwasherWorkLoop = 4110,

    // Animals (5000–5999)
    [InspectorName("DomesticAnimals/Chiken/MoodLoop")] ChikenMoodLoop = 5000,
    /// <summary>
    /// Each domestic animal uses base + 0 for its mood loop, base + 2 for damage and base + 3 for
    /// death. Base + 1 (5001, 5011) is empty, which is the offset creatures use for attack.
    /// </summary>
    [InspectorName("DomesticAnimals/Chiken/Damage")] ChikenDamage = 5002,
    [InspectorName("DomesticAnimals/Chiken/Death")] ChikenDeath = 5003,
    /// <summary>
    /// PigMoodLoop at 5010 starts the pig's ten, which mirrors the chicken's offsets.
    /// </summary>
    [InspectorName("DomesticAnimals/Pig/MoodLoop")] PigMoodLoop = 5010,
    [InspectorName("DomesticAnimals/Pig/Damage")] PigDamage = 5012,
    [InspectorName("DomesticAnimals/Pig/Death")] PigDeath = 5013,

    // Creatures (6000–6999)
    [InspectorName("Creatures/Bear/MoodLoop")] BearMoodLoop = 6000,
    /// <summary>
    /// Each creature gets ten values laid out as mood loop + 0, attack + 1, damage + 2, death + 3.
    /// For example, WolfDeath 6023 is WolfMoodLoop 6020 plus 3.
    /// </summary>
    [InspectorName("Creatures/Bear/Attack")] BearAttack = 6001,
    [InspectorName("Creatures/Bear/Damage")] BearDamage = 6002,
    [InspectorName("Creatures/Bear/Death")] BearDeath = 6003,
    /// <summary>
    /// BearEarthquake at 6004 is the only creature cue at offset + 4.
    /// </summary>
    [InspectorName("Creatures/Bear/Earthquake")] BearEarthquake = 6004,
    [InspectorName("Creatures/Boar/MoodLoop")] BoarMoodLoop = 6010,
    [InspectorName("Creatures/Boar/Attack")]  BoarAttack = 6011,
    [InspectorName("Creatures/Boar/Damage")]  BoarDamage = 6012,
    [InspectorName("Creatures/Boar/Death")]  BoarDeath = 6013,
    /// <summary>
    /// Boar, Wolf, Crab, Toad and Turtle follow at 6010 to 6050, one ten each.
    /// </summary>
    [InspectorName("Creatures/Wolf/MoodLoop")] WolfMoodLoop = 6020,
    [InspectorName("Creatures/Wolf/Attack")] WolfAttack = 6021,
    [InspectorName("Creatures/Wolf/Damage")] WolfDamage = 6022,
    [InspectorName("Creatures/Wolf/Death")] WolfDeath = 6023,
    [InspectorName("Creatures/Crab/MoodLoop")] CrabMoodLoop = 6030,
    [InspectorName("Creatures/Crab/Attack")] CrabAttack = 6031,
    [InspectorName("Creatures/Crab/Damage")] CrabDamage = 6032,
    [InspectorName("Creatures/Crab/Death")] CrabDeath = 6033,
    [InspectorName("Creatures/Toad/MoodLoop")] ToadMoodLoop = 6040,
    [InspectorName("Creatures/Toad/Attack")] ToadAttack = 6041,
    [InspectorName("Creatures/Toad/Damage")] ToadDamage = 6042,
    [InspectorName("Creatures/Toad/Death")] ToadDeath = 6043,
    [InspectorName("Creatures/Turtle/MoodLoop")] TurtleMoodLoop = 6050,
    [InspectorName("Creatures/Turtle/Attack")] TurtleAttack = 6051,
    [InspectorName("Creatures/Turtle/Damage")] TurtleDamage = 6052,
    [InspectorName("Creatures/Turtle/Death")] TurtleDeath = 6053,
    /// <summary>
    /// Hornet at 6060 and HornetRanged at 6070 are separate species blocks with their own four
    /// cues.
    /// </summary>
    [InspectorName("Creatures/Hornet/MoodLoop")] HornetMoodLoop = 6060,
    [InspectorName("Creatures/Hornet/Attack")] HornetAttack = 6061,
    [InspectorName("Creatures/Hornet/Damage")] HornetDamage = 6062,
    [InspectorName("Creatures/Hornet/Death")] HornetDeath = 6063,
    [InspectorName("Creatures/HornetRanged/MoodLoop")] HornetRangedMoodLoop = 6070,
    [InspectorName("Creatures/HornetRanged/Attack")] HornetRangedAttack = 6071,
    [InspectorName("Creatures/HornetRanged/Damage")] HornetRangedDamage = 6072,
    [InspectorName("Creatures/HornetRanged/Death")] HornetRangedDeath = 6073,

    /// <summary>
    /// Orc has no mood loop, so 6080 is unused and its cues keep offsets + 1 to + 3.
    /// </summary>
    [InspectorName("Creatures/Orc/Attack")] OrcAttack = 6081,
    [InspectorName("Creatures/Orc/Damage")] OrcDamage = 6082,
    [InspectorName("Creatures/Orc/Death")] OrcDeath = 6083,

    /// <summary>
    /// Spider at 6090 and SpiderRanged at 6100 repeat the full four-cue layout.
    /// </summary>
    [InspectorName("Creatures/Spider/MoodLoop")] SpiderMoodLoop = 6090,
    [InspectorName("Creatures/Spider/Attack")] SpiderAttack = 6091,
    [InspectorName("Creatures/Spider/Damage")] SpiderDamage = 6092,
    [InspectorName("Creatures/Spider/Death")] SpiderDeath = 6093,
    [InspectorName("Creatures/SpiderRanged/MoodLoop")] SpiderRangedMoodLoop = 6100,
    [InspectorName("Creatures/SpiderRanged/Attack")] SpiderRangedAttack = 6101,
    [InspectorName("Creatures/SpiderRanged/Damage")] SpiderRangedDamage = 6102,
    [InspectorName("Creatures/SpiderRanged/Death")] SpiderRangedDeath = 6103,

    /// <summary>
    /// Zombie also starts at + 1, leaving 6110 unused.
    /// </summary>
    [InspectorName("Creatures/Zombie/Attack")] ZombieAttack = 6111,
    [InspectorName("Creatures/Zombie/Damage")] ZombieDamage = 6112,
    [InspectorName("Creatures/Zombie/Death")] ZombieDeath = 6113,

    /// <summary>
    /// ZombieHound at 6120 has all four cues, including its mood loop.
    /// </summary>
    [InspectorName("Creatures/ZombieHound/MoodLoop")] ZombieHoundMoodLoop = 6120,
    [InspectorName("Creatures/ZombieHound/Attack")] ZombieHoundAttack = 6121,
    [InspectorName("Creatures/ZombieHound/Damage")] ZombieHoundDamage = 6122,
    [InspectorName("Creatures/ZombieHound/Death")] ZombieHoundDeath = 6123,
    /// <summary>
    /// Ghoul leaves 6130 empty like Orc and Zombie. GhoulDeath 6133 is the last creature value, so
    /// 6134 to 7009 are free.
    /// </summary>
    [InspectorName("Creatures/Ghoul/Attack")] GhoulAttack = 6131,
    [InspectorName("Creatures/Ghoul/Damage")] GhoulDamage = 6132,
    [InspectorName("Creatures/Ghoul/Death")] GhoulDeath = 6133,

    /// <summary>
    /// Male customer cues step by 10 from 7010 to 7090, nine in all. 7000 is unused.
    /// </summary>
    [InspectorName("Customers/Male/Hi")] MaleCustomerHi = 7010,
    [InspectorName("Customers/Male/Waiting")] MaleCustomerWaiting = 7020,
    [InspectorName("Customers/Male/Thanks")] MaleCustomerThanks = 7030,
    [InspectorName("Customers/Male/Eating")] MaleCustomerEating = 7040,
    [InspectorName("Customers/Male/EatingDone")] MaleCustomerEatingDone = 7050,
    [InspectorName("Customers/Male/Mumbling")] MaleCustomerMumbling = 7060,
    [InspectorName("Customers/Male/Angry")] MaleCustomerAngry = 7070,
    [InspectorName("Customers/Male/Bye")] MaleCustomerBye = 7080,
    [InspectorName("Customers/Male/Scream")] MaleCustomerScream = 7090,

    /// <summary>
    /// Female customer cues mirror the male list 100 higher in the same order. For example,
    /// FemaleCustomerAngry 7170 is MaleCustomerAngry 7070 plus 100.
    /// </summary>
    [InspectorName("Customers/Female/Hi")] FemaleCustomerHi = 7110,
    [InspectorName("Customers/Female/Waiting")] FemaleCustomerWaiting = 7120,
    [InspectorName("Customers/Female/Thanks")] FemaleCustomerThanks = 7130,
    [InspectorName("Customers/Female/Eating")] FemaleCustomerEating = 7140,
    [InspectorName("Customers/Female/EatingDone")] FemaleCustomerEatingDone = 7150,
    [InspectorName("Customers/Female/Mumbling")] FemaleCustomerMumbling = 7160,
    [InspectorName("Customers/Female/Angry")] FemaleCustomerAngry = 7170,
    [InspectorName("Customers/Female/Bye")] FemaleCustomerBye = 7180,
    [InspectorName("Customers/Female/Scream")] FemaleCustomerScream = 7190,

    /// <summary>
    /// MerchantDemoIntroHello is 10000 and Repeat takes 10001, so MerchantDemoIntro0 is 10002 and
    /// MerchantDemoIntro9 is 10011. The digit in a name is not its offset from the base.
    /// </summary>
    [InspectorName("VO/MerchantDemoIntro/Hello")]  MerchantDemoIntroHello = 10000,
    [InspectorName("VO/MerchantDemoIntro/Repeat")] MerchantDemoIntroRepeat,
    [InspectorName("VO/MerchantDemoIntro/0")] MerchantDemoIntro0,
    [InspectorName("VO/MerchantDemoIntro/1")] MerchantDemoIntro1,
    [InspectorName("VO/MerchantDemoIntro/2")] MerchantDemoIntro2,
    [InspectorName("VO/MerchantDemoIntro/3")] MerchantDemoIntro3,
    [InspectorName("VO/MerchantDemoIntro/4")] MerchantDemoIntro4,
    [InspectorName("VO/MerchantDemoIntro/5")] MerchantDemoIntro5,
    [InspectorName("VO/MerchantDemoIntro/6")] MerchantDemoIntro6,
    [InspectorName("VO/MerchantDemoIntro/7")] MerchantDemoIntro7,
    [InspectorName("VO/MerchantDemoIntro/8")] MerchantDemoIntro8,
    [InspectorName("VO/MerchantDemoIntro/9")] MerchantDemoIntro9,

    /// <summary>
    /// MerchantDemoEnd has no base of its own: its three members continue at 10012, 10013 and
    /// 10014. Adding a DemoIntro member above them shifts all three, and 10015 to 10019 are the
    /// only spare values before MerchantIntroHello.
    /// </summary>
    [InspectorName("VO/MerchantDemoEnd/0")] MerchantDemoEnd0,
    [InspectorName("VO/MerchantDemoEnd/1")] MerchantDemoEnd1,
    [InspectorName("VO/MerchantDemoEnd/2")] MerchantDemoEnd2,

    /// <summary>
    /// MerchantIntro fills 10020 to 10039 exactly: Hello, Repeat, 0 to 11 at 10022 to 10033, then
    /// six f-suffixed members. Any further implicit member here would take 10040 and become an
    /// alias of MerchantScarecrow.
    /// </summary>
    [InspectorName("VO/MerchantIntro/Hello")] MerchantIntroHello = 10020,
    [InspectorName("VO/MerchantIntro/Repeat")] MerchantIntroRepeat,
    [InspectorName("VO/MerchantIntro/0")] MerchantIntro0,
    [InspectorName("VO/MerchantIntro/1")] MerchantIntro1,
    [InspectorName("VO/MerchantIntro/2")] MerchantIntro2,
    [InspectorName("VO/MerchantIntro/3")] MerchantIntro3,
    [InspectorName("VO/MerchantIntro/4")] MerchantIntro4,
    [InspectorName("VO/MerchantIntro/5")] MerchantIntro5,
    [InspectorName("VO/MerchantIntro/6")] MerchantIntro6,
    [InspectorName("VO/MerchantIntro/7")] MerchantIntro7,
    [InspectorName("VO/MerchantIntro/8")] MerchantIntro8,
    [InspectorName("VO/MerchantIntro/9")] MerchantIntro9,
    [InspectorName("VO/MerchantIntro/10")] MerchantIntro10,
    [InspectorName("VO/MerchantIntro/11")] MerchantIntro11,
    /// <summary>
    /// In this series all f-suffixed members come after the plain ones, 1f at 10034 through 11f at
    /// 10039, rather than next to their numbered partner.
    /// </summary>
    [InspectorName("VO/MerchantIntro/1f")] MerchantIntro1f,
    [InspectorName("VO/MerchantIntro/3f")] MerchantIntro3f,
    [InspectorName("VO/MerchantIntro/5f")] MerchantIntro5f,
    [InspectorName("VO/MerchantIntro/7f")] MerchantIntro7f,
    [InspectorName("VO/MerchantIntro/9f")] MerchantIntro9f,
    [InspectorName("VO/MerchantIntro/11f")] MerchantIntro11f,

    /// <summary>
    /// The merchant character cues run from MerchantScarecrow 10040 to MerchantFairy 10048, leaving
    /// 10049 free.
    /// </summary>
    [InspectorName("VO/Merchant/Scarecrow")]  MerchantScarecrow = 10040,
    [InspectorName("VO/Merchant/Deer")]       MerchantDeer,
    [InspectorName("VO/Merchant/Cow")]        MerchantCow,
    [InspectorName("VO/Merchant/Mermaid")]    MerchantMermaid,
    [InspectorName("VO/Merchant/Herbalist")] MerchantHerbalist,
    [InspectorName("VO/Merchant/Coachman")] MerchantCoachman,
    /// <summary>
    /// MerchantHermit0 and MerchantHermit1 take 10046 and 10047 in order.
    /// </summary>
    [InspectorName("VO/Merchant/Hermit0")] MerchantHermit0,
    [InspectorName("VO/Merchant/Hermit1")] MerchantHermit1,
    [InspectorName("VO/Merchant/Fairy")] MerchantFairy,

    /// <summary>
    /// MerchantCave runs from 10050 to 10058, its three f-suffixed members at 10056 to 10058,
    /// leaving 10059 free.
    /// </summary>
    [InspectorName("VO/MerchantCave/0")] MerchantCave0 = 10050,
    [InspectorName("VO/MerchantCave/1")] MerchantCave1,
    [InspectorName("VO/MerchantCave/2")] MerchantCave2,
    [InspectorName("VO/MerchantCave/3")] MerchantCave3,
    [InspectorName("VO/MerchantCave/4")] MerchantCave4,
    [InspectorName("VO/MerchantCave/5")] MerchantCave5,
    [InspectorName("VO/MerchantCave/1f")] MerchantCave1f,
    [InspectorName("VO/MerchantCave/3f")] MerchantCave3f,
    [InspectorName("VO/MerchantCave/5f")] MerchantCave5f,

    /// <summary>
    /// MerchantCaveDone fills 10060 to 10069 exactly. Scarecrow1_Hello at 10100 leaves 10070 to
    /// 10099 unused.
    /// </summary>
    [InspectorName("VO/MerchantCaveDone/0")] MerchantCaveDone0 = 10060,
    [InspectorName("VO/MerchantCaveDone/1")] MerchantCaveDone1,
    [InspectorName("VO/MerchantCaveDone/2")] MerchantCaveDone2,
    [InspectorName("VO/MerchantCaveDone/3")] MerchantCaveDone3,
    [InspectorName("VO/MerchantCaveDone/4")] MerchantCaveDone4,
    [InspectorName("VO/MerchantCaveDone/5")] MerchantCaveDone5,
    [InspectorName("VO/MerchantCaveDone/6")] MerchantCaveDone6,
    [InspectorName("VO/MerchantCaveDone/1f")] MerchantCaveDone1f,
    [InspectorName("VO/MerchantCaveDone/3f")] MerchantCaveDone3f,
    [InspectorName("VO/MerchantCaveDone/5f")] MerchantCaveDone5f,

    /// <summary>
    /// The Scarecrow1 header holds Hello 10100, Repeat 10101 and also Scarecrow5_Repeat at 10102.
    /// The Scarecrow5 series has no header block of its own.
    /// </summary>
    [InspectorName("VO/Scarecrow1/Hello")] Scarecrow1_Hello = 10100,
    [InspectorName("VO/Scarecrow1/Repeat")] Scarecrow1_Repeat,
    [InspectorName("VO/Scarecrow5/Repeat")] Scarecrow5_Repeat,
    /// <summary>
    /// Scarecrow1_0 to Scarecrow1_9 take 10110 to 10119. Scarecrow1_0f restarts at 10120, so the
    /// two runs stay in separate tens.
    /// </summary>
    [InspectorName("VO/Scarecrow1/0")] Scarecrow1_0 = 10110,
    [InspectorName("VO/Scarecrow1/1")] Scarecrow1_1,
    [InspectorName("VO/Scarecrow1/2")] Scarecrow1_2,
    [InspectorName("VO/Scarecrow1/3")] Scarecrow1_3,
    [InspectorName("VO/Scarecrow1/4")] Scarecrow1_4,
    [InspectorName("VO/Scarecrow1/5")] Scarecrow1_5,
    [InspectorName("VO/Scarecrow1/6")] Scarecrow1_6,
    [InspectorName("VO/Scarecrow1/7")] Scarecrow1_7,
    [InspectorName("VO/Scarecrow1/8")] Scarecrow1_8,
    [InspectorName("VO/Scarecrow1/9")] Scarecrow1_9,
    /// <summary>
    /// The even-numbered f members 0f to 8f take 10120 to 10124.
    /// </summary>
    [InspectorName("VO/Scarecrow1/0f")] Scarecrow1_0f = 10120,
    [InspectorName("VO/Scarecrow1/2f")] Scarecrow1_2f,
    [InspectorName("VO/Scarecrow1/4f")] Scarecrow1_4f,
    [InspectorName("VO/Scarecrow1/6f")] Scarecrow1_6f,
    [InspectorName("VO/Scarecrow1/8f")] Scarecrow1_8f,

    /// <summary>
    /// Scarecrow2 repeats the layout: 10130 to 10139 for the numbered lines, 10140 to 10144 for the
    /// f members.
    /// </summary>
    [InspectorName("VO/Scarecrow2/0")] Scarecrow2_0 = 10130,
    [InspectorName("VO/Scarecrow2/1")] Scarecrow2_1,
    [InspectorName("VO/Scarecrow2/2")] Scarecrow2_2,
    [InspectorName("VO/Scarecrow2/3")] Scarecrow2_3,
    [InspectorName("VO/Scarecrow2/4")] Scarecrow2_4,
    [InspectorName("VO/Scarecrow2/5")] Scarecrow2_5,
    [InspectorName("VO/Scarecrow2/6")] Scarecrow2_6,
    [InspectorName("VO/Scarecrow2/7")] Scarecrow2_7,
    [InspectorName("VO/Scarecrow2/8")] Scarecrow2_8,
    [InspectorName("VO/Scarecrow2/9")] Scarecrow2_9,
    [InspectorName("VO/Scarecrow2/0f")] Scarecrow2_0f = 10140,
    [InspectorName("VO/Scarecrow2/2f")] Scarecrow2_2f,
    [InspectorName("VO/Scarecrow2/4f")] Scarecrow2_4f,
    [InspectorName("VO/Scarecrow2/6f")] Scarecrow2_6f,
    [InspectorName("VO/Scarecrow2/8f")] Scarecrow2_8f,

    /// <summary>
    /// Scarecrow3's implicit run goes from 10150 through Scarecrow3_2f at 10159. The last two
    /// members are pinned below the base, so values in this series do not follow the order of their
    /// names.
    /// </summary>
    [InspectorName("VO/Scarecrow3/0")] Scarecrow3_0 = 10150,
    [InspectorName("VO/Scarecrow3/1")] Scarecrow3_1,
    [InspectorName("VO/Scarecrow3/2")] Scarecrow3_2,
    [InspectorName("VO/Scarecrow3/3")] Scarecrow3_3,
    [InspectorName("VO/Scarecrow3/4")] Scarecrow3_4,
    [InspectorName("VO/Scarecrow3/5")] Scarecrow3_5,
    [InspectorName("VO/Scarecrow3/6")] Scarecrow3_6,
    [InspectorName("VO/Scarecrow3/7")] Scarecrow3_7,
    [InspectorName("VO/Scarecrow3/0f")] Scarecrow3_0f,
    [InspectorName("VO/Scarecrow3/2f")] Scarecrow3_2f,
    /// <summary>
    /// Scarecrow3_4f 10149 and Scarecrow3_6f 10148 sit in the unused tail after Scarecrow2_8f
    /// (10144). A fourth member appended to the Scarecrow2 f run would take 10148 and share it with
    /// Scarecrow3_6f.
    /// </summary>
    [InspectorName("VO/Scarecrow3/4f")] Scarecrow3_4f = 10149,
    [InspectorName("VO/Scarecrow3/6f")] Scarecrow3_6f = 10148,

    [InspectorName("VO/Scarecrow4/0")] Scarecrow4_0 = 10160,
    [InspectorName("VO/Scarecrow4/1")] Scarecrow4_1,
    [InspectorName("VO/Scarecrow4/2")] Scarecrow4_2,
    [InspectorName("VO/Scarecrow4/3")] Scarecrow4_3,
    [InspectorName("VO/Scarecrow4/4")] Scarecrow4_4,
    [InspectorName("VO/Scarecrow4/5")] Scarecrow4_5,
    [InspectorName("VO/Scarecrow4/6")] Scarecrow4_6,
    [InspectorName("VO/Scarecrow4/7")] Scarecrow4_7,
    [InspectorName("VO/Scarecrow4/8")] Scarecrow4_8,
    [InspectorName("VO/Scarecrow4/9")] Scarecrow4_9,
    [InspectorName("VO/Scarecrow4/0f")] Scarecrow4_0f,
    [InspectorName("VO/Scarecrow4/2f")] Scarecrow4_2f,
    [InspectorName("VO/Scarecrow4/4f")] Scarecrow4_4f,
    [InspectorName("VO/Scarecrow4/6f")] Scarecrow4_6f,
    [InspectorName("VO/Scarecrow4/8f")] Scarecrow4_8f,

    /// <summary>
    /// Scarecrow5 occupies 10180 to 10184. Its repeat cue is the 10102 in the Scarecrow1 header.
    /// </summary>
    [InspectorName("VO/Scarecrow5/0")] Scarecrow5_0 = 10180,
    [InspectorName("VO/Scarecrow5/1")] Scarecrow5_1,
    [InspectorName("VO/Scarecrow5/2")] Scarecrow5_2,
    [InspectorName("VO/Scarecrow5/0f")] Scarecrow5_0f,
    [InspectorName("VO/Scarecrow5/2f")] Scarecrow5_2f,

    /// <summary>
    /// The Deer header holds Hello 10200, Repeat 10201 and Deer4_Repeat 10202, in the same way
    /// Scarecrow5's repeat sits under Scarecrow1.
    /// </summary>
    [InspectorName("VO/Deer1/Hello")] Deer1_Hello = 10200,
    [InspectorName("VO/Deer1/Repeat")] Deer1_Repeat,
    [InspectorName("VO/Deer4/Repeat")] Deer4_Repeat,
    /// <summary>
    /// Deer1_0 to Deer1_10 take 10210 to 10220. Deer1_0f's explicit 10221 is the value the count
    /// would give anyway, and the f run ends at Deer1_10f 10226.
    /// </summary>
    [InspectorName("VO/Deer1/0")] Deer1_0 = 10210,
    [InspectorName("VO/Deer1/1")] Deer1_1,
    [InspectorName("VO/Deer1/2")] Deer1_2,
    [InspectorName("VO/Deer1/3")] Deer1_3,
    [InspectorName("VO/Deer1/4")] Deer1_4,
    [InspectorName("VO/Deer1/5")] Deer1_5,
    [InspectorName("VO/Deer1/6")] Deer1_6,
    [InspectorName("VO/Deer1/7")] Deer1_7,
    [InspectorName("VO/Deer1/8")] Deer1_8,
    [InspectorName("VO/Deer1/9")] Deer1_9,
    [InspectorName("VO/Deer1/10")] Deer1_10,
    [InspectorName("VO/Deer1/0f")] Deer1_0f = 10221,
    [InspectorName("VO/Deer1/2f")] Deer1_2f,
    [InspectorName("VO/Deer1/4f")] Deer1_4f,
    [InspectorName("VO/Deer1/6f")] Deer1_6f,
    [InspectorName("VO/Deer1/8f")] Deer1_8f,
    [InspectorName("VO/Deer1/10f")] Deer1_10f,

    /// <summary>
    /// Deer2 numbered lines take 10230 to 10234. The explicit 10235 on Deer2_0f again matches the
    /// implicit value, and Deer2_4f ends at 10237.
    /// </summary>
    [InspectorName("VO/Deer2/0")] Deer2_0 = 10230,
    [InspectorName("VO/Deer2/1")] Deer2_1,
    [InspectorName("VO/Deer2/2")] Deer2_2,
    [InspectorName("VO/Deer2/3")] Deer2_3,
    [InspectorName("VO/Deer2/4")] Deer2_4,
    [InspectorName("VO/Deer2/0f")] Deer2_0f = 10235,
    [InspectorName("VO/Deer2/2f")] Deer2_2f,
    [InspectorName("VO/Deer2/4f")] Deer2_4f,

    /// <summary>
    /// Deer3's implicit run reaches Deer3_4f at 10249. Deer3_6f is pinned at 10239, in Deer2's
    /// unused tail (10238 to 10239).
    /// </summary>
    [InspectorName("VO/Deer3/0")] Deer3_0 = 10240,
    [InspectorName("VO/Deer3/1")] Deer3_1,
    [InspectorName("VO/Deer3/2")] Deer3_2,
    [InspectorName("VO/Deer3/3")] Deer3_3,
    [InspectorName("VO/Deer3/4")] Deer3_4,
    [InspectorName("VO/Deer3/5")] Deer3_5,
    [InspectorName("VO/Deer3/6")] Deer3_6,
    [InspectorName("VO/Deer3/0f")] Deer3_0f,
    [InspectorName("VO/Deer3/2f")] Deer3_2f,
    [InspectorName("VO/Deer3/4f")] Deer3_4f,
    [InspectorName("VO/Deer3/6f")] Deer3_6f = 10239,

    /// <summary>
    /// Deer4 takes 10250 to 10252. Its repeat cue is 10202 in the Deer1 header.
    /// </summary>
    [InspectorName("VO/Deer4/0")] Deer4_0 = 10250,
    [InspectorName("VO/Deer4/1")] Deer4_1,
    [InspectorName("VO/Deer4/0f")] Deer4_0f,

    /// <summary>
    /// The Cow1 header holds only Hello 10300 and Repeat 10301.
    /// </summary>
    [InspectorName("VO/Cow1/Hello")] Cow1_Hello = 10300,
    [InspectorName("VO/Cow1/Repeat")] Cow1_Repeat,
    /// <summary>
    /// From here the series interleave: each even-numbered line is followed by its f member, odd
    /// lines have none. Cow1 has 36 members from 10310 to 10345. For example, Cow1_2f is 10314 (0,
    /// 0f, 1, 2, 2f) and Cow1_23 is 10345.
    /// </summary>
    [InspectorName("VO/Cow1/0")] Cow1_0 = 10310,
    [InspectorName("VO/Cow1/0f")] Cow1_0f,
    [InspectorName("VO/Cow1/1")] Cow1_1,
    [InspectorName("VO/Cow1/2")] Cow1_2,
    [InspectorName("VO/Cow1/2f")] Cow1_2f,
    [InspectorName("VO/Cow1/3")] Cow1_3,
    [InspectorName("VO/Cow1/4")] Cow1_4,
    [InspectorName("VO/Cow1/4f")] Cow1_4f,
    [InspectorName("VO/Cow1/5")] Cow1_5,
    [InspectorName("VO/Cow1/6")] Cow1_6,
    [InspectorName("VO/Cow1/6f")] Cow1_6f,
    [InspectorName("VO/Cow1/7")] Cow1_7,
    [InspectorName("VO/Cow1/8")] Cow1_8,
    [InspectorName("VO/Cow1/8f")] Cow1_8f,
    [InspectorName("VO/Cow1/9")] Cow1_9,
    [InspectorName("VO/Cow1/10")] Cow1_10,
    [InspectorName("VO/Cow1/10f")] Cow1_10f,
    [InspectorName("VO/Cow1/11")] Cow1_11,
    [InspectorName("VO/Cow1/12")] Cow1_12,
    [InspectorName("VO/Cow1/12f")] Cow1_12f,
    [InspectorName("VO/Cow1/13")] Cow1_13,
    [InspectorName("VO/Cow1/14")] Cow1_14,
    [InspectorName("VO/Cow1/14f")] Cow1_14f,
    [InspectorName("VO/Cow1/15")] Cow1_15,
    [InspectorName("VO/Cow1/16")] Cow1_16,
    [InspectorName("VO/Cow1/16f")] Cow1_16f,
    [InspectorName("VO/Cow1/17")] Cow1_17,
    [InspectorName("VO/Cow1/18")] Cow1_18,
    [InspectorName("VO/Cow1/18f")] Cow1_18f,
    [InspectorName("VO/Cow1/19")] Cow1_19,
    [InspectorName("VO/Cow1/20")] Cow1_20,
    [InspectorName("VO/Cow1/20f")] Cow1_20f,
    [InspectorName("VO/Cow1/21")] Cow1_21,
    [InspectorName("VO/Cow1/22")] Cow1_22,
    [InspectorName("VO/Cow1/22f")] Cow1_22f,
    [InspectorName("VO/Cow1/23")] Cow1_23,

    /// <summary>
    /// Cow2 has 35 members, 10350 to 10384, ending on Cow2_22f. Cow3 at 10400 leaves 10385 to 10399
    /// free.
    /// </summary>
    [InspectorName("VO/Cow2/0")] Cow2_0 = 10350,
    [InspectorName("VO/Cow2/0f")] Cow2_0f,
    [InspectorName("VO/Cow2/1")] Cow2_1,
    [InspectorName("VO/Cow2/2")] Cow2_2,
    [InspectorName("VO/Cow2/2f")] Cow2_2f,
    [InspectorName("VO/Cow2/3")] Cow2_3,
    [InspectorName("VO/Cow2/4")] Cow2_4,
    [InspectorName("VO/Cow2/4f")] Cow2_4f,
    [InspectorName("VO/Cow2/5")] Cow2_5,
    [InspectorName("VO/Cow2/6")] Cow2_6,
    [InspectorName("VO/Cow2/6f")] Cow2_6f,
    [InspectorName("VO/Cow2/7")] Cow2_7,
    [InspectorName("VO/Cow2/8")] Cow2_8,
    [InspectorName("VO/Cow2/8f")] Cow2_8f,
    [InspectorName("VO/Cow2/9")] Cow2_9,
    [InspectorName("VO/Cow2/10")] Cow2_10,
    [InspectorName("VO/Cow2/10f")] Cow2_10f,
    [InspectorName("VO/Cow2/11")] Cow2_11,
    [InspectorName("VO/Cow2/12")] Cow2_12,
    [InspectorName("VO/Cow2/12f")] Cow2_12f,
    [InspectorName("VO/Cow2/13")] Cow2_13,
    [InspectorName("VO/Cow2/14")] Cow2_14,
    [InspectorName("VO/Cow2/14f")] Cow2_14f,
    [InspectorName("VO/Cow2/15")] Cow2_15,
    [InspectorName("VO/Cow2/16")] Cow2_16,
    [InspectorName("VO/Cow2/16f")] Cow2_16f,
    [InspectorName("VO/Cow2/17")] Cow2_17,
    [InspectorName("VO/Cow2/18")] Cow2_18,
    [InspectorName("VO/Cow2/18f")] Cow2_18f,
    [InspectorName("VO/Cow2/19")] Cow2_19,
    [InspectorName("VO/Cow2/20")] Cow2_20,
    [InspectorName("VO/Cow2/20f")] Cow2_20f,
    [InspectorName("VO/Cow2/21")] Cow2_21,
    [InspectorName("VO/Cow2/22")] Cow2_22,
    [InspectorName("VO/Cow2/22f")] Cow2_22f,

    /// <summary>
    /// Cow3 has 23 members, 10400 to 10422. Cow4 at 10430 leaves 10423 to 10429 free.
    /// </summary>
    [InspectorName("VO/Cow3/0")] Cow3_0 = 10400,
    [InspectorName("VO/Cow3/0f")] Cow3_0f,
    [InspectorName("VO/Cow3/1")] Cow3_1,
    [InspectorName("VO/Cow3/2")] Cow3_2,
    [InspectorName("VO/Cow3/2f")] Cow3_2f,
    [InspectorName("VO/Cow3/3")] Cow3_3,
    [InspectorName("VO/Cow3/4")] Cow3_4,
    [InspectorName("VO/Cow3/4f")] Cow3_4f,
    [InspectorName("VO/Cow3/5")] Cow3_5,
    [InspectorName("VO/Cow3/6")] Cow3_6,
    [InspectorName("VO/Cow3/6f")] Cow3_6f,
    [InspectorName("VO/Cow3/7")] Cow3_7,
    [InspectorName("VO/Cow3/8")] Cow3_8,
    [InspectorName("VO/Cow3/8f")] Cow3_8f,
    [InspectorName("VO/Cow3/9")] Cow3_9,
    [InspectorName("VO/Cow3/10")] Cow3_10,
    [InspectorName("VO/Cow3/10f")] Cow3_10f,
    [InspectorName("VO/Cow3/11")] Cow3_11,
    [InspectorName("VO/Cow3/12")] Cow3_12,
    [InspectorName("VO/Cow3/12f")] Cow3_12f,
    [InspectorName("VO/Cow3/13")] Cow3_13,
    [InspectorName("VO/Cow3/14")] Cow3_14,
    [InspectorName("VO/Cow3/14f")] Cow3_14f,

    /// <summary>
    /// Cow4 has 15 members, 10430 to 10444, ending on the plain Cow4_9.
    /// </summary>
    [InspectorName("VO/Cow4/0")] Cow4_0 = 10430,
    [InspectorName("VO/Cow4/0f")] Cow4_0f,
    [InspectorName("VO/Cow4/1")] Cow4_1,
    [InspectorName("VO/Cow4/2")] Cow4_2,
    [InspectorName("VO/Cow4/2f")] Cow4_2f,
    [InspectorName("VO/Cow4/3")] Cow4_3,
    [InspectorName("VO/Cow4/4")] Cow4_4,
    [InspectorName("VO/Cow4/4f")] Cow4_4f,
    [InspectorName("VO/Cow4/5")] Cow4_5,
    [InspectorName("VO/Cow4/6")] Cow4_6,
    [InspectorName("VO/Cow4/6f")] Cow4_6f,
    [InspectorName("VO/Cow4/7")] Cow4_7,
    [InspectorName("VO/Cow4/8")] Cow4_8,
    [InspectorName("VO/Cow4/8f")] Cow4_8f,
    [InspectorName("VO/Cow4/9")] Cow4_9,

    /// <summary>
    /// Cow5 takes 10450 to 10454. The Herbalist header at 10500 leaves 10455 to 10499 unused.
    /// </summary>
    [InspectorName("VO/Cow5/0")] Cow5_0 = 10450,
    [InspectorName("VO/Cow5/0f")] Cow5_0f,
    [InspectorName("VO/Cow5/1")] Cow5_1,
    [InspectorName("VO/Cow5/2")] Cow5_2,
    [InspectorName("VO/Cow5/2f")] Cow5_2f,

    /// <summary>
    /// The Herbalist header holds Hello 10500, Repeat 10501 and Herbalist2_Hello 10502.
    /// </summary>
    [InspectorName("VO/Herbalist1/Hello")] Herbalist1_Hello = 10500,
    [InspectorName("VO/Herbalist1/Repeat")] Herbalist1_Repeat,
    [InspectorName("VO/Herbalist2/Hello")] Herbalist2_Hello,
    /// <summary>
    /// Herbalist1 has 20 members, 10510 to 10529, ending on Herbalist1_12f.
    /// </summary>
    [InspectorName("VO/Herbalist1/0")] Herbalist1_0  = 10510,
    [InspectorName("VO/Herbalist1/0f")] Herbalist1_0f,
    [InspectorName("VO/Herbalist1/1")] Herbalist1_1,
    [InspectorName("VO/Herbalist1/2")] Herbalist1_2,
    [InspectorName("VO/Herbalist1/2f")] Herbalist1_2f,
    [InspectorName("VO/Herbalist1/3")] Herbalist1_3,
    [InspectorName("VO/Herbalist1/4")] Herbalist1_4,
    [InspectorName("VO/Herbalist1/4f")] Herbalist1_4f,
    [InspectorName("VO/Herbalist1/5")] Herbalist1_5,
    [InspectorName("VO/Herbalist1/6")] Herbalist1_6,
    [InspectorName("VO/Herbalist1/6f")] Herbalist1_6f,
    [InspectorName("VO/Herbalist1/7")] Herbalist1_7,
    [InspectorName("VO/Herbalist1/8")] Herbalist1_8,
    [InspectorName("VO/Herbalist1/8f")] Herbalist1_8f,
    [InspectorName("VO/Herbalist1/9")] Herbalist1_9,
    [InspectorName("VO/Herbalist1/10")] Herbalist1_10,
    [InspectorName("VO/Herbalist1/10f")] Herbalist1_10f,
    [InspectorName("VO/Herbalist1/11")] Herbalist1_11,
    [InspectorName("VO/Herbalist1/12")] Herbalist1_12,
    [InspectorName("VO/Herbalist1/12f")] Herbalist1_12f,

    /// <summary>
    /// Herbalist2 takes 10540 to 10550, eleven members.
    /// </summary>
    [InspectorName("VO/Herbalist2/0")] Herbalist2_0 = 10540,
    [InspectorName("VO/Herbalist2/0f")] Herbalist2_0f,
    [InspectorName("VO/Herbalist2/1")] Herbalist2_1,
    [InspectorName("VO/Herbalist2/2")] Herbalist2_2,
    [InspectorName("VO/Herbalist2/2f")] Herbalist2_2f,
    [InspectorName("VO/Herbalist2/3")] Herbalist2_3,
    [InspectorName("VO/Herbalist2/4")] Herbalist2_4,
    [InspectorName("VO/Herbalist2/4f")] Herbalist2_4f,
    [InspectorName("VO/Herbalist2/5")] Herbalist2_5,
    [InspectorName("VO/Herbalist2/6")] Herbalist2_6,
    [InspectorName("VO/Herbalist2/6f")] Herbalist2_6f,

    /// <summary>
    /// Herbalist3 takes 10560 to 10576, seventeen members.
    /// </summary>
    [InspectorName("VO/Herbalist3/0")] Herbalist3_0 = 10560,
    [InspectorName("VO/Herbalist3/0f")] Herbalist3_0f,
    [InspectorName("VO/Herbalist3/1")] Herbalist3_1,
    [InspectorName("VO/Herbalist3/2")] Herbalist3_2,
    [InspectorName("VO/Herbalist3/2f")] Herbalist3_2f,
    [InspectorName("VO/Herbalist3/3")] Herbalist3_3,
    [InspectorName("VO/Herbalist3/4")] Herbalist3_4,
    [InspectorName("VO/Herbalist3/4f")] Herbalist3_4f,
    [InspectorName("VO/Herbalist3/5")] Herbalist3_5,
    [InspectorName("VO/Herbalist3/6")] Herbalist3_6,
    [InspectorName("VO/Herbalist3/6f")] Herbalist3_6f,
    [InspectorName("VO/Herbalist3/7")] Herbalist3_7,
    [InspectorName("VO/Herbalist3/8")] Herbalist3_8,
    [InspectorName("VO/Herbalist3/8f")] Herbalist3_8f,
    [InspectorName("VO/Herbalist3/9")] Herbalist3_9,
    [InspectorName("VO/Herbalist3/10")] Herbalist3_10,
    [InspectorName("VO/Herbalist3/10f")] Herbalist3_10f,

    /// <summary>
    /// Herbalist4 takes 10590 to 10603 and runs past 10600. Herbalist5 starts at 10620.
    /// </summary>
    [InspectorName("VO/Herbalist4/0")] Herbalist4_0 = 10590,
    [InspectorName("VO/Herbalist4/0f")] Herbalist4_0f,
    [InspectorName("VO/Herbalist4/1")] Herbalist4_1,
    [InspectorName("VO/Herbalist4/2")] Herbalist4_2,
    [InspectorName("VO/Herbalist4/2f")] Herbalist4_2f,
    [InspectorName("VO/Herbalist4/3")] Herbalist4_3,
    [InspectorName("VO/Herbalist4/4")] Herbalist4_4,
    [InspectorName("VO/Herbalist4/4f")] Herbalist4_4f,
    [InspectorName("VO/Herbalist4/5")] Herbalist4_5,
    [InspectorName("VO/Herbalist4/6")] Herbalist4_6,
    [InspectorName("VO/Herbalist4/6f")] Herbalist4_6f,
    [InspectorName("VO/Herbalist4/7")] Herbalist4_7,
    [InspectorName("VO/Herbalist4/8")] Herbalist4_8,
    [InspectorName("VO/Herbalist4/8f")] Herbalist4_8f,

    /// <summary>
    /// Herbalist5 takes 10620 to 10636, ending on Herbalist5_10f.
    /// </summary>
    [InspectorName("VO/Herbalist5/0")] Herbalist5_0 = 10620,
    [InspectorName("VO/Herbalist5/0f")] Herbalist5_0f,
    [InspectorName("VO/Herbalist5/1")] Herbalist5_1,
    [InspectorName("VO/Herbalist5/2")] Herbalist5_2,
    [InspectorName("VO/Herbalist5/2f")] Herbalist5_2f,
    [InspectorName("VO/Herbalist5/3")] Herbalist5_3,
    [InspectorName("VO/Herbalist5/4")] Herbalist5_4,
    [InspectorName("VO/Herbalist5/4f")] Herbalist5_4f,
    [InspectorName("VO/Herbalist5/5")] Herbalist5_5,
    [InspectorName("VO/Herbalist5/6")] Herbalist5_6,
    [InspectorName("VO/Herbalist5/6f")] Herbalist5_6f,
    [InspectorName("VO/Herbalist5/7")] Herbalist5_7,
    [InspectorName("VO/Herbalist5/8")] Herbalist5_8,
    [InspectorName("VO/Herbalist5/8f")] Herbalist5_8f,
    [InspectorName("VO/Herbalist5/9")] Herbalist5_9,
    [InspectorName("VO/Herbalist5/10")] Herbalist5_10,
    [InspectorName("VO/Herbalist5/10f")] Herbalist5_10f,

    /// <summary>
    /// Herbalist6 takes 10650 to 10658 and ends on the plain Herbalist6_5.
    /// </summary>
    [InspectorName("VO/Herbalist6/0")] Herbalist6_0 = 10650,
    [InspectorName("VO/Herbalist6/0f")] Herbalist6_0f,
    [InspectorName("VO/Herbalist6/1")] Herbalist6_1,
    [InspectorName("VO/Herbalist6/2")] Herbalist6_2,
    [InspectorName("VO/Herbalist6/2f")] Herbalist6_2f,
    [InspectorName("VO/Herbalist6/3")] Herbalist6_3,
    [InspectorName("VO/Herbalist6/4")] Herbalist6_4,
    [InspectorName("VO/Herbalist6/4f")] Herbalist6_4f,
    [InspectorName("VO/Herbalist6/5")] Herbalist6_5,

    /// <summary>
    /// Herbalist9 takes 10670 to 10677. The enum has no Herbalist7 or Herbalist8 members.
    /// </summary>
    [InspectorName("VO/Herbalist9/0")] Herbalist9_0 = 10670,
    [InspectorName("VO/Herbalist9/0f")] Herbalist9_0f,
    [InspectorName("VO/Herbalist9/1")] Herbalist9_1,
    [InspectorName("VO/Herbalist9/2")] Herbalist9_2,
    [InspectorName("VO/Herbalist9/2f")] Herbalist9_2f,
    [InspectorName("VO/Herbalist9/3")] Herbalist9_3,
    [InspectorName("VO/Herbalist9/4")] Herbalist9_4,
    [InspectorName("VO/Herbalist9/4f")] Herbalist9_4f,

    /// <summary>
    /// The Mermaid header holds Hello 10700, Repeat 10701, and Herbalist4_Repeat at 10702. Code
    /// refers to that member as Herbalist4_Repeat, while the dropdown shows it as
    /// VO/Mermaid4/Repeat.
    /// </summary>
    [InspectorName("VO/Mermaid1/Hello")] Mermaid1_Hello = 10700,
    [InspectorName("VO/Mermaid1/Repeat")] Mermaid1_Repeat,
    [InspectorName("VO/Mermaid4/Repeat")] Herbalist4_Repeat,
    /// <summary>
    /// Mermaid1 has 23 members, 10710 to 10732, ending on Mermaid1_14f.
    /// </summary>
    [InspectorName("VO/Mermaid1/0") ] Mermaid1_0= 10710,
    [InspectorName("VO/Mermaid1/0f")] Mermaid1_0f,
    [InspectorName("VO/Mermaid1/1")] Mermaid1_1,
    [InspectorName("VO/Mermaid1/2")] Mermaid1_2,
    [InspectorName("VO/Mermaid1/2f")] Mermaid1_2f,
    [InspectorName("VO/Mermaid1/3")] Mermaid1_3,
    [InspectorName("VO/Mermaid1/4")] Mermaid1_4,
    [InspectorName("VO/Mermaid1/4f")] Mermaid1_4f,
    [InspectorName("VO/Mermaid1/5")] Mermaid1_5,
    [InspectorName("VO/Mermaid1/6")] Mermaid1_6,
    [InspectorName("VO/Mermaid1/6f")] Mermaid1_6f,
    [InspectorName("VO/Mermaid1/7")] Mermaid1_7,
    [InspectorName("VO/Mermaid1/8")] Mermaid1_8,
    [InspectorName("VO/Mermaid1/8f")] Mermaid1_8f,
    [InspectorName("VO/Mermaid1/9")] Mermaid1_9,
    [InspectorName("VO/Mermaid1/10")] Mermaid1_10,
    [InspectorName("VO/Mermaid1/10f")] Mermaid1_10f,
    [InspectorName("VO/Mermaid1/11")] Mermaid1_11,
    [InspectorName("VO/Mermaid1/12")] Mermaid1_12,
    [InspectorName("VO/Mermaid1/12f")] Mermaid1_12f,
    [InspectorName("VO/Mermaid1/13")] Mermaid1_13,
    [InspectorName("VO/Mermaid1/14")] Mermaid1_14,
    [InspectorName("VO/Mermaid1/14f")] Mermaid1_14f,

    /// <summary>
    /// Mermaid2 takes 10740 to 10747, and Mermaid3 from 10760 ends on the plain Mermaid3_7 at
    /// 10771.
    /// </summary>
    [InspectorName("VO/Mermaid2/0")] Mermaid2_0 = 10740,
    [InspectorName("VO/Mermaid2/0f")] Mermaid2_0f,
    [InspectorName("VO/Mermaid2/1")] Mermaid2_1,
    [InspectorName("VO/Mermaid2/2")] Mermaid2_2,
    [InspectorName("VO/Mermaid2/2f")] Mermaid2_2f,
    [InspectorName("VO/Mermaid2/3")] Mermaid2_3,
    [InspectorName("VO/Mermaid2/4")] Mermaid2_4,
    [InspectorName("VO/Mermaid2/4f")] Mermaid2_4f,

    [InspectorName("VO/Mermaid3/0")] Mermaid3_0 = 10760,
    [InspectorName("VO/Mermaid3/0f")] Mermaid3_0f,
    [InspectorName("VO/Mermaid3/1")] Mermaid3_1,
    [InspectorName("VO/Mermaid3/2")] Mermaid3_2,
    [InspectorName("VO/Mermaid3/2f")] Mermaid3_2f,
    [InspectorName("VO/Mermaid3/3")] Mermaid3_3,
    [InspectorName("VO/Mermaid3/4")] Mermaid3_4,
    [InspectorName("VO/Mermaid3/4f")] Mermaid3_4f,
    [InspectorName("VO/Mermaid3/5")] Mermaid3_5,
    [InspectorName("VO/Mermaid3/6")] Mermaid3_6,
    [InspectorName("VO/Mermaid3/6f")] Mermaid3_6f,
    [InspectorName("VO/Mermaid3/7")] Mermaid3_7,

    /// <summary>
    /// Mermaid4 takes 10780 to 10784. Its repeat cue is the 10702 in the Mermaid header.
    /// </summary>
    [InspectorName("VO/Mermaid4/0")] Mermaid4_0 = 10780,
    [InspectorName("VO/Mermaid4/0f")] Mermaid4_0f,
    [InspectorName("VO/Mermaid4/1")] Mermaid4_1,
    [InspectorName("VO/Mermaid4/2")] Mermaid4_2,
    [InspectorName("VO/Mermaid4/2f")] Mermaid4_2f,

    /// <summary>
    /// The Coachman header holds only Hello 10800 and Repeat 10801.
    /// </summary>
    [InspectorName("VO/Coachman1/Hello")] Coachman1_Hello = 10800,
    [InspectorName("VO/Coachman1/Repeat")] Coachman1_Repeat,
    /// <summary>
    /// Coachman1 has 23 members, 10810 to 10832.
    /// </summary>
    [InspectorName("VO/Coachman1/0")] Coachman1_0 = 10810,
    [InspectorName("VO/Coachman1/0f")] Coachman1_0f,
    [InspectorName("VO/Coachman1/1")] Coachman1_1,
    [InspectorName("VO/Coachman1/2")] Coachman1_2,
    [InspectorName("VO/Coachman1/2f")] Coachman1_2f,
    [InspectorName("VO/Coachman1/3")] Coachman1_3,
    [InspectorName("VO/Coachman1/4")] Coachman1_4,
    [InspectorName("VO/Coachman1/4f")] Coachman1_4f,
    [InspectorName("VO/Coachman1/5")] Coachman1_5,
    [InspectorName("VO/Coachman1/6")] Coachman1_6,
    [InspectorName("VO/Coachman1/6f")] Coachman1_6f,
    [InspectorName("VO/Coachman1/7")] Coachman1_7,
    [InspectorName("VO/Coachman1/8")] Coachman1_8,
    [InspectorName("VO/Coachman1/8f")] Coachman1_8f,
    [InspectorName("VO/Coachman1/9")] Coachman1_9,
    [InspectorName("VO/Coachman1/10")] Coachman1_10,
    [InspectorName("VO/Coachman1/10f")] Coachman1_10f,
    [InspectorName("VO/Coachman1/11")] Coachman1_11,
    [InspectorName("VO/Coachman1/12")] Coachman1_12,
    [InspectorName("VO/Coachman1/12f")] Coachman1_12f,
    [InspectorName("VO/Coachman1/13")] Coachman1_13,
    [InspectorName("VO/Coachman1/14")] Coachman1_14,
    [InspectorName("VO/Coachman1/14f")] Coachman1_14f,

    /// <summary>
    /// Coachman2 takes 10840 to 10847. Coachman3 at 10850 leaves only 10848 and 10849 for new
    /// implicit members.
    /// </summary>
    [InspectorName("VO/Coachman2/0")] Coachman2_0 = 10840,
    [InspectorName("VO/Coachman2/0f")] Coachman2_0f,
    [InspectorName("VO/Coachman2/1")] Coachman2_1,
    [InspectorName("VO/Coachman2/2")] Coachman2_2,
    [InspectorName("VO/Coachman2/2f")] Coachman2_2f,
    [InspectorName("VO/Coachman2/3")] Coachman2_3,
    [InspectorName("VO/Coachman2/4")] Coachman2_4,
    [InspectorName("VO/Coachman2/4f")] Coachman2_4f,

    /// <summary>
    /// Coachman3 takes 10850 to 10864, ending on the plain Coachman3_9.
    /// </summary>
    [InspectorName("VO/Coachman3/0")] Coachman3_0 = 10850,
    [InspectorName("VO/Coachman3/0f")] Coachman3_0f,
    [InspectorName("VO/Coachman3/1")] Coachman3_1,
    [InspectorName("VO/Coachman3/2")] Coachman3_2,
    [InspectorName("VO/Coachman3/2f")] Coachman3_2f,
    [InspectorName("VO/Coachman3/3")] Coachman3_3,
    [InspectorName("VO/Coachman3/4")] Coachman3_4,
    [InspectorName("VO/Coachman3/4f")] Coachman3_4f,
    [InspectorName("VO/Coachman3/5")] Coachman3_5,
    [InspectorName("VO/Coachman3/6")] Coachman3_6,
    [InspectorName("VO/Coachman3/6f")] Coachman3_6f,
    [InspectorName("VO/Coachman3/7")] Coachman3_7,
    [InspectorName("VO/Coachman3/8")] Coachman3_8,
    [InspectorName("VO/Coachman3/8f")] Coachman3_8f,
    [InspectorName("VO/Coachman3/9")] Coachman3_9,

    /// <summary>
    /// Coachman4 takes 10870 to 10886, ending on Coachman4_10f.
    /// </summary>
    [InspectorName("VO/Coachman4/0")] Coachman4_0 = 10870,
    [InspectorName("VO/Coachman4/0f")] Coachman4_0f,
    [InspectorName("VO/Coachman4/1")] Coachman4_1,
    [InspectorName("VO/Coachman4/2")] Coachman4_2,
    [InspectorName("VO/Coachman4/2f")] Coachman4_2f,
    [InspectorName("VO/Coachman4/3")] Coachman4_3,
    [InspectorName("VO/Coachman4/4")] Coachman4_4,
    [InspectorName("VO/Coachman4/4f")] Coachman4_4f,
    [InspectorName("VO/Coachman4/5")] Coachman4_5,
    [InspectorName("VO/Coachman4/6")] Coachman4_6,
    [InspectorName("VO/Coachman4/6f")] Coachman4_6f,
    [InspectorName("VO/Coachman4/7")] Coachman4_7,
    [InspectorName("VO/Coachman4/8")] Coachman4_8,
    [InspectorName("VO/Coachman4/8f")] Coachman4_8f,
    [InspectorName("VO/Coachman4/9")] Coachman4_9,
    [InspectorName("VO/Coachman4/10")] Coachman4_10,
    [InspectorName("VO/Coachman4/10f")] Coachman4_10f,

    /// <summary>
    /// Coachman5 takes 10890 to 10894.
    /// </summary>
    [InspectorName("VO/Coachman5/0")] Coachman5_0 = 10890,
    [InspectorName("VO/Coachman5/0f")] Coachman5_0f,
    [InspectorName("VO/Coachman5/1")] Coachman5_1,
    [InspectorName("VO/Coachman5/2")] Coachman5_2,
    [InspectorName("VO/Coachman5/2f")] Coachman5_2f,

    /// <summary>
    /// The Hermit header holds Hello 10900 and Repeat 10901. Hermit1_0 starts the series at 10910.
    /// </summary>
    [InspectorName("VO/Hermit1/Hello")] Hermit1_Hello = 10900,
    [InspectorName("VO/Hermit1/Repeat")] Hermit1_Repeat,
    /// <summary>
    /// Hermit1 has 23 members, 10910 to 10932.
    /// </summary>
    [InspectorName("VO/Hermit1/0") ] Hermit1_0= 10910,
    [InspectorName("VO/Hermit1/0f")] Hermit1_0f,
    [InspectorName("VO/Hermit1/1")] Hermit1_1,
    [InspectorName("VO/Hermit1/2")] Hermit1_2,
    [InspectorName("VO/Hermit1/2f")] Hermit1_2f,
    [InspectorName("VO/Hermit1/3")] Hermit1_3,
    [InspectorName("VO/Hermit1/4")] Hermit1_4,
    [InspectorName("VO/Hermit1/4f")] Hermit1_4f,
    [InspectorName("VO/Hermit1/5")] Hermit1_5,
    [InspectorName("VO/Hermit1/6")] Hermit1_6,
    [InspectorName("VO/Hermit1/6f")] Hermit1_6f,
    [InspectorName("VO/Hermit1/7")] Hermit1_7,
    [InspectorName("VO/Hermit1/8")] Hermit1_8,
    [InspectorName("VO/Hermit1/8f")] Hermit1_8f,
    [InspectorName("VO/Hermit1/9")] Hermit1_9,
    [InspectorName("VO/Hermit1/10")] Hermit1_10,
    [InspectorName("VO/Hermit1/10f")] Hermit1_10f,
    [InspectorName("VO/Hermit1/11")] Hermit1_11,
    [InspectorName("VO/Hermit1/12")] Hermit1_12,
    [InspectorName("VO/Hermit1/12f")] Hermit1_12f,
    [InspectorName("VO/Hermit1/13")] Hermit1_13,
    [InspectorName("VO/Hermit1/14")] Hermit1_14,
    [InspectorName("VO/Hermit1/14f")] Hermit1_14f,

    /// <summary>
    /// Hermit2, Hermit3 and Hermit4 each have 14 members at 10940, 10960 and 10980, each ending on
    /// its 8f member.
    /// </summary>
    [InspectorName("VO/Hermit2/0")] Hermit2_0 = 10940,
    [InspectorName("VO/Hermit2/0f")] Hermit2_0f,
    [InspectorName("VO/Hermit2/1")] Hermit2_1,
    [InspectorName("VO/Hermit2/2")] Hermit2_2,
    [InspectorName("VO/Hermit2/2f")] Hermit2_2f,
    [InspectorName("VO/Hermit2/3")] Hermit2_3,
    [InspectorName("VO/Hermit2/4")] Hermit2_4,
    [InspectorName("VO/Hermit2/4f")] Hermit2_4f,
    [InspectorName("VO/Hermit2/5")] Hermit2_5,
    [InspectorName("VO/Hermit2/6")] Hermit2_6,
    [InspectorName("VO/Hermit2/6f")] Hermit2_6f,
    [InspectorName("VO/Hermit2/7")] Hermit2_7,
    [InspectorName("VO/Hermit2/8")] Hermit2_8,
    [InspectorName("VO/Hermit2/8f")] Hermit2_8f,

    [InspectorName("VO/Hermit3/0")] Hermit3_0 = 10960,
    [InspectorName("VO/Hermit3/0f")] Hermit3_0f,
    [InspectorName("VO/Hermit3/1")] Hermit3_1,
    [InspectorName("VO/Hermit3/2")] Hermit3_2,
    [InspectorName("VO/Hermit3/2f")] Hermit3_2f,
    [InspectorName("VO/Hermit3/3")] Hermit3_3,
    [InspectorName("VO/Hermit3/4")] Hermit3_4,
    [InspectorName("VO/Hermit3/4f")] Hermit3_4f,
    [InspectorName("VO/Hermit3/5")] Hermit3_5,
    [InspectorName("VO/Hermit3/6")] Hermit3_6,
    [InspectorName("VO/Hermit3/6f")] Hermit3_6f,
    [InspectorName("VO/Hermit3/7")] Hermit3_7,
    [InspectorName("VO/Hermit3/8")] Hermit3_8,
    [InspectorName("VO/Hermit3/8f")] Hermit3_8f,

    [InspectorName("VO/Hermit4/0")] Hermit4_0 = 10980,
    [InspectorName("VO/Hermit4/0f")] Hermit4_0f,
    [InspectorName("VO/Hermit4/1")] Hermit4_1,
    [InspectorName("VO/Hermit4/2")] Hermit4_2,
    [InspectorName("VO/Hermit4/2f")] Hermit4_2f,
    [InspectorName("VO/Hermit4/3")] Hermit4_3,
    [InspectorName("VO/Hermit4/4")] Hermit4_4,
    [InspectorName("VO/Hermit4/4f")] Hermit4_4f,
    [InspectorName("VO/Hermit4/5")] Hermit4_5,
    [InspectorName("VO/Hermit4/6")] Hermit4_6,
    [InspectorName("VO/Hermit4/6f")] Hermit4_6f,
    [InspectorName("VO/Hermit4/7")] Hermit4_7,
    [InspectorName("VO/Hermit4/8")] Hermit4_8,
    [InspectorName("VO/Hermit4/8f")] Hermit4_8f,

    /// <summary>
    /// Hermit5 takes 11000 to 11005. It is the only part of this voice block above 11000 apart from
    /// the Fairy series.
    /// </summary>
    [InspectorName("VO/Hermit5/0")] Hermit5_0 = 11000,
    [InspectorName("VO/Hermit5/0f")] Hermit5_0f,
    [InspectorName("VO/Hermit5/1")] Hermit5_1,
    [InspectorName("VO/Hermit5/2")] Hermit5_2,
    [InspectorName("VO/Hermit5/2f")] Hermit5_2f,
    [InspectorName("VO/Hermit5/3")] Hermit5_3,

    /// <summary>
    /// The Fairy header holds Hello 11100, Repeat 11101 and Fairy2_Repeat 11102.
    /// </summary>
    [InspectorName("VO/Fairy1/Hello")] Fairy1_Hello = 11100,
    [InspectorName("VO/Fairy1/Repeat")] Fairy1_Repeat,
    [InspectorName("VO/Fairy2/Repeat")] Fairy2_Repeat,
    /// <summary>
    /// Fairy1 has 32 members, 11110 to 11141, ending on Fairy1_20f.
    /// </summary>
    [InspectorName("VO/Fairy1/0") ] Fairy1_0= 11110,
    [InspectorName("VO/Fairy1/0f")] Fairy1_0f,
    [InspectorName("VO/Fairy1/1")] Fairy1_1,
    [InspectorName("VO/Fairy1/2")] Fairy1_2,
    [InspectorName("VO/Fairy1/2f")] Fairy1_2f,
    [InspectorName("VO/Fairy1/3")] Fairy1_3,
    [InspectorName("VO/Fairy1/4")] Fairy1_4,
    [InspectorName("VO/Fairy1/4f")] Fairy1_4f,
    [InspectorName("VO/Fairy1/5")] Fairy1_5,
    [InspectorName("VO/Fairy1/6")] Fairy1_6,
    [InspectorName("VO/Fairy1/6f")] Fairy1_6f,
    [InspectorName("VO/Fairy1/7")] Fairy1_7,
    [InspectorName("VO/Fairy1/8")] Fairy1_8,
    [InspectorName("VO/Fairy1/8f")] Fairy1_8f,
    [InspectorName("VO/Fairy1/9")] Fairy1_9,
    [InspectorName("VO/Fairy1/10")] Fairy1_10,
    [InspectorName("VO/Fairy1/10f")] Fairy1_10f,
    [InspectorName("VO/Fairy1/11")] Fairy1_11,
    [InspectorName("VO/Fairy1/12")] Fairy1_12,
    [InspectorName("VO/Fairy1/12f")] Fairy1_12f,
    [InspectorName("VO/Fairy1/13")] Fairy1_13,
    [InspectorName("VO/Fairy1/14")] Fairy1_14,
    [InspectorName("VO/Fairy1/14f")] Fairy1_14f,
    [InspectorName("VO/Fairy1/15")] Fairy1_15,
    [InspectorName("VO/Fairy1/16")] Fairy1_16,
    [InspectorName("VO/Fairy1/16f")] Fairy1_16f,
    [InspectorName("VO/Fairy1/17")] Fairy1_17,
    [InspectorName("VO/Fairy1/18")] Fairy1_18,
    [InspectorName("VO/Fairy1/18f")] Fairy1_18f,
    [InspectorName("VO/Fairy1/19")] Fairy1_19,
    [InspectorName("VO/Fairy1/20")] Fairy1_20,
    [InspectorName("VO/Fairy1/20f")] Fairy1_20f,

    /// <summary>
    /// Fairy2 pairs f members with odd numbers instead of even ones: 0, 1, 1f, 2, 3, 3f and so on.
    /// Its 16 members run from 11150 to 11165, with Fairy2_3f at 11155.
    /// </summary>
    [InspectorName("VO/Fairy2/0")] Fairy2_0 = 11150,
    [InspectorName("VO/Fairy2/1")] Fairy2_1,
    [InspectorName("VO/Fairy2/1f")] Fairy2_1f,
    [InspectorName("VO/Fairy2/2")] Fairy2_2,
    [InspectorName("VO/Fairy2/3")] Fairy2_3,
    [InspectorName("VO/Fairy2/3f")] Fairy2_3f,
    [InspectorName("VO/Fairy2/4")] Fairy2_4,
    [InspectorName("VO/Fairy2/5")] Fairy2_5,
    [InspectorName("VO/Fairy2/5f")] Fairy2_5f,
    [InspectorName("VO/Fairy2/6")] Fairy2_6,
    [InspectorName("VO/Fairy2/7")] Fairy2_7,
    [InspectorName("VO/Fairy2/7f")] Fairy2_7f,
    [InspectorName("VO/Fairy2/8")] Fairy2_8,
    [InspectorName("VO/Fairy2/9")] Fairy2_9,
    [InspectorName("VO/Fairy2/9f")] Fairy2_9f,
    [InspectorName("VO/Fairy2/10")] Fairy2_10,

    // Other (50000-...)
    [InspectorName("Misc/WoodBreak")] WoodBreak = 50000,
    /// <summary>
    /// The misc cues step by 10 from WoodBreak 50000 to CaveGate 50020.
    /// </summary>
    [InspectorName("Misc/DoorCreak")] DoorCreak = 50010,
    [InspectorName("Misc/CaveGate")] CaveGate = 50020,
    /// <summary>
    /// Quest cues start at 60000, leaving 50021 to 59999 unused.
    /// </summary>
    [InspectorName("Quest/StonePlace")] StonePlace = 60000,
    [InspectorName("Quest/EvilNestFall")] EvilNestFall = 60010,
    [InspectorName("Quest/EvilNestBreak")] EvilNestBreak = 60020,
    [InspectorName("Quest/CandleHit")] CandleHit = 60030,
    /// <summary>
    /// CandleFire takes 60031 after CandleHit, and HiveBurn takes 60041 after HiveLoop.
    /// </summary>
    [InspectorName("Quest/CandleFire")] CandleFire,
    [InspectorName("Quest/HiveLoop")] HiveLoop = 60040,
    [InspectorName("Quest/HiveBurn")] HiveBurn,
    /// <summary>
    /// The boss block is a single implicit run of twelve members from 60100 to 60111. For example,
    /// BossDeath is 60108 and BossVictory 60111, so inserting a member shifts every cue after it.
    /// </summary>
    [InspectorName("Quest/Boss/AttackMelee")] BossAttackMelee = 60100,
    [InspectorName("Quest/Boss/AttackExplosion")] BossAttackExplosion,
    [InspectorName("Quest/Boss/BossFireballCast")] BossFireballCast,
    [InspectorName("Quest/Boss/SpikeAppear")] BossSpikeAppear,
    [InspectorName("Quest/Boss/SpikeCast")] BossSpikeCast,
    [InspectorName("Quest/Boss/Heal")] BossHeal,
    [InspectorName("Quest/Boss/Teleport")] BossTeleport,
    [InspectorName("Quest/Boss/Damage")] BossDamage,
    [InspectorName("Quest/Boss/Death")] BossDeath,
    [InspectorName("Quest/Boss/BossFireballLoop")] BossFireballLoop,
    [InspectorName("Quest/Boss/BossFireballImpact")] BossFireballImpact,
    [InspectorName("Quest/Boss/Victory")] BossVictory,

    /// <summary>
    /// The totem cues run from 60200 to 60203 in one implicit run.
    /// </summary>
    [InspectorName("Quest/Totems/Break")] TotemBreak = 60200,
    [InspectorName("Quest/Totems/Start")] TotemsStart,
    [InspectorName("Quest/Totems/WaveCleared")] TotemsWaveCleared,
    [InspectorName("Quest/Totems/Finish")] TotemsFinish,
    /// <summary>
    /// OrderCompleted at 60300 is the largest value in the enum. The ushort range still leaves
    /// 60301 to 65,535.
    /// </summary>
    [InspectorName("Quest/FoodDelivery/OrderCompleted")] OrderCompleted = 60300,
}

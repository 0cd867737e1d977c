// The game scene's quests, their chains, combat, creatures and the cave, wired as the inspector would wire them:
// the quests' links, the journal, the board, the HUD's current quest and marks, the quest givers; the hand weapons,
// the crossbow and the projectiles; a prefab for every spawnable kind, the spawn areas, the bandits' camp; the nine
// chains' controllers with what their first quests reach; the cave with its levers, torches and cultist boss.
// Data: quests in Assets/Quests/, dialogs in Assets/Dialogs/, items in Assets/Items/, animators in Assets/Animators/.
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
    static void QuestsScene(Func<string, ItemData> item, QuestData[] quests, QuestManager manager, SpawnManager spawns) {
        QuestData Q(int id) => quests.First(q => q.id == id);
        // The quests' chains: the first level's quest leads to the tutorial's last (7); each area's merchant quest to
        // its launch, and that to its first errand.
        foreach (var (from, to) in new[] { (2, 7), (10, 11), (11, 12), (20, 21), (21, 22), (22, 23), (30, 31), (31, 32),
            (40, 41), (41, 42), (42, 43), (50, 51), (60, 61), (61, 62), (62, 63), (70, 71), (71, 72), (80, 81), (81, 82), (90, 91) })
            Q(from).nextQuest = Q(to);

        Weapon(item("Hatchet"), 50);
        Tool(item("Torch"), Interactive.Layer.Flammable);
        Crossbow(item("Crossbow"), item("Bolt"));
        var cde = Obj<CDEManager>();
        cde.projectilePrefabs = new[] { Projectile<PlayerProjectile>(ProjectileBase.Type.CrossbowBolt, 50),
            Projectile<HostileProjectile>(ProjectileBase.Type.HornetStinger, 10), Projectile<HostileProjectile>(ProjectileBase.Type.WebSpit, 10),
            Projectile<HomingHostileProjectile>(ProjectileBase.Type.BossCultistProjectile, 15) };
        Obj<ShakeManager>();

        // The journal (F2), the board's panel, the current quest's tasks and the marks over their targets.
        Journal(hudRoot.GetComponent<PlayerUI>().QuestUI);
        BoardPanel(StatePanel(PlayerInventory.State.QuestBoard, "QuestBoardPanel").gameObject.AddComponent<QuestBoardUI>());
        var game = hudRoot.Find("Game");
        var current = Child<RectTransform>(game, "CurrentQuest").gameObject.AddComponent<CurrentQuestUI>();
        for (int i = 0; i < 3; i++) UnityEngine.Object.Instantiate(ListElementPrefab(), current.transform).name = "Task" + i;
        var mark = Engine.NewPrefab("QuestMark", typeof(RectTransform)).GetComponent<RectTransform>();
        Child<TextMeshProUGUI>(mark, "Mark").text = "!";
        Set(Child<RectTransform>(game, "QuestMarks").gameObject.AddComponent<QuestMarksUI>(), "markSprite", mark);
        QuestBoard(new Vector3(6, 0, -4));

        // The traveller greets the player, gives two carrots and the stew quest.
        var traveller = Dialog("Traveller");
        traveller.startQuest = Q(3);
        traveller.giveItems.Add(item("Carrot"), 2);
        manager.questGivers.Add(Giver("Traveller", 1, new Vector3(-20, 0, 0), traveller, true));

        DeliveryCustomer(manager.genericQuestControllers[0].GetComponent<FoodDeliveryController>(), item("Stew"));

        // Every spawnable kind, the areas creatures spawn in around the player, the ground they stand on.
        Set(spawns, "spawnablePrefabs", SpawnablePrefabs(item));
        var wilds = new GameObject("Wilds").AddComponent<Terrain>();
        var wildsGround = wilds.gameObject.AddComponent<BoxCollider>();
        wildsGround.center = new Vector3(0, -0.5f, 200);
        wildsGround.size = new Vector3(400, 1, 200);
        Set(spawns, "terrain", wilds);
        Set(spawns, "terrainLM", (LayerMask)(1 << wilds.gameObject.layer));
        var area = Child<SpawnArea>(spawns.transform, "Forest");
        area.transform.position = new Vector3(0, 0, 140);
        area.radius = 80;
        Set(area, "_spawnRules", new[] { new SpawnArea.SpawnRule { type = Spawnable.Type.Boar, dayChance = 2, nightChance = 1 },
            new SpawnArea.SpawnRule { type = Spawnable.Type.Wolf, dayChance = 1, nightChance = 2 } });
        BanditsCamp(new Vector3(-70, 0, 60));

        Chains(item, Q, manager);
        Cave(item, Q);
    }

    // ---- quests: the journal, the board, the givers, the delivery customer ----

    static void Journal(QuestUI journal) {
        var t = journal.transform;
        Set(journal, "questListView", Panel(t, "QuestList", true));
        Set(journal, "taskListView", Panel(t, "TaskList", true));
        Set(journal, "followButton", Btn(t, "QuestFollow"));
        Set(journal, "questDescription", Child<TextMeshProUGUI>(t, "Description"));
        Set(journal, "rewardText", Child<TextMeshProUGUI>(Panel(t, "Reward", true), "RewardText"));
        Set(journal, "_gpHint", Panel(t, "GamepadHint").gameObject);
    }

    static void BoardPanel(QuestBoardUI board) {
        var t = board.transform;
        Set(board, "questListView", Panel(t, "QuestList", true));
        Set(board, "taskListView", Panel(t, "TaskList", true));
        Set(board, "followButton", Btn(t, "TakeQuest"));
        Set(board, "questDescription", Child<TextMeshProUGUI>(t, "Description"));
        Set(board, "rewardText", Child<TextMeshProUGUI>(Panel(t, "Reward", true), "RewardText"));
        Set(board, "_gpHint", Panel(t, "GamepadHint").gameObject);
        Set(board, "spiderElements", new List<GameObject> { Panel(t, "Spider").gameObject });
    }

    /// <summary>A body standing on the object's point, on the Interactive layer the player's look finds.</summary>
    static BoxCollider Body(GameObject go, Vector3 size) => InteractiveBox(go, new Vector3(0, size.y / 2, 0), size);

    /// <summary>An interactive the player presses E on.</summary>
    static Interactive Pressable(GameObject go, Interactive.Layer layer = Interactive.Layer.Useable) {
        var interactive = go.GetComponent<Interactive>();
        if (interactive == null) interactive = go.AddComponent<Interactive>();
        interactive.layer = layer;
        Set(interactive, "_isPressAvailable", true);
        return interactive;
    }

    /// <summary>The board of generic quests: E opens its panel; a poster shows for each quest listed.</summary>
    static void QuestBoard(Vector3 position) {
        var board = Obj<QuestBoard>();
        board.transform.position = position;
        Body(board.gameObject, new Vector3(2, 2, 0.3f));
        var use = board.gameObject.AddComponent<PlayerStateSwitch>();
        use.interactive = Pressable(board.gameObject);
        use.state = PlayerInventory.State.QuestBoard;
        board.gameObject.AddComponent<InteractiveObject>().type = InteractiveObject.Type.QuestBoard;
        for (int i = 0; i < 3; i++) board.postersList.Add(Panel(board.transform, "Poster" + i).transform);
    }

    static QuestDialogData Dialog(string name) {
        var dialog = Asset<QuestDialogData>($"Dialogs/Dialog_{name}.json");
        dialog.name = name;
        dialog.takeItems ??= new QuestDialogData.ItemDataAmount();
        dialog.giveItems ??= new QuestDialogData.ItemDataAmount();
        dialog.giveToAllItems ??= new QuestDialogData.ItemDataAmount();
        return dialog;
    }

    /// <summary>A quest giver standing in the world; the chains' givers wait inactive until their launch quest.</summary>
    static QuestGiver Giver(string name, byte id, Vector3 position, QuestDialogData dialog, bool initActive = false) {
        var giver = Obj<QuestGiver>();
        giver.name = name;
        giver.transform.position = position;
        Body(giver.gameObject, new Vector3(0.8f, 2, 0.8f));
        Pressable(giver.gameObject).ObjectTitle = name;
        giver.id = id;
        giver.initActive = initActive;
        giver.questDialogs = new[] { dialog };
        return giver;
    }

    /// <summary>The remote customer of a food delivery: a body to look at and press E on, and places for the dishes
    /// handed over; the dish is served as its own object. The controller keeps its points as its Prepare button does;
    /// a taken delivery fails after two minutes.</summary>
    static void DeliveryCustomer(FoodDeliveryController controller, ItemData dish) {
        var customer = controller.customerPrefab.gameObject;
        Body(customer, new Vector3(0.8f, 2, 0.8f));
        Pressable(customer);
        Set(controller.customerPrefab, "dishSpawnPlaces", new List<Transform> { Child<Transform>(customer.transform, "DishPlace0"),
            Child<Transform>(customer.transform, "DishPlace1") });
        dish.netPrefab = Engine.NewPrefab(dish.name + "Dish", typeof(NetworkObject));
        controller.questExpireTime = 120;
        typeof(FoodDeliveryController).GetMethod("Prepare", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(controller, null);
    }

    // ---- combat: weapons, the crossbow, projectiles ----

    /// <summary>A melee weapon: WeaponTool strikes the creature looked at on its swing's "Hit" event (the tool's animator).</summary>
    static WeaponTool Weapon(ItemData weapon, ushort damage) {
        var fp = HandPrefabs<WeaponTool>(weapon);
        fp.toolData = weapon;
        fp.damage = damage;
        fp.solidLM = LayerMask.GetMask("Default", "Interactive");
        return fp;
    }

    /// <summary>The crossbow: GunTool fires a bolt through CDEManager and reloads its clip from the bolts in the bag.</summary>
    static void Crossbow(ItemData gun, ItemData ammo) {
        var fp = Engine.NewPrefab(gun.name + "Fp", typeof(GunTool)).GetComponent<GunTool>();
        Set(fp, "gunData", gun);
        Set(fp, "ammoData", ammo);
        Set(fp, "layerMask", (LayerMask)LayerMask.GetMask("Default", "Interactive"));
        Set(fp, "interactiveLayer", Interactive.Layer.Vulnerable);
        fp.projectileType = ProjectileBase.Type.CrossbowBolt;
        fp.endPoint = Child<Transform>(fp.transform, "Muzzle");
        Child<Animator>(fp.transform, "Model").runtimeAnimatorController = Controller("Gun");
        gun.fpPrefab = fp.gameObject;
        gun.tpPrefab = Engine.NewPrefab(gun.name + "Tp");
    }

    static ProjectileBase Projectile<T>(ProjectileBase.Type type, ushort damage) where T : ProjectileBase {
        var p = Engine.NewPrefab(type.ToString(), typeof(NetworkObject), typeof(T)).GetComponent<T>();
        p.type = type;
        p.damage = damage;
        p.speed = typeof(T) == typeof(HomingHostileProjectile) ? 8 : 60;
        // The player's bolt hits the creatures; a creature's shot the players too.
        Set(p, "interactiveLM", (LayerMask)LayerMask.GetMask("Interactive", typeof(T) == typeof(PlayerProjectile) ? "" : "Player"));
        return p;
    }

    // ---- creatures and spawning ----

    static Spawnable[] SpawnablePrefabs(Func<string, ItemData> item) {
        var hide = item("Hide");
        var list = new List<Spawnable> { BoarPrefab(hide), Creature<CreatureHostile>("Wolf", Spawnable.Type.Wolf, 60, hide).AsSpawnable(),
            Bear("Bear", Spawnable.Type.Bear, hide), Hornet("Hornet", Spawnable.Type.Hornet),
            Creature<CreatureHostile>("Turtle", Spawnable.Type.Turtle, 80, hide).AsSpawnable(),
            Creature<CreatureHostile>("Crab", Spawnable.Type.Crab, 30, hide).AsSpawnable(),
            Creature<CreatureHostile>("Toad", Spawnable.Type.Toad, 20, hide).AsSpawnable(),
            Ranged("RangedHornet", Spawnable.Type.RangedHornet, ProjectileBase.Type.HornetStinger),
            Creature<CreatureFriendly>("Rabbit", Spawnable.Type.Rabbit, 10, hide).AsSpawnable(),
            Creature<CreatureHostile>("PoisonedWolf", Spawnable.Type.PoisonedWolf, 80, hide).AsSpawnable(),
            Bear("PoisonedBear", Spawnable.Type.PoisonedBear, hide),
            Creature<CreatureHostile>("OrcMelee", Spawnable.Type.OrcMelee, 120, item("Bolt"), 2).AsSpawnable(),
            Creature<CreatureHostile>("UnarmedZombie", Spawnable.Type.UnarmedZombie, 60, hide, 1.8f).AsSpawnable(),
            Creature<CreatureHostile>("Spider", Spawnable.Type.Spider, 50, hide).AsSpawnable(),
            Ranged("RangedSpider", Spawnable.Type.RangedSpider, ProjectileBase.Type.WebSpit),
            Creature<CreatureHostile>("ZombieHound", Spawnable.Type.ZombieHound, 60, hide).AsSpawnable(),
            Creature<CreatureHostile>("Ghoul", Spawnable.Type.Ghoul, 90, hide, 1.8f).AsSpawnable() };
        foreach (var type in new[] { Spawnable.Type.LootCrate, Spawnable.Type.LootBarrel, Spawnable.Type.Scull, Spawnable.Type.Mask })
            list.Add(LootProp(type));
        foreach (var (type, name) in new[] { (Spawnable.Type.MushroomAmanita, "MushroomAmanita"), (Spawnable.Type.MushroomAzure, "MushroomAzure"),
            (Spawnable.Type.MushroomEmerald, "MushroomEmerald"), (Spawnable.Type.MushroomWhite, "MushroomWhite"), (Spawnable.Type.Corn, "Corn") }) {
            var collectible = Pickable(name, item(name), typeof(Spawnable));
            collectible.GetComponent<Spawnable>().type = type;
            list.Add(collectible.GetComponent<Spawnable>());
        }
        return list.ToArray();
    }

    /// <summary>A creature: its scripts on the root (a kinematic body on the Interactive layer that weapons hit, loot when dead),
    /// and a model child with its animator, the animator's network twin and the animation events' listener.</summary>
    static T Creature<T>(string name, Spawnable.Type type, ushort hp, ItemData loot, float height = 1, bool spawnable = true) where T : CreatureBase {
        var components = new List<Type> { typeof(NetworkObject), typeof(NavMeshAgent), typeof(Rigidbody), typeof(Interactive), typeof(Vulnerable) };
        if (spawnable) components.Add(typeof(Spawnable));
        components.Add(typeof(T));
        var root = Engine.NewPrefab(name, components.ToArray());
        root.GetComponent<NavMeshAgent>().stoppingDistance = 1.5f;
        // Its agent moves it: the body is kinematic.
        root.GetComponent<Rigidbody>().isKinematic = true;
        Body(root, new Vector3(1, height, 1));
        root.GetComponent<Interactive>().layer = Interactive.Layer.Vulnerable;
        var vulnerable = root.GetComponent<Vulnerable>();
        vulnerable.hpInit = hp;
        vulnerable.deathGameEvent = GameEvent.VulnerableDeath;
        vulnerable.gameEventObjectType = (ushort)type;
        if (spawnable) root.GetComponent<Spawnable>().type = type;
        var model = Child<Animator>(root.transform, "Model");
        model.runtimeAnimatorController = Controller("Creature");
        model.gameObject.AddComponent<NetworkAnimator>();
        model.gameObject.AddComponent<AnimListener>();
        var creature = root.GetComponent<T>();
        Set(creature, "lootItems", new[] { new LootItem(loot, 1, 1f) });
        Set(creature, "lootMoney", new Vector2Int(5, 10));
        // A hostile one turns to its target while it attacks.
        if (creature is CreatureHostile) Set(creature, "attackRotationSpeed", 360f);
        return creature;
    }

    static Spawnable AsSpawnable(this CreatureBase creature) => creature.GetComponent<Spawnable>();

    /// <summary>The boar: it charges past a player it has chased a while from afar.</summary>
    static Spawnable BoarPrefab(ItemData hide) {
        var boar = Creature<CreatureBoar>("Boar", Spawnable.Type.Boar, 100, hide);
        var particles = Child<Transform>(boar.transform, "ChargeParticles").gameObject;
        particles.SetActive(false);
        Set(boar, "specialAttackParticles", particles);
        Set(boar, "chaseTimeUntilSpecialAttack", 3f);
        Set(boar, "maxSpecialAttackDistance", 30f);
        return boar.AsSpawnable();
    }

    /// <summary>A bear: its second attack slams the ground.</summary>
    static Spawnable Bear(string name, Spawnable.Type type, ItemData hide) {
        var bear = Creature<CreatureBear>(name, type, 150, hide, 1.6f);
        Set(bear, "specialAttackParticle", Child<ParticleSystem>(bear.transform, "SlamParticles"));
        Set(bear, "attackAnimationsAmount", (short)2);
        return bear.AsSpawnable();
    }

    static Spawnable Hornet(string name, Spawnable.Type type) {
        var hornet = Creature<CreatureHornet>(name, type, 20, null);
        Set(hornet, "lootItems", new LootItem[0]);
        Set(hornet, "model", hornet.transform.Find("Model"));
        return hornet.AsSpawnable();
    }

    /// <summary>A creature that keeps its distance and shoots (its "SpecialAttack" event) from its muzzle, before its body.</summary>
    static Spawnable Ranged(string name, Spawnable.Type type, ProjectileBase.Type projectile) {
        var ranged = Creature<CreatureRangedHornet>(name, type, 30, null);
        Set(ranged, "lootItems", new LootItem[0]);
        Set(ranged, "model", ranged.transform.Find("Model"));
        var muzzle = Child<Transform>(ranged.transform, "Muzzle");
        muzzle.localPosition = new Vector3(0, 0.5f, 0.8f);
        Set(ranged, "projectileSpawnPos", muzzle);
        Set(ranged, "projectile", projectile);
        return ranged.AsSpawnable();
    }

    /// <summary>A crate, barrel, skull or mask: broken by a hit, it drops common loot and is gone.</summary>
    static Spawnable LootProp(Spawnable.Type type) {
        var vulnerable = Prop(type.ToString(), 20, typeof(Spawnable));
        vulnerable.dropCommonLoot = true;
        vulnerable.gameEventObjectType = (ushort)type;
        var spawnable = vulnerable.GetComponent<Spawnable>();
        spawnable.type = type;
        return spawnable;
    }

    /// <summary>A thing a hit breaks: it is gone, its death a game event.</summary>
    static Vulnerable Prop(string name, ushort hp, params Type[] more) {
        var root = Engine.NewPrefab(name, new[] { typeof(NetworkObject), typeof(Interactive), typeof(Vulnerable) }.Concat(more).ToArray());
        Body(root, new Vector3(0.8f, 0.8f, 0.8f));
        root.GetComponent<Interactive>().layer = Interactive.Layer.Vulnerable;
        var vulnerable = root.GetComponent<Vulnerable>();
        vulnerable.hpInit = hp;
        vulnerable.despawnOnDeath = true;
        vulnerable.deathGameEvent = GameEvent.VulnerableDeath;
        return vulnerable;
    }

    /// <summary>Something growing that E picks up as its item.</summary>
    static SpawnableCollectible Pickable(string name, ItemData item, params Type[] more) {
        var root = Engine.NewPrefab(name, new[] { typeof(NetworkObject), typeof(Interactive), typeof(SpawnableCollectible) }.Concat(more).ToArray());
        Body(root, new Vector3(0.4f, 0.4f, 0.4f));
        Pressable(root).ObjectTitle = name;
        var collectible = root.GetComponent<SpawnableCollectible>();
        Set(collectible, "itemData", item);
        return collectible;
    }

    /// <summary>A chest: a container the player opens with E.</summary>
    static NetworkObject Chest(string name) {
        var chest = Engine.NewPrefab(name, typeof(NetworkObject), typeof(Interactive), typeof(ContainerNet));
        Body(chest, new Vector3(1, 0.8f, 0.6f));
        var container = chest.GetComponent<ContainerNet>();
        container.initSize = new Vector2Int(4, 2);
        Set(container, "interactive", chest.GetComponent<Interactive>());
        return chest.GetComponent<NetworkObject>();
    }

    static List<Transform> Points(string name, Vector3 center, params Vector3[] offsets) =>
        offsets.Select((o, i) => Point($"{name}{i}", center + o)).ToList();

    static Vector3[] Ring(int count, float radius) =>
        Enumerable.Range(0, count).Select(i => Quaternion.Euler(0, i * 360f / count, 0) * new Vector3(0, 0, radius)).ToArray();

    /// <summary>The bandits' camp: a second after the game starts, a chest (half the time), crates and barrels, and orcs.</summary>
    static void BanditsCamp(Vector3 position) {
        var camp = Obj<BanditsCamp>();
        camp.transform.position = position;
        camp.chestPrefab = Chest("BanditChest");
        Set(camp, "chestSpawnPositions", Points("CampChest", position, Vector3.zero));
        Set(camp, "lootSpawnPositions", Points("CampLoot", position, Ring(4, 4)));
        Set(camp, "enemiesSpawnPositions", Points("CampOrc", position, Ring(2, 6)));
        Set(camp, "spawnHour", 7);
    }

    // ---- the quest chains ----

    /// <summary>A controller's quest fields, by the field's name and the quest's id.</summary>
    static void Quests(object controller, Func<int, QuestData> q, params (string field, int id)[] fields) {
        foreach (var (field, id) in fields) Set(controller, field, q(id));
    }

    /// <summary>A group of vulnerables a chain makes breakable: each its own networked object, invincible until then.</summary>
    static VulnerableGroup Group(string name, Vector3 position, int count, Func<Transform, Vulnerable> member) {
        var group = new GameObject(name).AddComponent<VulnerableGroup>();
        group.transform.position = position;
        foreach (var (offset, i) in Ring(count, 3).Select((o, i) => (o, i))) {
            var vulnerable = member(group.transform);
            vulnerable.name = $"{name}{i}";
            vulnerable.transform.position = position + offset;
        }
        return group;
    }

    /// <summary>A networked vulnerable under a parent: a body to hit, its death counted as a game event.</summary>
    static Vulnerable Breakable(Transform parent, string name, ushort hp, ushort eventObject, Interactive.Layer layer = Interactive.Layer.Vulnerable,
        bool networked = true) {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (networked) go.AddComponent<NetworkObject>();
        go.AddComponent<Interactive>().layer = layer;
        Body(go, Vector3.one);
        var vulnerable = go.AddComponent<Vulnerable>();
        vulnerable.hpInit = hp;
        vulnerable.initInvinsible = true;
        vulnerable.despawnOnDeath = true;
        vulnerable.deathGameEvent = GameEvent.VulnerableDeath;
        vulnerable.gameEventObjectType = eventObject;
        return vulnerable;
    }

    /// <summary>Children of a new object marking where a chain spawns things.</summary>
    static Transform Spots(string name, Vector3 center, int count) {
        var root = Point(name, center);
        foreach (var p in Points(name, center, Ring(count, 3))) p.SetParent(root, true);
        return root;
    }

    static void Chains(Func<string, ItemData> item, Func<int, QuestData> q, QuestManager manager) {
        // Farm (level 2): the wild barley spawns with its quest; the garden's weeds wait for theirs.
        var farm = new GameObject("FarmQuestController").AddComponent<FarmQuestController>();
        var farmer = Giver("Farmer", 10, new Vector3(-60, 0, -40), Dialog("Farmer"));
        Set(farm, "questGiver", farmer);
        Quests(farm, q, ("previousQuestData", 7), ("merchantQuestData", 10), ("launchQuestData", 11), ("finishQuestData", 19),
            ("_talkQuestData", 19), ("wildSeedsQuestData", 12), ("cleanGardenQuestData", 13));
        Set(farm, "seedsSpawnPoints", Points("WildBarleySpot", new Vector3(-66, 0, -46), Ring(3, 2)));
        Set(farm, "seedPrefab", Pickable("WildBarley", item("WildBarley")).gameObject);
        Set(farm, "vulnerableGroup", Group("GardenWeeds", new Vector3(-55, 0, -50), 2, t => Breakable(t, "Weed", 20, 13)));
        Set(farm, "messItems", new List<Mess>());

        // Breeding (level 5): the stumps by the pen fall to an axe; the hornet nests burn, with alcohol and a torch.
        var breeding = new GameObject("BreedingQuestController").AddComponent<BreedingQuestController>();
        var breeder = Giver("Breeder", 20, new Vector3(-45, 0, -40), Dialog("Breeder"));
        Set(breeding, "questGiver", breeder);
        Quests(breeding, q, ("previousQuestData", 7), ("merchantQuestData", 20), ("launchQuestData", 21), ("cleanQuestData", 22),
            ("breedQuestData", 29), ("nestQuestData", 23), ("finishQuestData", 29), ("_talkQuestData", 29));
        Set(breeding, "nestEnemiesSpawnPositions", Points("NestHornetSpot", new Vector3(-40, 0, -60), Ring(2, 4)).ToArray());
        breeding.stumpVG = Group("Stumps", new Vector3(-45, 0, -50), 2, t => {
            var stump = Breakable(t, "Stump", 100, 22);
            stump.specialWeapon = new[] { item("Hatchet") };
            return stump;
        });
        breeding.nestVG = Group("HornetNests", new Vector3(-40, 0, -60), 2, t => HornetNest(t, item, q(23)));

        // Fishing (level 5): the dams upriver stand from the start; their quest makes them breakable and sends turtles.
        var fishing = new GameObject("FishingQuestController").AddComponent<FishingQuestController>();
        var fisher = Giver("Fisher", 30, new Vector3(-30, 0, -40), Dialog("Fisher"));
        Set(fishing, "questGiver", fisher);
        Quests(fishing, q, ("previousQuestData", 7), ("merchantQuestData", 30), ("launchQuestData", 31), ("catchQuestData", 39),
            ("damQuestData", 32), ("stoneQuestData", 39), ("finishQuestData", 39), ("_talkQuestData", 39));
        Set(fishing, "fishingData", ScriptableObject.CreateInstance<FishingData>());
        Set(fishing, "stoneItemData", item("RiverStone"));
        Set(fishing, "stonePlaces", new ItemPlace[0]);
        Set(fishing, "enemiesDamSpawnPos", Points("DamTurtleSpot", new Vector3(-30, 0, -75), Ring(2, 5)));
        Set(fishing, "enemiesAltarSpawnPos", Points("AltarTurtleSpot", new Vector3(-25, 0, -70), Vector3.zero));
        Set(fishing, "damPrefab", Dam());
        Set(fishing, "dams", new GameObject[0]);
        Set(fishing, "damPos", new[] { new Vector3(-35, 0, -80), new Vector3(-25, 0, -80) });
        Set(fishing, "damRot", new[] { Quaternion.identity, Quaternion.identity });

        // Hunting (level 4): the evil nests stand from the start; the bear hunt sends bears, the nests' quest wolves.
        var hunting = new GameObject("HuntingQuestController").AddComponent<HuntingQuestController>();
        var hunter = Giver("Hunter", 40, new Vector3(-15, 0, -40), Dialog("Hunter"));
        Set(hunting, "questGiver", hunter);
        Quests(hunting, q, ("previousQuestData", 7), ("merchantQuestData", 40), ("launchQuestData", 41), ("bearHuntQuestData", 42),
            ("nestLaunchQuestData", 43), ("finishQuestData", 49), ("_talkQuestData", 49));
        Set(hunting, "nestEnemiesSpawnPositions", Points("HuntSpot", new Vector3(40, 0, -70), Ring(8, 10)).ToArray());
        Set(hunting, "evilNestPrefab", EvilNest(q(43)));
        Set(hunting, "evilNests", new GameObject[0]);
        Set(hunting, "evilNestPos", new[] { new Vector3(30, 0, -85), new Vector3(50, 0, -85) });
        Set(hunting, "evilNestRot", new[] { Quaternion.identity, Quaternion.identity });
        manager.questGivers.AddRange(new[] { farmer, breeder, fisher, hunter });

        // Herbalist (level 12): her launch quest sends the bears that trample the meadow.
        var herbalist = new GameObject("HerbalistQuestController").AddComponent<HerbalistQuestController>();
        Set(herbalist, "_questGiver", Giver("Herbalist", 50, new Vector3(0, 0, -40), Dialog("Herbalist")));
        Quests(herbalist, q, ("previousQuestData", 7), ("merchantQuestData", 50), ("_launchQuestData", 51), ("_sell1QuestData", 59),
            ("_sell2QuestData", 59), ("_sell3QuestData", 59), ("_talkQuestData", 59));
        Set(herbalist, "_bearSpawnPoint", Points("MeadowBearSpot", new Vector3(10, 0, -60), Ring(2, 4)).ToArray());

        // Hermit (level 9): his launch sets his hut on fire, dirty, and full of crates.
        var hermit = Obj<HermitQuestController>();
        Set(hermit, "_questGiver", Giver("Hermit", 60, new Vector3(15, 0, -40), Dialog("Hermit")));
        Quests(hermit, q, ("previousQuestData", 7), ("merchantQuestData", 60), ("_launchQuestData", 61), ("_fireQuestData", 62),
            ("_cleanQuestData", 63), ("_furnitureQuestData", 69), ("_finishQuestData", 69), ("_talkQuestData", 69));
        Set(hermit, "_smokePS", Child<ParticleSystem>(hermit.transform, "Smoke"));
        var hut = new Vector3(60, 0, -60);
        Set(hermit, "_firePrefab", MessPrefab(Mess.Type.Fire, item("Broom")).GetComponent<NetworkObject>());
        Set(hermit, "_fireSpawnRoot", Spots("HutFireSpot", hut, 2));
        Set(hermit, "_dirtPrefab", MessPrefab(Mess.Type.DirtDecal, item("Broom")).GetComponent<NetworkObject>());
        Set(hermit, "_dirtSpawnRoot", Spots("HutDirtSpot", hut + new Vector3(0, 0, 8), 2));
        Set(hermit, "_cratePrefab", Prop("HutCrate", 20).GetComponent<NetworkObject>());
        Set(hermit, "_crateSpawnRoot", Spots("HutCrateSpot", hut + new Vector3(8, 0, 0), 2));
        Set(hermit, "_table", item("Table"));
        Set(hermit, "_stove", item("Stove"));

        // Coachman (level 5): his carriage appears with his launch, muddy; then its wheels lie about.
        var coachman = Obj<CoachmanQuestController>();
        coachman.transform.position = new Vector3(30, 0, -40);
        var coachmanGiver = Giver("Coachman", 70, new Vector3(30, 0, -38), Dialog("Coachman"));
        Set(coachman, "_questGiver", coachmanGiver);
        Quests(coachman, q, ("previousQuestData", 7), ("merchantQuestData", 70), ("_launchQuestData", 71), ("_findWheelsQuestData", 72),
            ("_fixAndCleanQuestData", 73), ("_horseQuestData", 79), ("_finishQuestData", 79), ("_talkQuestData", 79));
        var carriage = Child<Transform>(coachman.transform, "Carriage").gameObject;
        carriage.SetActive(false);
        Set(coachman, "_carriageGO", carriage);
        Set(coachman, "_wheelItemData", item("Wheel"));
        var wheel = Engine.NewPrefab("Wheel", typeof(NetworkObject), typeof(Rigidbody), typeof(Interactive), typeof(CollectibleNet));
        Body(wheel, new Vector3(0.8f, 0.8f, 0.2f));
        wheel.GetComponent<CollectibleNet>().interactive = wheel.GetComponent<Interactive>();
        wheel.GetComponent<CollectibleNet>().itemData = item("Wheel");
        Set(coachman, "_wheelPrefab", wheel.GetComponent<CollectibleNet>());
        Set(coachman, "_wheelSpawnPoints", Points("WheelSpot", new Vector3(40, 0, -55), Ring(2, 6)).ToArray());
        Set(coachman, "_wheelPlaceIOs", new List<InteractiveObject>());
        Set(coachman, "_dirtPrefab", MessPrefab(Mess.Type.DirtDecal, item("Broom")).GetComponent<InteractiveObject>());
        Set(coachman, "_dirtIOs", new List<InteractiveObject>());
        Set(coachman, "_dirtPositions", new[] { new Vector3(28, 0, -42), new Vector3(32, 0, -42) });
        Set(coachman, "_dirtRotations", new[] { Quaternion.identity, Quaternion.identity });
        Set(coachman, "_boarDummyPrefab", Engine.NewPrefab("BoarDummy", typeof(NetworkObject)).GetComponent<NetworkObject>());
        Set(coachman, "_boarsChainDummyPrefab", Engine.NewPrefab("BoarsChainDummy", typeof(NetworkObject)).GetComponent<NetworkObject>());
        Set(coachman, "_boarSpawnPosition", Point("BoarDummySpot", new Vector3(34, 0, -40)));
        Set(coachman, "_coachmanAnimator", coachmanGiver.gameObject.AddComponent<Animator>());
        var horseArea = Obj<CoachmanQuestTriggerArea>();
        horseArea.transform.position = new Vector3(36, 0, -44);
        Set(horseArea, "coachmanQuestController", coachman);
        Set(horseArea, "_horseQuestData", q(79));
        Set(horseArea, "_triggerAreaGO", Child<Transform>(horseArea.transform, "Area").gameObject);
        Set(horseArea, "_triggerAreaCollider", Child<BoxCollider>(horseArea.transform, "AreaCollider").gameObject);
        Set(coachman, "_triggerArea", horseArea);

        // Defence (level 16): E at the altar, once its quest runs, starts a wave against the totems.
        var altar = Obj<DefenceQuestController>();
        altar.name = "TotemAltar";
        var field = new Vector3(70, 0, 20);
        altar.transform.position = field;
        Body(altar.gameObject, new Vector3(1.5f, 1, 1.5f));
        Pressable(altar.gameObject).ObjectTitle = "TotemAltar";
        Set(altar, "_questGiver", Giver("Guardian", 80, field + new Vector3(3, 0, 0), Dialog("Guardian")));
        Quests(altar, q, ("previousQuestData", 7), ("merchantQuestData", 80), ("_launchQuestData", 81), ("_defenceQuestData", 82), ("_talkQuestData", 89));
        var totems = Group("Totems", field, 3, t => Breakable(t, "Totem", 300, 0));
        Set(altar, "totems", totems.GetVulnerables().ToList());
        Set(altar, "_glows", Enumerable.Range(0, 3).Select(i => Panel(altar.transform, "Glow" + i).gameObject).ToArray());
        Set(altar, "_portals", Enumerable.Range(0, 3).Select(i => Panel(altar.transform, "Portal" + i).gameObject).ToArray());
        Set(altar, "waves", new[] { new[] { Spawnable.Type.Wolf }, new[] { Spawnable.Type.Wolf, Spawnable.Type.Ghoul },
            new[] { Spawnable.Type.Wolf, Spawnable.Type.Ghoul, Spawnable.Type.OrcMelee } }
            .Select(w => new DefenceQuestController.WaveEnemies { waveEnemiesTypes = w.ToList() }).ToList());
        Set(altar, "delayPerEnemyByPlayers", new List<int> { 3, 3, 2, 2 });
        var progress = Panel(altar.transform, "WaveProgress");
        Set(altar, "waveProgressContainer", progress.gameObject);
        Set(altar, "waveProgressFilled", Child<Image>(progress, "Fill"));
        Set(altar, "_musicEventReference", new FMODUnity.EventReference { Path = "event:/Music/TotemsBattle" });
    }

    /// <summary>A model's renderer with its material.</summary>
    static MeshRenderer Mesh(Transform parent, string name) {
        var renderer = Child<MeshRenderer>(parent, name);
        renderer.sharedMaterial = new Material((Shader)null) { name = name };
        return renderer;
    }

    /// <summary>A hornet nest: hold E with strong alcohol to ready it, then a torch's hit sets it burning and sends its hornets.</summary>
    static Vulnerable HornetNest(Transform parent, Func<string, ItemData> item, QuestData nestQuest) {
        var vulnerable = Breakable(parent, "HornetNest", 40, 23, Interactive.Layer.Vulnerable | Interactive.Layer.Flammable);
        vulnerable.despawnOnDeath = false;
        var go = vulnerable.gameObject;
        Set(go.GetComponent<Interactive>(), "_isHoldAvailable", true);
        var nest = go.AddComponent<HornetNest>();
        Set(nest, "meshRenderer", Mesh(go.transform, "Mesh"));
        Set(nest, "strongAlcoholItemData", item("StrongAlcohol"));
        Set(nest, "torchItemData", item("Torch"));
        Set(nest, "nestQuestData", nestQuest);
        var fire = Child<ParticleSystem>(go.transform, "Fire").gameObject;
        fire.SetActive(false);
        Set(nest, "fireParticle", fire);
        Set(nest, "fireDps", (byte)40);
        Set(nest, "enemiesSpawnPos", Points(parent.name + "HornetSpot", parent.position, Ring(2, 2)));
        Set(nest, "minSpawnedEnemies", 1);
        Set(nest, "maxSpawnedEnemies", 2);
        return vulnerable;
    }

    /// <summary>A toxic dam: its wood pieces, each broken, wear down its body; near it the water poisons.</summary>
    static GameObject Dam() {
        var dam = Engine.NewPrefab("ToxicDam", typeof(NetworkObject), typeof(Interactive), typeof(Vulnerable), typeof(ToxicDam));
        dam.GetComponent<Interactive>().layer = Interactive.Layer.None;
        var body = dam.GetComponent<Vulnerable>();
        body.hpInit = 2;
        body.despawnOnDeath = true;
        body.deathGameEvent = GameEvent.VulnerableDeath;
        body.gameEventObjectType = 32;
        var poison = dam.AddComponent<BoxCollider>();
        poison.isTrigger = true;
        poison.size = new Vector3(8, 2, 8);
        var toxic = dam.GetComponent<ToxicDam>();
        toxic.mainVulnerable = body;
        toxic.woodVulnerables = new[] { -1, 1 }.Select(x => {
            var wood = Breakable(dam.transform, "Wood", 30, 0, networked: false);
            wood.transform.localPosition = new Vector3(x, 0, 0);
            return wood;
        }).ToArray();
        Set(toxic, "_layerMask", (LayerMask)LayerMask.GetMask("Interactive"));
        return dam;
    }

    /// <summary>An evil nest: its vines die first, then the nest can be broken.</summary>
    static GameObject EvilNest(QuestData nestQuest) {
        var nest = Engine.NewPrefab("EvilNest", typeof(NetworkObject), typeof(Rigidbody), typeof(Interactive), typeof(Vulnerable), typeof(EvilNest));
        Body(nest, new Vector3(1.5f, 1.5f, 1.5f));
        nest.GetComponent<Interactive>().layer = Interactive.Layer.Vulnerable;
        var body = nest.GetComponent<Vulnerable>();
        body.hpInit = 50;
        body.initInvinsible = true;
        body.deathGameEvent = GameEvent.VulnerableDeath;
        body.gameEventObjectType = nestQuest.id;
        var script = nest.GetComponent<EvilNest>();
        Set(script, "vulnerable", body);
        Set(script, "vines", new[] { -1, 1 }.Select(x => {
            var vine = Breakable(nest.transform, "Vine", 20, 0, networked: false);
            vine.initInvinsible = false;
            vine.despawnOnDeath = false;
            vine.transform.localPosition = new Vector3(x, 0, 0);
            return vine;
        }).ToArray());
        Set(script, "moss", Child<Transform>(nest.transform, "Moss").gameObject);
        Set(script, "eyesMeshRenderer", Mesh(nest.transform, "Eyes"));
        Set(script, "bodyMeshRenderer", Mesh(nest.transform, "Mesh"));
        Set(script, "defaultEyesMaterial", new Material((Shader)null) { name = "Eyes" });
        Set(script, "redEyesMaterial", new Material((Shader)null) { name = "RedEyes" });
        return nest;
    }

    // ---- the cave ----

    /// <summary>A trigger box that rays pass through.</summary>
    static BoxCollider Trigger(GameObject go, Vector3 size) {
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0, size.y / 2, 0);
        box.size = size;
        return box;
    }

    static WallTorch WallTorch(string name, Vector3 position, ItemData torch) {
        var wallTorch = Obj<WallTorch>();
        wallTorch.name = name;
        wallTorch.transform.position = position;
        Body(wallTorch.gameObject, new Vector3(0.4f, 1, 0.4f));
        Set(wallTorch, "interactive", Pressable(wallTorch.gameObject, Interactive.Layer.Useable | Interactive.Layer.Flammable));
        var light = Child<Light>(wallTorch.transform, "Light");
        light.gameObject.SetActive(false);
        Set(wallTorch, "pointLight", light);
        Set(wallTorch, "lightIntensity", 2f);
        Set(wallTorch, "torchItemData", torch);
        return wallTorch;
    }

    static Lever Lever(Vector3 position) {
        var lever = Obj<Lever>();
        lever.transform.position = position;
        Body(lever.gameObject, new Vector3(0.5f, 1.2f, 0.5f));
        Set(lever, "interactive", Pressable(lever.gameObject));
        Set(lever, "leverObject", Child<Transform>(lever.transform, "Handle"));
        Set(lever, "disabledRotation", -45f);
        Set(lever, "enabledRotation", 45f);
        return lever;
    }

    /// <summary>The cave south-east of the tavern: walking in past its entrance (southward, as the code reads its world
    /// z) fills it with loot, chests and creatures, and the boss once the boss quest runs; walking out clears it. Two
    /// levers open the gate to the boss room; three wall torches wait to be lit.</summary>
    static void Cave(Func<string, ItemData> item, Func<int, QuestData> q) {
        var e = new Vector3(80, 0, -20);
        var inside = new GameObject("CaveInside");
        inside.transform.position = e + new Vector3(0, 0, -15);
        Mesh(inside.transform, "Walls");
        Child<Light>(inside.transform, "Lamp");

        var caveTorches = new[] { new Vector3(-5, 0, -6), new Vector3(5, 0, -10), new Vector3(-5, 0, -14) }
            .Select(p => WallTorch("WallTorch", e + p, item("Torch"))).ToList();
        var levers = new List<Lever> { Lever(e + new Vector3(-3, 0, -16)), Lever(e + new Vector3(3, 0, -20)) };
        var gate = new GameObject("CaveGate").AddComponent<CaveGate>();
        gate.transform.position = e + new Vector3(0, 0, -18);
        var gateObject = Child<BoxCollider>(gate.transform, "Gate");
        gateObject.center = new Vector3(0, 2, 0);
        gateObject.size = new Vector3(6, 4, 0.5f);
        Set(gate, "gateObject", gateObject.transform);
        Set(gate, "openedYPosition", 4f);
        Set(gate, "levers", levers);

        var room = e + new Vector3(0, 0, -26);
        var spawner = Obj<CaveSpawnManager>();
        spawner.transform.position = inside.transform.position;
        Set(spawner, "chestSpawnPositions", Points("CaveChestSpot", e + new Vector3(0, 0, -14), new Vector3(-6, 0, 0), new Vector3(6, 0, 0)));
        Set(spawner, "lootSpawnPositions", Points("CaveLootSpot", e + new Vector3(0, 0, -9), Ring(12, 6)));
        Set(spawner, "levers", levers);
        Set(spawner, "creatureTypes", new List<Spawnable.Type> { Spawnable.Type.Spider, Spawnable.Type.RangedSpider, Spawnable.Type.ZombieHound,
            Spawnable.Type.Ghoul, Spawnable.Type.UnarmedZombie });
        Set(spawner, "creaturesSpawnPoints", Points("CaveCreatureSpot", e + new Vector3(0, 0, -11), Ring(6, 4)));
        Set(spawner, "bossSummonTypes", new List<Spawnable.Type> { Spawnable.Type.UnarmedZombie, Spawnable.Type.Spider });
        var portals = new[] { -4, 4 }.Select(x => Point("BossPortal", room + new Vector3(x, 0, -3)).gameObject).ToList();
        portals.ForEach(p => p.SetActive(false));
        Set(spawner, "portals", portals);
        Set(spawner, "caveTorches", caveTorches);
        Set(spawner, "bossRoomTorches", new[] { -5, 5 }.Select(x => WallTorch("BossTorch", room + new Vector3(x, 0, 0), item("Torch"))).ToList());
        Set(spawner, "spawnHour", 6);
        Set(spawner, "chestPrefab", Chest("CaveChest"));
        Set(spawner, "spawnCreatures", true);
        Set(spawner, "bossPrefab", Boss(item("Hide")).GetComponent<NetworkObject>());
        Set(spawner, "bossSpawnPoint", Point("BossSpot", room + new Vector3(0, 0, -1)));
        Set(spawner, "bossLightDeathColor", Color.red);
        var slab = new GameObject("Slab").AddComponent<Animator>();
        slab.transform.position = room + new Vector3(0, 0, -5);
        slab.runtimeAnimatorController = Controller("Slab");
        Set(spawner, "slabAnimator", slab);
        var exit = new GameObject("BossRoomExit").AddComponent<BossRoomExit>();
        exit.transform.position = e + new Vector3(0, 0, -18.5f);
        Trigger(exit.gameObject, new Vector3(6, 3, 0.5f));
        Set(spawner, "bossRoomExit", exit);

        // The path to the entrance comes from the north.
        Point("CavePath", e + new Vector3(0, 0, 8));
        var enter = Obj<CaveEnter>();
        enter.transform.position = e;
        Trigger(enter.gameObject, new Vector3(8, 4, 1));
        Set(enter, "caveSpawnManager", spawner);
        Set(enter, "caveInside", inside);

        var cave = Obj<CaveQuestController>();
        cave.transform.position = room;
        Quests(cave, q, ("previousQuestData", 7), ("merchantQuestData", 90), ("bossQuestData", 91));
        Set(cave, "bossRoomLever", levers[1]);
        Set(cave, "playerLayerMask", (LayerMask)LayerMask.GetMask("Player"));
        var check = Child<SphereCollider>(cave.transform, "BossRoom");
        check.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        check.isTrigger = true;
        check.radius = 7;
        Set(cave, "playersCheckArea", check);
        var rubble = Child<BoxCollider>(cave.transform, "CaveRubble");
        rubble.transform.position = e + new Vector3(0, 0, -22);
        rubble.size = new Vector3(4, 2, 1);
        Set(cave, "caveEntrance", rubble.gameObject);
        Set(cave, "bossStatueItemData", item("CultistStatue"));
        Set(cave, "bossStatueCollSpawnPos", Point("StatueSpot", room + new Vector3(0, 0, -3)));
        Set(cave, "_musicEventReference", new FMODUnity.EventReference { Path = "event:/Music/BossBattle" });
        Set(cave, "_musicCenter", cave.transform);
    }

    /// <summary>The cultist: its special attacks (homing projectiles, spikes, an explosion) and its heal flights come from
    /// its animation events and states; its hp is scaled for the players when it spawns.</summary>
    static BossCultist Boss(ItemData loot) {
        var boss = Creature<BossCultist>("CultistBoss", Spawnable.Type.None, 300, loot, 2.2f, false);
        boss.GetComponent<Vulnerable>().gameEventObjectType = 91;
        boss.GetComponent<NavMeshAgent>().stoppingDistance = 2;
        Set(boss, "detectDist", 15f);
        Set(boss, "specialAttackChance", 25);
        Set(boss, "healthRegenPerSecond", 40);
        Set(boss, "projectile", ProjectileBase.Type.BossCultistProjectile);
        Set(boss, "projectileSpawnPos", Child<Transform>(boss.transform, "Hand"));
        Set(boss, "projectileTargetOffset", Vector3.up);
        var spike = Engine.NewPrefab("CultistSpike", typeof(NetworkObject), typeof(BossCultistSpikes));
        Trigger(spike, new Vector3(1.5f, 2, 1.5f));
        Set(spike.GetComponent<BossCultistSpikes>(), "_layerMask", (LayerMask)LayerMask.GetMask("Player", "Interactive"));
        Set(spike.GetComponent<BossCultistSpikes>(), "areaVisual", Child<Transform>(spike.transform, "Area").gameObject);
        Set(boss, "spikePrefab", spike.GetComponent<NetworkObject>());
        var heal = Child<ParticleSystem>(boss.transform, "HealParticles").gameObject;
        heal.SetActive(false);
        Set(boss, "healParticles", new List<GameObject> { heal });
        Set(boss, "explosionParticle", Child<ParticleSystem>(boss.transform, "Explosion"));
        Set(boss, "explosionCircleAreaParticle", Child<ParticleSystem>(boss.transform, "ExplosionArea"));
        return boss;
    }
}

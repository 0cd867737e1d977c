// The game scene "Playtest": the managers the code looks up, the player prefab and what the hosted
// game's jobs reach, wired as the inspector would wire them; its data assets come from Assets/.
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static partial class Scenes {
    static void PlaytestScene() {
        // The data assets, with the references between them that the inspector holds.
        var items = Assets<ItemData>("Items");
        ItemData Item(string name) => items.First(i => i.name == name);
        var recipes = Assets<RecipeData>("Recipes");
        var stew = recipes[0];
        stew.itemData = Item("Stew");
        stew.containerItemData = Item("Bowl");
        stew.ingredients.Add(Item("Carrot"), 2);
        var itemHub = ScriptableObject.CreateInstance<ItemDataHub>();
        itemHub.itemData = items;
        var recipeHub = ScriptableObject.CreateInstance<RecipeDataHub>();
        recipeHub.recipeData = recipes;
        var questHub = ScriptableObject.CreateInstance<QuestDataHub>();
        questHub.questData = Assets<QuestData>("Quests");

        Manager<Game>().gameEventText = ScriptableObject.CreateInstance<GameEventText>();
        Manager<GameStatus>().gameStatsConfig = Asset<GameStatsConfig>("GameStatsConfig.json");
        var dayNight = Manager<DayNight>();
        Set(dayNight, "sunLight", Child<Light>(dayNight.transform, "Sun"));
        Set(dayNight, "moonLight", Child<Light>(dayNight.transform, "Moon"));
        Set(dayNight, "globalVolume", Volume(dayNight.transform, "GlobalVolume"));
        Set(dayNight, "darkForestVolume", Volume(dayNight.transform, "DarkForestVolume"));
        Manager<QuestManager>().questDataHub = questHub;
        Manager<ItemManager>().itemDataHub = itemHub;
        Manager<RecipeManager>().recipeDataHub = recipeHub;
        Manager<ContainerManager>().playerContainers = Enumerable.Range(0, 4).Select(i => {
            var c = Manager<ContainerNet>();
            c.initSize = new Vector2Int(10, 1);
            Set(c, "_manualRegister", true);
            return c;
        }).ToArray();
        var players = Manager<PlayerManager>();
        var resists = Asset<EffectResists>("EffectResists.json");
        players.playerMalePrefab = Player("PlayerMale", resists);
        players.playerFemalePrefab = Player("PlayerFemale", resists);
        players.playerSpawnPos = Enumerable.Range(0, 4).Select(i => Point($"PlayerSpawn{i}", new Vector3(i, 0, 0))).ToArray();
        var customers = Manager<CustomersManager>();
        customers.debugSpawnPoint = Point("CustomerDebugSpawn", new Vector3(0, 0, 30));
        customers.spawnPoints.Add(Point("CustomerSpawn", new Vector3(10, 0, 30)));
        Set(customers, "tavernEnter", Point("TavernEnter", new Vector3(0, 0, 10)));
        Set(customers, "customerPrefab", CustomerPrefab());
        Manager<FeedPlacesManager>();
        Table(Item("Table"), new Vector3(0, 0, 5));
        Manager<SpawnManager>();
        var soundHub = ScriptableObject.CreateInstance<SoundEventHub>();
        soundHub.soundEventLists = new[] { Asset<SoundEventList>("SoundEvents_UI.json"), Asset<SoundEventList>("SoundEvents_Player.json") };
        Set(Manager<SoundManager>(), "_hub", soundHub);
        var collectible = Engine.NewPrefab("Collectible", typeof(NetworkObject), typeof(Rigidbody), typeof(BoxCollider), typeof(Interactive), typeof(CollectibleNet));
        collectible.GetComponent<CollectibleNet>().interactive = collectible.GetComponent<Interactive>();
        Manager<CollectibleManager>().defaultCollPrefab = collectible.GetComponent<CollectibleNet>();
        var paddock = Manager<Paddock>();
        Set(paddock, "castCollider", paddock.gameObject.AddComponent<BoxCollider>());
        Set(paddock, "minIncreasePopulationTime", 300f);
        Set(paddock, "maxIncreasePopulationTime", 600f);
        paddock.feederBarley = Trough(global::Feeder.Type.Food);
        paddock.feederWater = Trough(global::Feeder.Type.Water);
        paddock.tavernAnimalsRaidEvent = Manager<TavernAnimalsRaidEvent>();
        Set(paddock.tavernAnimalsRaidEvent, "paddock", paddock);
        Set(paddock.tavernAnimalsRaidEvent, "walkToTarget", Point("RaidTarget", new Vector3(0, 0, 5)));
        Set(Manager<FurnitureManager>(), "furniturePlacesRoot", new GameObject("FurniturePlaces").transform);
        Set(Manager<JukeboxManager>(), "_jukeboxData", ScriptableObject.CreateInstance<JukeboxData>());
        Manager<GameCommands>();
        var voice = new GameObject("Voice");
        voice.AddComponent<Dissonance.DissonanceComms>();
        voice.AddComponent<Dissonance.VoiceBroadcastTrigger>();
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(200, 1, 200);
        ground.center = new Vector3(0, -0.5f, 0);
    }

    /// <summary>The player prefab: the root scripts PlayerNet reaches, the first-person view (child 0, with the
    /// camera and the hands as its child 1) and the third-person model.</summary>
    static PlayerNet Player(string name, EffectResists resists) {
        var root = Engine.NewPrefab(name, typeof(NetworkObject), typeof(CharacterController), typeof(PlayerInput), typeof(PlayerMovement),
            typeof(PlayerInventory), typeof(EffectsController), typeof(PlayerSound), typeof(Interactive), typeof(PlayerNet));
        var fpView = new GameObject("FpView");
        fpView.transform.SetParent(root.transform, false);
        Child<Camera>(fpView.transform, "Camera").gameObject.AddComponent<PlayerCamera>();
        new GameObject("FpHands").transform.SetParent(fpView.transform, false);
        var tp = Child<PlayerAnimTP>(root.transform, "TP");
        tp.gameObject.AddComponent<CapsuleCollider>();
        tp.gameObject.AddComponent<Animator>();
        tp.aimTransform = new GameObject("Aim").transform;
        tp.aimTransform.SetParent(tp.transform, false);
        tp.handRoot = tp.aimTransform;
        var avatar = Child<PlayerAvatar>(tp.transform, "Avatar");
        avatar.avatar = avatar.gameObject.AddComponent<NHance.Assets.Scripts.NHAvatar>();
        avatar.nhItems = Enumerable.Range(0, avatar.itemIds.Length).Select(_ => new PlayerAvatar.NHItemArr { nhItemArr = new NHance.Assets.Scripts.Items.NHItem[0] }).ToArray();
        Child<TMPro.TextMeshPro>(tp.transform, "Name");
        Set(root.GetComponent<EffectsController>(), "effectResists", resists);
        var player = root.GetComponent<PlayerNet>();
        player.fpView = fpView;
        player.playerAnimTP = tp;
        return player;
    }

    /// <summary>The customer prefab: its scripts on the root, a skin container per human type (male, female) and the popups.</summary>
    static Customer CustomerPrefab() {
        var root = Engine.NewPrefab("Customer", typeof(NetworkObject), typeof(NavMeshAgent), typeof(CapsuleCollider), typeof(Interactive),
            typeof(Customer), typeof(CustomerNavigation), typeof(CustomerNameManager), typeof(CustomerSkins), typeof(CustomerView), typeof(CustomerAnimations));
        var customer = root.GetComponent<Customer>();
        customer.humanTypeIndex.Value = -1;
        var agent = root.GetComponent<NavMeshAgent>();
        Set(root.GetComponent<CustomerNavigation>(), "navMeshAgent", agent);
        Set(root.GetComponent<CustomerNavigation>(), "tavernEnteringChance", 100);
        Set(root.GetComponent<CustomerAnimations>(), "navMeshAgent", agent);
        Set(root.GetComponent<CustomerAnimations>(), "drunkLookPosition", Child<Transform>(root.transform, "DrunkLook"));
        var names = root.GetComponent<CustomerNameManager>();
        Set(customer, "customerNameManager", names);
        Set(names, "customer", customer);
        Set(names, "interactive", root.GetComponent<Interactive>());
        var skins = root.GetComponent<CustomerSkins>();
        Set(skins, "customer", customer);
        foreach (var type in new[] { "Male", "Female" }) {
            var skin = Child<CustomerSkinContainer>(root.transform, type);
            skin.gameObject.AddComponent<Animator>();
            skin.gameObject.AddComponent<NHance.Assets.Scripts.NHAvatar>();
            skin.headRig = skin.gameObject.AddComponent<UnityEngine.Animations.Rigging.Rig>();
            skin.lookAtTarget = Child<Transform>(skin.transform, "LookAt");
            skin.inHandItemsContainer = Child<Transform>(skin.transform, "InHand");
            skins.humanTypes.Add(skin);
        }
        var item = ScriptableObject.CreateInstance<NHance.Assets.Scripts.Items.NHItem>();
        foreach (var list in new[] { "maleSkins", "femaleSkins", "hairsByColors", "facialByColors", "femaleHairsByColors", "femaleBrowsByColors" })
            Set(skins, list, new System.Collections.Generic.List<CustomerSkins.CharacterSkins> { new CustomerSkins.CharacterSkins { skinItems = { item } } });
        skins.eyeSkins.Add(item);
        var view = root.GetComponent<CustomerView>();
        foreach (var (popup, bar) in new[] { ("notServedPopup", "servedBadServiceBarImage"), ("orderItemsListPopup", "orderItemsBadServiceBarImage") }) {
            var t = Child<Transform>(root.transform, popup);
            Set(view, popup, t);
            Set(view, bar, Child<SlicedFilledImage>(t, "BadServiceBar"));
        }
        return customer;
    }

    /// <summary>A table (a piece of furniture) with one seat, where a customer is fed.</summary>
    static void Table(ItemData itemData, Vector3 position) {
        var table = Manager<Furniture>();
        table.transform.position = position;
        table.itemData = itemData;
        Set(table, "interactive", table.gameObject.AddComponent<Interactive>());
        var customerTable = table.gameObject.AddComponent<CustomerTable>();
        Set(customerTable, "furniture", table);
        var seat = Child<TableFeedPlace>(table.transform, "Seat");
        seat.sittingPosition = seat.transform;
        Set(seat, "dishSpawnPoints", new System.Collections.Generic.List<DishSpawnPoint> { Child<DishSpawnPoint>(table.transform, "DishSpot") });
        Set(seat, "<Table>k__BackingField", customerTable);
        Set(seat, "<LookAtTarget>k__BackingField", table.transform);
        customerTable.FeedPlaces.Add(seat);
    }

    /// <summary>A paddock trough with its supply.</summary>
    static Feeder Trough(Feeder.Type type) {
        var supply = Manager<SupplySource>();
        supply.maxValue = 10;
        var feeder = supply.gameObject.AddComponent<Feeder>();
        feeder.type = type;
        feeder.supplySource = supply;
        return feeder;
    }

    /// <summary>An empty scene object marking a place.</summary>
    static Transform Point(string name, Vector3 position) {
        var t = new GameObject(name).transform;
        t.position = position;
        return t;
    }

    /// <summary>A scene object holding one manager; a networked one gets its NetworkObject.</summary>
    static T Manager<T>() where T : Component {
        var go = new GameObject(typeof(T).Name);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<NetworkObject>();
        return go.AddComponent<T>();
    }

    /// <summary>An engine asset: a ScriptableObject of this type filled from its JSON file, as the engine loads it.</summary>
    static T Asset<T>(string file) where T : ScriptableObject {
        var asset = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", file)), asset);
        return asset;
    }

    /// <summary>The assets of a kind: every JSON file of Assets/folder.</summary>
    static T[] Assets<T>(string folder) where T : ScriptableObject =>
        Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", folder), "*.json").Order()
            .Select(f => Asset<T>(Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Assets"), f))).ToArray();

    /// <summary>A post-processing volume whose profile holds the overrides DayNight drives.</summary>
    static Volume Volume(Transform parent, string name) {
        var volume = Child<Volume>(parent, name);
        volume.profile.Add<WhiteBalance>();
        volume.profile.Add<ShadowsMidtonesHighlights>();
        return volume;
    }
}

// The game scene "Playtest": the managers the code looks up, the player and customer prefabs and what the
// hosted game's jobs reach, wired as the inspector would wire them. Its data assets (items, recipe, quest,
// sound events...) are JSON files in Assets/, loaded into their ScriptableObjects as the engine loads assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NHance.Assets.Scripts;
using NHance.Assets.Scripts.Items;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static partial class Scenes {
    /// <summary>A scene object holding one script; a networked one gets its NetworkObject.</summary>
    static T Obj<T>() where T : Component {
        var go = new GameObject(typeof(T).Name);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<NetworkObject>();
        return go.AddComponent<T>();
    }

    /// <summary>An empty scene object marking a place.</summary>
    static Transform Point(string name, Vector3 position) {
        var t = new GameObject(name).transform;
        t.position = position;
        return t;
    }

    /// <summary>An engine asset: a ScriptableObject filled from its JSON file in Assets/ (engine references are wired in code).</summary>
    static T Asset<T>(string file) where T : ScriptableObject {
        var asset = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", file)), asset);
        return asset;
    }

    /// <summary>An animator controller (no clips: its states, their lengths and events) from its JSON file in Assets/Animators/.</summary>
    static RuntimeAnimatorController Controller(string name) =>
        JsonUtility.FromJson<RuntimeAnimatorController>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Animators", name + ".json")));

    /// <summary>The assets of a kind: every JSON file of Assets/folder, in name order.</summary>
    static T[] Assets<T>(string folder) where T : ScriptableObject =>
        Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", folder), "*.json").Order()
            .Select(f => Asset<T>(Path.Combine(folder, Path.GetFileName(f)))).ToArray();

    /// <summary>A post-processing volume whose profile holds the overrides DayNight drives.</summary>
    static Volume Volume(Transform parent, string name) {
        var volume = Child<Volume>(parent, name);
        volume.profile.Add<WhiteBalance>();
        volume.profile.Add<ShadowsMidtonesHighlights>();
        return volume;
    }

    /// <summary>The player prefab: the scripts PlayerNet reaches on the root (a capsule standing on the root's point), the
    /// first-person view at eye height (child 0, holding the camera, with the hands as its child 1) and the third-person
    /// model with its avatar, animation events' listener and name tag. The local-only scripts are off in the prefab:
    /// PlayerNet turns them on for the local player (before PlayerSound hears of the spawn), and the view off for the others.</summary>
    static PlayerNet PlayerPrefab(EffectResists resists) {
        var root = Engine.NewPrefab("Player", typeof(NetworkObject), typeof(CharacterController), typeof(PlayerInput), typeof(PlayerMovement),
            typeof(PlayerInventory), typeof(EffectsController), typeof(PlayerNet), typeof(PlayerSound), typeof(Rigidbody), typeof(Interactive));
        // A kinematic body: a look that hits the body's colliders reaches the root's Interactive.
        root.GetComponent<Rigidbody>().isKinematic = true;
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer("Player");
        var body = root.GetComponent<CharacterController>();
        body.center = new Vector3(0, 0.9f, 0);
        body.height = 1.8f;
        body.radius = 0.3f;
        root.GetComponent<PlayerInput>().enabled = root.GetComponent<PlayerMovement>().enabled = false;
        root.GetComponent<PlayerMovement>().recievesFallDamage = true;
        var inventory = root.GetComponent<PlayerInventory>();
        inventory.enabled = false;
        inventory.interactibleLM = LayerMask.GetMask("Interactive", "NonCollidingInteractive");
        var effects = root.GetComponent<EffectsController>();
        Set(effects, "effectResists", resists);
        var fpView = Child<Transform>(root.transform, "FpView");
        fpView.localPosition = new Vector3(0, body.height + root.GetComponent<PlayerMovement>().fpViewHeightOffset, 0);
        var camera = Child<Camera>(fpView, "Camera");
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<PlayerCamera>();
        Set(inventory, "fpHands", Child<Transform>(fpView, "FpHands"));
        var tp = Child<PlayerAnimTP>(root.transform, "TP");
        // Its body, standing or fallen, is what another player looks at (to revive it).
        tp.gameObject.tag = "PlayerTP";
        tp.gameObject.layer = LayerMask.NameToLayer("Interactive");
        var capsule = tp.gameObject.AddComponent<CapsuleCollider>();
        capsule.center = body.center;
        capsule.height = body.height;
        capsule.radius = body.radius;
        var fallen = Child<BoxCollider>(tp.transform, "FallenBody");
        fallen.gameObject.layer = tp.gameObject.layer;
        fallen.center = new Vector3(0, 0.2f, 0);
        fallen.size = new Vector3(0.6f, 0.4f, 1.8f);
        Set(tp, "_deadColliders", new Collider[] { fallen });
        tp.gameObject.AddComponent<Animator>();
        Set(root.GetComponent<PlayerSound>(), "_animListener", tp.gameObject.AddComponent<AnimListener>());
        tp.aimTransform = tp.handRoot = Child<Transform>(tp.transform, "Aim");
        var avatar = Child<PlayerAvatar>(tp.transform, "Avatar");
        avatar.avatar = avatar.gameObject.AddComponent<NHAvatar>();
        avatar.nhItems = avatar.itemIds.Select(_ => new PlayerAvatar.NHItemArr { nhItemArr = new NHItem[0] }).ToArray();
        Child<TMPro.TextMeshPro>(tp.transform, "Name");
        var drunk = Child<ParticleSystem>(root.transform, "DrunkParticles").gameObject;
        drunk.SetActive(false);
        Set(effects, "drunkParticles", drunk);
        var player = root.GetComponent<PlayerNet>();
        player.fpView = fpView.gameObject;
        player.playerAnimTP = tp;
        return player;
    }

    /// <summary>The customer prefab: its scripts on the root (its body on the Interactive layer, a trigger around it that
    /// senses danger), its patience and meal times, a skin container per human type (male, female) with its network
    /// animator, the animation events' listener, the mouth its voice comes from and the dishes held in hand, the voice's
    /// loops, the popups with two order lines.</summary>
    static Customer CustomerPrefab() {
        var root = Engine.NewPrefab("Customer", typeof(NetworkObject), typeof(NavMeshAgent), typeof(CapsuleCollider), typeof(Interactive),
            typeof(Customer), typeof(CustomerNavigation), typeof(CustomerNameManager), typeof(CustomerSkins), typeof(CustomerView), typeof(CustomerAnimations),
            typeof(CustomerSound));
        var customer = root.GetComponent<Customer>();
        customer.humanTypeIndex.Value = -1;
        root.layer = LayerMask.NameToLayer("Interactive");
        var body = root.GetComponent<CapsuleCollider>();
        body.center = new Vector3(0, 1, 0);
        body.height = 1.8f;
        body.radius = 0.3f;
        var sense = root.AddComponent<SphereCollider>();
        sense.isTrigger = true;
        sense.radius = 2f;
        customer.timeUntilBadServiceExit = 30;
        Set(customer, "eatingTime", 10f);
        Set(customer, "maxRestAnimationDelay", 12);
        var names = root.GetComponent<CustomerNameManager>();
        Set(customer, "customerNameManager", names);
        Set(names, "customer", customer);
        Set(names, "interactive", root.GetComponent<Interactive>());
        var navigation = root.GetComponent<CustomerNavigation>();
        Set(navigation, "navMeshAgent", root.GetComponent<NavMeshAgent>());
        Set(navigation, "tavernEnteringChance", 100);
        var animations = root.GetComponent<CustomerAnimations>();
        Set(animations, "navMeshAgent", root.GetComponent<NavMeshAgent>());
        Set(animations, "drunkLookPosition", Child<Transform>(root.transform, "DrunkLook"));
        var skins = root.GetComponent<CustomerSkins>();
        Set(skins, "customer", customer);
        var sound = root.GetComponent<CustomerSound>();
        foreach (var type in new[] { "Male", "Female" }) {
            var skin = Child<CustomerSkinContainer>(root.transform, type);
            skin.gameObject.AddComponent<Animator>();
            skin.gameObject.AddComponent<NetworkAnimator>();
            Set(sound, $"_{type.ToLower()}AnimListener", skin.gameObject.AddComponent<AnimListener>());
            Set(sound, $"_{type.ToLower()}MouthTransform", Child<Transform>(skin.transform, "Mouth"));
            foreach (var (loop, cue) in new[] { ("Waiting", "Waiting"), ("Eating", "Eating"), ("Drunk", "Mumbling") })
                Set(sound, $"_{char.ToLower(type[0])}{loop}LoopEventReference", new FMODUnity.EventReference { Path = $"event:/Customers/{type}/{cue}" });
            skin.gameObject.AddComponent<NHAvatar>();
            skin.headRig = skin.gameObject.AddComponent<Rig>();
            skin.lookAtTarget = Child<Transform>(skin.transform, "LookAt");
            skin.inHandItemsContainer = Child<Transform>(skin.transform, "InHand");
            foreach (var held in new[] { "Mug", "Fork", "Spoon" }) Child<Transform>(skin.inHandItemsContainer, held).gameObject.SetActive(false);
            skins.humanTypes.Add(skin);
        }
        // One avatar item (no art) stands for every skin, hair, brows and eyes choice.
        var item = ScriptableObject.CreateInstance<NHItem>();
        foreach (var list in new[] { "maleSkins", "femaleSkins", "hairsByColors", "facialByColors", "femaleHairsByColors", "femaleBrowsByColors" })
            Set(skins, list, new List<CustomerSkins.CharacterSkins> { new CustomerSkins.CharacterSkins { skinItems = { item } } });
        skins.eyeSkins.Add(item);
        var view = root.GetComponent<CustomerView>();
        foreach (var (popup, bar) in new[] { ("notServedPopup", "servedBadServiceBarImage"), ("orderItemsListPopup", "orderItemsBadServiceBarImage") }) {
            var t = Child<Transform>(root.transform, popup);
            Set(view, popup, t);
            Set(view, bar, Child<SlicedFilledImage>(t, "BadServiceBar"));
        }
        var orderList = root.transform.Find("orderItemsListPopup");
        Set(view, "orderPopupItems", Enumerable.Range(0, 2).Select(i => {
            var line = Child<OrderPopupItem>(orderList, "Order" + i);
            Set(line, "orderItemIcon", Child<UnityEngine.UI.Image>(line.transform, "Icon"));
            Set(line, "orderItemName", Child<TMPro.TextMeshProUGUI>(line.transform, "Name"));
            return line;
        }).ToList());
        return customer;
    }

    /// <summary>The food delivery quest: its controller, with the places where the remote customer waits, and the customer prefab.</summary>
    static FoodDeliveryController FoodDelivery() {
        var controller = Obj<FoodDeliveryController>();
        controller.customerSpawnPointsRoot = Point("FoodDeliveryPoints", Vector3.zero);
        Point("FoodDeliveryPoint", new Vector3(-30, 0, 30)).SetParent(controller.customerSpawnPointsRoot);
        var customer = Engine.NewPrefab("FoodDeliveryCustomer", typeof(NetworkObject), typeof(Interactive), typeof(InteractiveObject), typeof(FoodDeliveryCustomer));
        var io = customer.GetComponent<InteractiveObject>();
        io.type = InteractiveObject.Type.FoodDeliveryCustomer;
        io.manualRegister = true;
        controller.customerPrefab = customer.GetComponent<FoodDeliveryCustomer>();
        return controller;
    }

    static void PlaytestScene() {
        // The data assets, with the references between them that the inspector holds.
        var items = Assets<ItemData>("Items");
        ItemData Item(string name) => items.First(i => i.name == name);
        var recipes = Assets<RecipeData>("Recipes");
        var stew = recipes.First(r => r.name == "Stew");
        stew.itemData = Item("Stew");
        stew.containerItemData = Item("Bowl");
        stew.ingredients.Add(Item("Carrot"), 2);
        Tool(Item("Axe"), Interactive.Layer.Vulnerable);
        Tool(Item("Broom"), Interactive.Layer.Useable | Interactive.Layer.Mess);
        Tool(Item("Hammer"), Interactive.Layer.Breakage);
        var itemHub = ScriptableObject.CreateInstance<ItemDataHub>();
        itemHub.itemData = items;
        var recipeHub = ScriptableObject.CreateInstance<RecipeDataHub>();
        recipeHub.recipeData = recipes;
        var questHub = ScriptableObject.CreateInstance<QuestDataHub>();
        questHub.questData = Assets<QuestData>("Quests");

        var game = Obj<Game>();
        game.gameEventText = Asset<GameEventText>("GameEventText.json");
        var stats = Obj<GameStatus>().gameStatsConfig = Asset<GameStatsConfig>("GameStatsConfig.json");
        stats.levelItems = new[] { new[] { "Carrot" }, new[] { "Stew" }, new[] { "Stew", "Bowl" }, new[] { "Axe" } }
            .Select(names => new GameStatsConfig.ItemDataArray { itemData = names.Select(Item).ToArray() }).ToArray();
        var dayNight = Obj<DayNight>();
        var sun = Child<Light>(dayNight.transform, "Sun");
        Set(dayNight, "sunLight", sun);
        // The moon turns with the sun, on its far side.
        var moon = Child<Light>(sun.transform, "Moon");
        moon.transform.localRotation = Quaternion.Euler(180, 0, 0);
        Set(dayNight, "moonLight", moon);
        Set(dayNight, "globalVolume", Volume(dayNight.transform, "GlobalVolume"));
        Set(dayNight, "darkForestVolume", Volume(dayNight.transform, "DarkForestVolume"));
        var quests = Obj<QuestManager>();
        quests.questDataHub = questHub;
        quests.genericQuestControllers = new[] { FoodDelivery().gameObject };
        Obj<InteractiveManager>();
        var itemManager = Obj<ItemManager>();
        itemManager.itemDataHub = itemHub;
        itemManager.reviveItemData = Item("ReviveKit");
        Obj<RecipeManager>().recipeDataHub = recipeHub;
        Set(Obj<SoundManager>(), "_hub", SoundHub());
        Set(Obj<JukeboxManager>(), "_jukeboxData", Asset<JukeboxData>("Jukebox.json"));
        Set(Obj<FurnitureManager>(), "furniturePlacesRoot", new GameObject("FurniturePlaces").transform);
        Obj<GameCommands>();

        // The players' inventory container per player index, the voice chat.
        Obj<ContainerManager>().playerContainers = Enumerable.Range(0, 4).Select(i => {
            var container = Obj<ContainerNet>();
            container.initSize = new Vector2Int(10, 1);
            Set(container, "_manualRegister", true);
            return container;
        }).ToArray();
        Obj<TextChat>();
        // The popup that tells the player of an item put in the inventory.
        var pickedUp = Engine.NewPrefab("PickedUpItem", typeof(RectTransform), typeof(PickupedItemUI)).GetComponent<PickupedItemUI>();
        Set(pickedUp, "rectTransform", pickedUp.transform);
        Set(pickedUp, "itemText", Child<TMPro.TextMeshProUGUI>(pickedUp.transform, "Text"));
        Set(pickedUp, "itemIcon", Child<UnityEngine.UI.Image>(pickedUp.transform, "Icon"));
        Set(Obj<NewItemsPanel>(), "newItemPrefab", pickedUp);
        Obj<Dissonance.DissonanceComms>().gameObject.AddComponent<Dissonance.VoiceBroadcastTrigger>();
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(200, 1, 200);
        ground.center = new Vector3(0, -0.5f, 0);
        // The creatures spawned on the ground (their prefabs: QuestsScene).
        var spawns = Obj<SpawnManager>();
        Set(spawns, "groundLM", (LayerMask)(1 << ground.gameObject.layer));

        // Items dropped in the world.
        var collectible = Engine.NewPrefab("Collectible", typeof(NetworkObject), typeof(Rigidbody), typeof(BoxCollider), typeof(Interactive), typeof(CollectibleNet));
        collectible.layer = LayerMask.NameToLayer("Interactive");
        collectible.GetComponent<CollectibleNet>().interactive = collectible.GetComponent<Interactive>();
        Obj<CollectibleManager>().defaultCollPrefab = collectible.GetComponent<CollectibleNet>();
        // A pickup of gold in the tavern: E adds its money.
        Prop<CollectibleMoney>("CollectibleMoney", new Vector3(-6, 0, 4), new Vector3(0.4f, 0.2f, 0.4f), 0.1f);

        // Customers walk from their spawn points to the tavern's entrance, then to a free seat.
        var customers = Obj<CustomersManager>();
        customers.debugSpawnPoint = Point("CustomerDebugSpawn", new Vector3(0, 0, 30));
        customers.spawnPoints.Add(Point("CustomerSpawn", new Vector3(10, 0, 30)));
        Set(customers, "tavernEnter", Point("TavernEnter", new Vector3(0, 0, 10)));
        Set(customers, "customerPrefab", CustomerPrefab());
        Obj<FeedPlacesManager>();

        // The enemies' raid on the tavern.
        var enemyRaid = Obj<TavernEnemyRaidEvent>();
        Set(enemyRaid, "walkToTarget", Point("EnemyRaidTarget", new Vector3(0, 0, 5)));
        Set(enemyRaid, "spawnPoints", new List<Transform> { Point("EnemyRaidSpawn", new Vector3(0, 0, 40)) });
        Set(enemyRaid, "enemyTypes", new List<Spawnable.Type> { Spawnable.Type.Boar });

        HudScene(game, Item, questHub.questData.First(q => q.id == 2));
        WorldScene(Item, stew);
        DevicesScene(items, recipes);
        MenusInGame();
        MiscScene(Item);
        EconomyScene(items, Item, stew);
        QuestsScene(Item, questHub.questData, quests, spawns);

        // The players: a prefab (both bodies) and spawn points. PlayerManager's Start spawns the local player, so it
        // comes last: the Starts that wait for that spawn have run before it.
        var players = Obj<PlayerManager>();
        players.playerMalePrefab = players.playerFemalePrefab = PlayerPrefab(Asset<EffectResists>("EffectResists.json"));
        players.playerSpawnPos = Enumerable.Range(0, 4).Select(i => Point($"PlayerSpawn{i}", new Vector3(i, 0, 0))).ToArray();
    }
}

// The game scene's HUD and the player's supports: the pause menu's object carrying PlayerUI (its panels per player
// state, the hotbar, the interaction prompt, hp, money, effects), the death screen, health, hit direction,
// notifications, the level popup, the game event log; the post-processing volume, music, item use, the tavern's
// areas. Wired as the inspector would wire them; PlayerUI is off until GameMenu turns it on at the player's spawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Items.UsableInventoryItem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static partial class Scenes {
    static void HudScene(Game game, Func<string, ItemData> item, QuestData levelUpQuest) {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var volume = Obj<Volume>();
        volume.profile.Add<Bloom>();
        volume.profile.Add<DepthOfField>();
        volume.profile.Add<ColorAdjustments>();
        volume.profile.Add<ChromaticAberration>();
        volume.profile.Add<LensDistortion>();
        volume.gameObject.AddComponent<GlobalVolumeSettings>();
        var music = Obj<GameMusic>();
        foreach (var (track, seconds) in new[] { ("_dayMusic", 150f), ("_nightMusic", 150f), ("_battleMusic", 90f), ("_caveMusic", 120f) }) {
            Set(music, track, new FMODUnity.EventReference { Path = "event:/Music/" + track.Substring(1) });
            FMODUnity.RuntimeManager.eventLengths["event:/Music/" + track.Substring(1)] = seconds;
        }

        // Eating from the bag: a dish restores health and speeds its eater up. The second level opens a quest.
        Obj<InventoryItemUseManager>().food.Add(new UsableInventoryItem {
            itemData = item("Stew"),
            instantEffects = { new InstantEffect { effectType = EffectsController.EffectType.HealthRestore, effectProperties = { new EffectProperty { value = 30 } } } },
            continuousEffects = { new ContinuousEffect { effectType = EffectsController.EffectType.Speed, duration = 20, effectProperties = { new EffectProperty { value = 50 } } } }
        });
        Set(game, "_levelUpQuestDatas", new[] { null, levelUpQuest });

        // The tavern's hall opens at level 1: its wall sinks. The mess manager, there before the areas open, learns of the area.
        var mess = Obj<MessManager>();
        var areas = Obj<TavernAreaManager>();
        var wall = new GameObject("HallWall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0, 1, 14);
        wall.size = new Vector3(6, 2, 0.2f);
        areas.unlockableAreas.Add(new TavernAreaManager.UnlockableArea { name = "Hall", messArea = 1, unlockLevel = 1, areaWalls = { wall.transform } });
        mess.tavernAreaManager = areas;
        mess.activeWebs = new List<ushort>();
        mess.activeJunk = new List<MessManager.SavedGO>();
        mess.activeDestructibles = new List<MessManager.SavedGO>();
        mess.junkPrefabs = new Mess[0];
        mess.destructiblePrefabs = new GameObject[0];

        Hud();
    }

    /// <summary>The HUD: GameMenu and PlayerUI on one object, their pages and panels as its children.</summary>
    static void Hud() {
        var hud = Child<RectTransform>(new GameObject("HUD", typeof(RectTransform), typeof(Canvas)).transform, "GameMenu");
        var ui = hud.gameObject.AddComponent<PlayerUI>();
        ui.enabled = false;
        var menu = hud.gameObject.AddComponent<GameMenu>();

        // The pause menu's pages: home, the settings, the players, the exit's confirmation.
        var game = Panel(hud, "Game", true);
        var home = Panel(hud, "MenuHome");
        var settings = Panel(hud, "MenuSettings");
        var players = Panel(hud, "MenuPlayers");
        var confirm = Panel(hud, "MenuConfirmExit");
        Set(menu, "uiGame", game.gameObject);
        Set(menu, "uiMenuHome", home.gameObject);
        Set(menu, "uiMenuSettings", settings.gameObject);
        Set(menu, "uiMenuPlayers", players.gameObject);
        Set(menu, "uiMenuConfirmExit", confirm.gameObject);
        Set(menu, "appSettingsMenu", SettingsMenu(settings));
        var save = Btn(home, "Save", menu.SaveGame);
        Set(menu, "saveButton", save);
        Set(menu, "saveGameButtonText", Label(save));
        Set(menu, "_gmSelectables", new List<Selectable> { Btn(home, "Resume", menu.ShowGame), save, Btn(home, "Settings", menu.ShowMenuSettings),
            Btn(home, "Players", menu.ShowMenuPlayers), Btn(home, "Exit", menu.ShowMenuConfirmExit) });
        var lobby = Btn(home, "LobbyCode", menu.CopyLobbyCode);
        lobby.gameObject.SetActive(false);
        Set(menu, "_lobbyCodeButton", lobby);
        Set(menu, "_lobbyCodeTMP", Label(lobby));
        Btn(confirm, "ConfirmExit", menu.Exit);
        Btn(confirm, "Back", menu.ShowMenuHome);
        Set(menu, "keyIcons", ScriptableObject.CreateInstance<KeyIcons>());
        menu.activateOnLocalPlayerSpawn = new GameObject[0];

        // The hotbar, the hand's item name, money and hp, the interaction prompt, the item tooltip, the effects' icons.
        var cell = CellPrefab();
        Set(ui, "invNums", Grid(game, "Hotbar", cell));
        Set(ui, "selectedRT", Child<RectTransform>(game, "Selected"));
        Set(ui, "selectedItemNameText", Child<TextMeshProUGUI>(game, "HandItemName"));
        Set(ui, "moneyText", Child<TextMeshProUGUI>(game, "Money"));
        Set(ui, "hpText", Child<TextMeshProUGUI>(game, "Hp"));
        var prompt = Panel(game, "Interaction");
        Set(ui, "interactiveDescrRoot", prompt);
        foreach (var text in new[] { "Title", "Press", "Hold", "Remove" }) Set(ui, $"interactive{text}Text", Child<TextMeshProUGUI>(prompt, text));
        Set(ui, "holdProgressBar", Child<Image>(prompt, "HoldProgress"));
        var tooltip = Panel(hud, "ItemTooltip");
        Set(ui, "itemDescrRT", tooltip);
        Set(ui, "itemDescrPriceRT", Child<RectTransform>(tooltip, "Price"));
        Set(ui, "itemDescrActionRT", Child<RectTransform>(tooltip, "Action"));
        foreach (var text in new[] { "Name", "Price", "", "Action" }) Set(ui, $"itemDescr{text}Text", Child<TextMeshProUGUI>(tooltip, text + "Text"));
        Set(ui, "listElement", ListElementPrefab());
        Set(ui, "hintsKM", new GameObject[0]);
        Set(ui, "hintsGP", new GameObject[0]);
        Set(ui, "effectsUI", Enum.GetValues(typeof(EffectsController.EffectType)).Cast<EffectsController.EffectType>().Select(type => {
            var icon = Child<EffectIconUI>(game, "Effect" + type);
            icon.gameObject.SetActive(false);
            Set(icon, "<Type>k__BackingField", type);
            Set(icon, "timeText", Child<TextMeshProUGUI>(icon.transform, "Time"));
            return new EffectUI { effectIcon = icon };
        }).ToList());
        var blur = Child<Volume>(hud, "Blur");
        blur.profile.Add<DepthOfField>();
        Set(ui, "globalVolume", blur);
        Set(ui, "blackoutSubstrate", Panel(hud, "Blackout").gameObject);
        Set(ui, "_newSignInfo", Panel(game, "NewInfo").gameObject);
        Set(ui, "_iconSoundOn", Panel(game, "SoundOn").gameObject);
        Set(ui, "_iconSoundOff", Panel(game, "SoundOff").gameObject);
        Set(ui, "_furnitureToolTipsRT", Panel(game, "FurnitureTips").gameObject);

        // The panels each player state opens: the info screen's four tabs, the death screen.
        var info = InfoScreen(hud, cell, ui);
        var states = hudStates = new PlayerUI.PlayerStateUI();
        hudRoot = hud;
        hudCell = cell;
        foreach (var state in new[] { PlayerInventory.State.Inventory, PlayerInventory.State.Recipes, PlayerInventory.State.Quests, PlayerInventory.State.Status })
            states.Add((int)state, info);
        states.Add((int)PlayerInventory.State.Dead, DeathScreen(hud));
        Set(ui, "playerStateUI", states);

        HealthAndHits(game);
        Notifications(game);
        LevelPopup(game);
        Child<TextMeshProUGUI>(Child<GameEventLogUI>(game, "EventLog").transform, "Text");
    }

    /// <summary>The info screen (Tab, F1, F2, F3): a tab each for the bag, the recipes, the quests and the tavern's status.</summary>
    static RectTransform InfoScreen(Transform hud, ContainerItemUI cell, PlayerUI ui) {
        var screen = Panel(hud, "InfoScreen");
        var info = screen.gameObject.AddComponent<InfoUI>();
        ui.InfoUI = info;
        var panels = Tabs(info, screen, typeof(InfoUI.State));
        Set(info, "invBP", Grid(panels[0], "Bag", cell));
        info.newSignRecipes = Panel(screen.Find("Recipes"), "New").gameObject;
        info.newSignQuests = Panel(screen.Find("Quests"), "New").gameObject;
        Set(info, "_gpHint", Panel(screen, "GamepadHint").gameObject);
        ui.RecipeAdvUI = panels[1].gameObject.AddComponent<RecipeAdvUI>();
        ui.QuestUI = panels[2].gameObject.AddComponent<QuestUI>();

        var status = panels[3].gameObject.AddComponent<StatusUI>();
        foreach (var text in new[] { "time", "level", "exp", "reputation", "cleanliness", "serviceSpeed", "varietyOfDishes" })
            Set(status, text + "Text", Child<TextMeshProUGUI>(status.transform, text));
        Set(status, "reputationImage", Child<Image>(status.transform, "ReputationBar"));
        Set(status, "expImage", Child<Image>(status.transform, "ExpBar"));
        return screen;
    }

    /// <summary>The death screen: respawn after its wait (for a tenth of the money), or revive with the revive item.</summary>
    static RectTransform DeathScreen(Transform hud) {
        var screen = Panel(hud, "DeadScreen");
        var dead = screen.gameObject.AddComponent<DeadUI>();
        var respawn = Btn(screen, "Respawn", dead.Respawn);
        Set(dead, "respawnButton", respawn);
        Set(dead, "buttonText", Label(respawn));
        Set(dead, "reviveButton", Btn(screen, "Revive", dead.Revive));
        Set(dead, "timerFillImage", Child<Image>(screen, "Timer"));
        var hint = Panel(screen, "GamepadRespawn");
        Set(dead, "gpButtonImage", hint.gameObject.AddComponent<Image>());
        Set(dead, "gpButtonText", Child<TextMeshProUGUI>(hint, "Text"));
        Set(dead, "reviveGamepadHint", Panel(screen, "GamepadRevive").gameObject);
        return screen;
    }

    /// <summary>The heart with its damage numbers, and the marks that tell where a hit came from.</summary>
    static void HealthAndHits(Transform game) {
        var health = Child<HealthUI>(game, "Health");
        Set(health, "heartTransform", Child<Image>(health.transform, "Heart").transform);
        Set(health, "damagePopupsContainer", Child<RectTransform>(health.transform, "Popups"));
        var popup = Engine.NewPrefab("DamagePopup", typeof(RectTransform), typeof(HealthDamagePopup)).GetComponent<HealthDamagePopup>();
        Set(popup, "rectTransform", popup.transform);
        Set(popup, "valueText", Child<TextMeshProUGUI>(popup.transform, "Value"));
        Set(health, "damagePopupPrefab", popup);

        var mark = Engine.NewPrefab("HitMark", typeof(RectTransform), typeof(Image), typeof(GetHitDirElement)).GetComponent<GetHitDirElement>();
        mark.gameObject.SetActive(false);
        Set(mark, "image", mark.GetComponent<Image>());
        var dir = Child<GetHitDir>(game, "HitDirection");
        Set(dir, "prefab", mark);
        Set(dir, "bloodBG", Child<Image>(game, "Blood"));
    }

    /// <summary>The popups that tell of a change in cleanliness, exp and reputation.</summary>
    static void Notifications(Transform game) {
        var manager = Child<NotificationsManager>(game, "Notifications");
        foreach (var kind in new[] { "cleanliness", "experience", "reputation" }) {
            var n = Child<StatusNotification>(manager.transform, kind);
            n.gameObject.SetActive(false);
            Set(n, "valueText", Child<TextMeshProUGUI>(n.transform, "Value"));
            var animator = n.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = Controller("Notification");
            Set(n, "animator", animator);
            Set(n, "fillBar", Child<Image>(n.transform, "Bar"));
            Set(manager, kind + "Notification", n);
        }
        Set(manager, "expNotificationWaitTime", 10f);
    }

    /// <summary>The popup that shows the items a new level opens.</summary>
    static void LevelPopup(Transform game) {
        var level = Child<TavernLevelPopup>(game, "LevelPopup");
        level.gameObject.AddComponent<Animator>();
        var container = Panel(level.transform, "Items");
        var slots = Enumerable.Range(0, 5).Select(i => Child<RectTransform>(container, "Slot" + i)).ToArray();
        Set(level, "popupNames", slots.Select(s => Child<TextMeshProUGUI>(s, "Name")).ToArray());
        Set(level, "popupImages", slots.Select(s => Child<Image>(s, "Icon")).ToArray());
        Set(level, "container", container.transform);
        Set(level, "leftWing", Child<RectTransform>(container, "LeftWing"));
        Set(level, "rightWing", Child<RectTransform>(container, "RightWing"));
    }

    // ---- for the areas' panels, built after the HUD ----

    static RectTransform hudRoot;
    static PlayerUI.PlayerStateUI hudStates;
    /// <summary>The inventory cell prefab the HUD's grids share.</summary>
    static ContainerItemUI hudCell;

    /// <summary>A HUD panel that a player state opens (a chest, a device, a shop...).</summary>
    public static RectTransform StatePanel(PlayerInventory.State state, string name) {
        var panel = Panel(hudRoot, name);
        hudStates.Add((int)state, panel);
        return panel;
    }

    // ---- prefabs and widgets the panels share ----

    /// <summary>An inventory cell: the item's icon, its amount and its wear bar.</summary>
    public static ContainerItemUI CellPrefab() {
        var cell = Engine.NewPrefab("Cell", typeof(RectTransform), typeof(Image), typeof(ContainerItemUI)).GetComponent<ContainerItemUI>();
        // Anchored at its grid's top left corner, from where ContainerUI lays out its cells, 88 apart.
        var rt = (RectTransform)cell.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
        rt.sizeDelta = new Vector2(80, 80);
        Set(cell, "_image", cell.GetComponent<Image>());
        Child<TextMeshProUGUI>(cell.transform, "Amount");
        Set(cell, "_durabilityRT", Child<RectTransform>(Child<RectTransform>(cell.transform, "Durability"), "Bar"));
        Set(cell, "sellHover", Panel(cell.transform, "SellHover").gameObject);
        return cell;
    }

    /// <summary>A grid that shows a container's items in cells.</summary>
    public static ContainerUI Grid(Transform parent, string name, ContainerItemUI cell) {
        var grid = Child<RectTransform>(parent, name).gameObject.AddComponent<ContainerUI>();
        Set(grid, "invItemImg", cell);
        // Its cells go under it even when it is bound before its panel first opens (before its Awake).
        Set(grid, "itemSpawnRoot", grid.transform);
        return grid;
    }

    /// <summary>A row of the panels' lists: its icon, name and property, its marks.</summary>
    public static ListElement ListElementPrefab() {
        var row = Engine.NewPrefab("Row", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ListElement)).GetComponent<ListElement>();
        Set(row, "_backgroundImage", row.GetComponent<Image>());
        foreach (var image in new[] { "_icon", "_lockedIcon", "_checkIcon", "_timerIcon", "_followIcon", "_newIcon" })
            Set(row, image, Child<Image>(row.transform, image.Substring(1)));
        Set(row, "_name", Child<TextMeshProUGUI>(row.transform, "Name"));
        Set(row, "_property", Child<TextMeshProUGUI>(row.transform, "Property"));
        Set(row, "selectedGO", Panel(row.transform, "Selected").gameObject);
        return row;
    }
}

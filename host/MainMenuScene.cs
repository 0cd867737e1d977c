// The "MainMenu" scene: MainMenu and the UI objects it and its panels dereference, wired as the
// inspector would wire them.
using System;
using System.Collections.Generic;
using System.Linq;
using NHance.Assets.Scripts;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.Scripts.Items;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using State = MainMenu.State;

public static partial class Scenes {
    /// <summary>
    /// The order matters only where a later call reads an earlier object: the event system and
    /// camera come first, then MainMenu with one screen per State, then each screen's controls
    /// together with the script fields that name them, and last a log that runs on the first
    /// update.
    /// </summary>
    static void MainMenuScene() {
        var es = new GameObject("EventSystem");
        es.AddComponent<EventSystem>();
        es.AddComponent<Gamepad>();
        // The "MainCamera" tag is what lets Unity's Camera.main return this camera.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();

        var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
        var screens = new MainMenu.MainMenuStateUI();
        // Each State gets a panel named after it, inactive by default, so At below finds a screen
        // for every state; for example, State.Home's panel is the child "Home" of MainMenu.
        foreach (State s in Enum.GetValues(typeof(State))) screens.Add(s, Panel(menu.transform, s.ToString()));
        Set(menu, "stateScreens", screens);
        Transform At(State s) => screens[s];
        // Go turns a state into a click listener that passes the state's int value to SetState, so
        // Back, LoadGame and similar buttons move between screens through the menu's own code.
        UnityAction Go(State s) => () => menu.SetState((int)s);

        // Home: the main list, New Game's name field beside its button.
        var home = At(State.Home);
        // Each change to GameName's text calls OnValidateSaveName; NewGame starts
        // non-interactable, so Hands' Clickables leaves it out until it is made interactable
        // again.
        var name = Field(home, "GameName", menu.OnValidateSaveName);
        var newGame = Btn(home, "NewGame", menu.NewGame);
        newGame.interactable = false; // until the name is checked
        var loadGame = Btn(home, "LoadGame", Go(State.LoadGame));
        var joinGame = Btn(home, "JoinGame", menu.JoinGame);
        var avatar = Btn(home, "Avatar", Go(State.Avatar));
        // The list holds the home screen's selectables in on-screen order. HostOptions, Settings
        // and Exit are built inline because nothing else keeps a reference to them.
        var mm = new List<Selectable> { newGame, Btn(home, "HostOptions", Go(State.NewGame)), loadGame, joinGame, avatar,
            Btn(home, "Settings", Go(State.Settings)), Btn(home, "Exit", menu.Exit) };
        Set(menu, "newGameNameText", name);
        // SetButton fills three fields from one button; here they are newGameButton,
        // newGameButtonImg and newGameButtonText.
        SetButton(menu, "newGame", newGame);
        SetButton(menu, "loadGame", loadGame);
        Set(menu, "joinGameButton", joinGame);
        Set(menu, "_mmSelectables", mm);
        // The "!" mark is an active child of the Avatar button, and MainMenu receives its
        // GameObject rather than its RectTransform.
        Set(menu, "_avatarExclMark", Panel(avatar.transform, "!", true).gameObject);

        // New Game's host options.
        var hostOptions = At(State.NewGame);
        // This FriendsOnly toggle has no listener, so MainMenu learns its state only by reading
        // the field.
        Set(menu, "friendsOnlyNew", Tog(hostOptions, "FriendsOnly"));
        var forbid = Tog(hostOptions, "ForbidClientsRemoveFurniture", menu.ForbidClientsRemoveFurniture);
        Set(menu, "forbidClientsRemoveFurnitureToggle", forbid);
        Btn(hostOptions, "Back", Go(State.Home));

        // Load Game: the saved games' list (LoadGameUI), its delete dialog and backups panel.
        var load = At(State.LoadGame).gameObject.AddComponent<LoadGameUI>();
        // The saved-game row is a prefab carrying a Button and a SavedGameElement. Its selectable
        // field points at that same Button, and its tmpro field points at a "Text" child, so every
        // row made from it has a label to show.
        var prefab = Engine.NewPrefab("SavedGameElement", typeof(Button), typeof(SavedGameElement));
        var element = prefab.GetComponent<SavedGameElement>();
        element.selectable = prefab.GetComponent<Button>();
        Set(element, "tmpro", Child<TextMeshProUGUI>(prefab.transform, "Text"));
        // SavedGames is built active so rows placed in it can be seen, while ConfirmDelete below
        // starts hidden.
        var savedGames = Panel(load.transform, "SavedGames", true);
        var friendsOnlyLoad = Tog(load.transform, "FriendsOnly");
        var loadButton = Btn(load.transform, "Load", load.LoadGame);
        var deleteButton = Btn(load.transform, "Delete", load.ShowConfirmDelete);
        var backupsButton = Btn(load.transform, "Backups", load.ShowLoadBackup);
        var confirmDelete = Panel(load.transform, "ConfirmDelete");
        Btn(confirmDelete, "Confirm", load.DeleteSelectedGameSave);
        Btn(confirmDelete, "Cancel", load.HideConfirmDelete);
        Btn(load.transform, "Back", Go(State.Home));
        // MainMenu and LoadGameUI receive the same list root, row prefab and FriendsOnly toggle,
        // so rows either script makes land under the one SavedGames panel.
        foreach (var target in new Component[] { menu, load }) {
            Set(target, "savedGamesRoot", savedGames);
            Set(target, "savedGameElementPrefab", element);
            Set(target, "friendsOnlyLoad", friendsOnlyLoad);
        }
        // These fill loadGameButton, deleteGameButton and backupsButton on LoadGameUI, each with
        // its Img and Text partner.
        SetButton(load, "loadGame", loadButton);
        SetButton(load, "deleteGame", deleteButton);
        SetButton(load, "backups", backupsButton);
        Set(load, "confirmDeleteUI", confirmDelete.gameObject);
        Set(load, "confirmDeleteText", Child<TextMeshProUGUI>(confirmDelete, "Text"));
        // The backups panel is built inside the Load Game screen and reuses the same row prefab;
        // LoadGameUI keeps only its GameObject.
        Set(load, "loadBackupUI", LoadBackupPanel(load, menu, element).gameObject);
        // This toggle calls the same MainMenu handler as the host options'
        // ForbidClientsRemoveFurniture toggle.
        Set(load, "forbidClientsRemoveFurnitureToggle", Tog(load.transform, "ForbidClientsRemoveFurniture", menu.ForbidClientsRemoveFurniture));

        // Joining: by address (Uip), a Steam lobby (its list and friends-only filter), a Relay lobby; the error and loading texts.
        var hostIP = Field(At(State.JoinIP), "HostIP");
        Set(menu, "hostIP", hostIP);
        Btn(At(State.JoinIP), "Join", menu.JoinIP);
        // One toggle serves both MainMenu's friendsOnlyJoin and JoinSteamUI's field of the same
        // name, because JoinSteamPanel receives it.
        var friendsOnlyJoin = Tog(At(State.JoinGame), "FriendsOnly");
        Set(menu, "friendsOnlyJoin", friendsOnlyJoin);
        JoinSteamPanel(At(State.JoinGame), friendsOnlyJoin);
        JoinRelayPanel(At(State.JoinRelay));
        // Five screens get a Back button to Home; Loading gets none, so it has nothing to click.
        foreach (var s in new[] { State.JoinIP, State.JoinGame, State.JoinRelay, State.Error, State.SteamError })
            Btn(At(s), "Back", Go(State.Home));
        Set(menu, "errorText", Child<TextMeshProUGUI>(At(State.Error), "Error"));
        Set(menu, "loadText", Child<TextMeshProUGUI>(At(State.Loading), "Loading"));
        // Version is a direct child of MainMenu rather than of a state panel, so it stays visible
        // whichever screen is shown.
        var version = Child<TextMeshProUGUI>(menu.transform, "Version");
        Set(menu, "versionText", version);
        // JoinIP is the only state with an entry here, and it maps to the HostIP field.
        var selectables = new MainMenu.StateSelectable();
        selectables.Add(State.JoinIP, hostIP);
        Set(menu, "stateSelectable", selectables);

        // These two are public fields and are assigned directly, without Set.
        menu.appSettingsMenu = SettingsMenu(At(State.Settings));
        menu.avatarUI = AvatarPanel(At(State.Avatar));

        // What the player sees once the menu has started: its version and the suggested game name.
        Action shown = null;
        // The handler first unsubscribes itself, so it runs on one update only. It is declared as
        // null first so the lambda can refer to itself.
        shown = () => {
            Engine.onUpdate -= shown;
            // The version and game name are read at that first update, not while the scene is
            // being built.
            Debug.Log($"[host] main menu shows \"{version.text}\", game name \"{name.text}\"");
        };
        Engine.onUpdate += shown;
    }

    /// <summary>The backups' panel of the Load Game screen: a save's backups, listed as its saves are, with their own host
    /// options and a LoadBackup button (its Load would clash with the screen's).</summary>
    static LoadBackupUI LoadBackupPanel(LoadGameUI load, MainMenu menu, SavedGameElement element) {
        // The LoadBackup panel is an inactive child of the Load Game screen; the Backups list
        // inside it is active.
        var ui = Panel(load.transform, "LoadBackup").gameObject.AddComponent<LoadBackupUI>();
        Set(ui, "savedGamesRoot", Panel(ui.transform, "Backups", true));
        Set(ui, "savedGameElementPrefab", element);
        Set(ui, "friendsOnlyLoad", Tog(ui.transform, "FriendsOnly"));
        Set(ui, "forbidClientsRemoveFurnitureToggle", Tog(ui.transform, "ForbidClientsRemoveFurniture", menu.ForbidClientsRemoveFurniture));
        SetButton(ui, "loadGame", Btn(ui.transform, "LoadBackup", ui.LoadGame));
        // Back calls load.HideLoadBackup instead of changing state, because this panel sits inside
        // the Load Game screen rather than being a state of its own.
        Btn(ui.transform, "Back", load.HideLoadBackup);
        return ui;
    }

    /// <summary>The Steam lobbies' list on the Join Game screen: rows of lobbies, Refresh and JoinLobby.</summary>
    static void JoinSteamPanel(Transform t, Toggle friendsOnly) {
        // JoinSteamUI is added to the Join Game screen itself, so t is both that screen and the
        // parent of its controls.
        var ui = t.gameObject.AddComponent<JoinSteamUI>();
        Set(ui, "friendsOnlyJoin", friendsOnly);
        // NoLobbies starts hidden, while the Lobbies container starts active.
        Set(ui, "_lobbyListEmpty", Panel(t, "NoLobbies").gameObject);
        Set(ui, "_hostListContainer", Panel(t, "Lobbies", true).gameObject);
        var row = LobbyRow<SteamLobbyListElement>("SteamLobby");
        // Each Steam row has an inactive "Loading" child that the row script gets as loadingGO.
        Set(row, "loadingGO", Panel(row.transform, "Loading").gameObject);
        Set(ui, "_lobbyListElementPrefab", row);
        Set(ui, "_lobbyRefresh", Btn(t, "Refresh", ui.Refresh));
        // This fills _lobbyJoinButton, _lobbyJoinButtonImg and _lobbyJoinButtonText.
        SetButton(ui, "_lobbyJoin", Btn(t, "JoinLobby", ui.JoinSelectedLobby));
    }

    /// <summary>The Relay join screen: a lobby code's field and JoinByCode, the list of lobbies with Refresh and JoinSelected,
    /// and the two tabs (Code, List).</summary>
    static void JoinRelayPanel(Transform t) {
        var ui = t.gameObject.AddComponent<JoinRelayUI>();
        // The two tab buttons call OnTab with 0 and 1 directly, without going through the Tabs
        // helper.
        Btn(t, "Code", () => ui.OnTab(0));
        Btn(t, "List", () => ui.OnTab(1));
        // The listener ignores the typed string and only calls OnLobbyCodeValidate on each change.
        Set(ui, "_lobbyCodeTMP", Field(t, "LobbyCode", _ => ui.OnLobbyCodeValidate()));
        var byCode = Btn(t, "JoinByCode", ui.JoinByCode);
        byCode.interactable = false; // until a code is typed
        SetButton(ui, "_joinByCode", byCode);
        Set(ui, "_lobbyListEmpty", Panel(t, "NoLobbies").gameObject);
        Set(ui, "_hostListContainer", Panel(t, "Lobbies", true).gameObject);
        Set(ui, "_unityLobbyListElementPrefab", LobbyRow<UnityLobbyListElement>("UnityLobby"));
        Set(ui, "_lobbyRefresh", Btn(t, "Refresh", ui.Refresh));
        var selected = Btn(t, "JoinSelected", ui.JoinSelectedLobby);
        selected.interactable = false; // until a lobby is listed
        SetButton(ui, "_joinSelected", selected);
    }

    /// <summary>A lobby list's row prefab: a button with the row's script, the lobby's name, its players and a selection mark.</summary>
    static T LobbyRow<T>(string name) where T : Component {
        // Both lobby row types get the same field names, _nameText, _propText and selectedGO, set
        // on whichever script T is.
        var prefab = Engine.NewPrefab(name, typeof(Button), typeof(T));
        var row = prefab.GetComponent<T>();
        Set(row, "_nameText", Child<TextMeshProUGUI>(prefab.transform, "Name"));
        Set(row, "_propText", Child<TextMeshProUGUI>(prefab.transform, "Players"));
        Set(row, "selectedGO", Panel(prefab.transform, "Selected").gameObject);
        return row;
    }

    /// <summary>The settings menu on its state screen: five tabs of controls wired to their handlers.</summary>
    static AppSettingsMenu SettingsMenu(Transform t) {
        var m = t.gameObject.AddComponent<AppSettingsMenu>();
        // Tabs makes one panel per member of AppSettingsMenu.State in enum order, and the code
        // below indexes them as game, video, sound, input and keybinds. With fewer than five
        // members, panels[4] throws IndexOutOfRangeException.
        var panels = Tabs(m, t, typeof(AppSettingsMenu.State), i => m.SetState(i));
        Set(m, "applyButton", Btn(t, "Apply", m.ApplySettings));
        Set(m, "resetButton", Btn(t, "Reset", m.Reset));
        Btn(t, "Back", m.Close);
        // MenuSwitcher is added to the settings screen's own object.
        Set(m, "_menuSwitcher", t.gameObject.AddComponent<MenuSwitcher>());

        var game = panels[0];
        // Language and Resolution get no options here, so their lists stay as the component has
        // them.
        Set(m, "langCL", Carousel(game, "Language", m.OnLangDD));
        Set(m, "autosaveToggle", Tog(game, "Autosave", m.OnAutosaveToggle));
        Set(m, "autosaveSlider", Slide(game, "AutosavePeriod", 1, 30, m.OnAutosaveSlider));
        Set(m, "dishwasherAssistToggle", Tog(game, "DishwasherAssist", m.OnDishwasherAssistToggle));

        var video = panels[1];
        Set(m, "scrResCL", Carousel(video, "Resolution", m.OnScrResDD));
        Set(m, "scrModeCL", Carousel(video, "ScreenMode", m.OnScrModeDD, "Exclusive", "FullScreenWindow", "Windowed"));
        Set(m, "qualityCL", Carousel(video, "Quality", m.OnQualityDD, "Low", "Medium", "High"));
        // Each entry of fpsLimitArray becomes an option: 0 reads "Unlimited" and any other value
        // its number, so {0, 60} would give "Unlimited" and "60".
        Set(m, "fpsLimitCL", Carousel(video, "FpsLimit", m.OnFpsLimitDD,
            AppSettingsMenu.fpsLimitArray.Select(f => f == 0 ? "Unlimited" : f.ToString()).ToArray()));
        // The video test panel is an inactive child of the video tab, holding a "Progress" image
        // and its Confirm and Cancel buttons.
        var test = Panel(video, "VideoTest");
        Set(m, "videoTestPanel", test);
        Set(m, "videoTestProgress", Child<Image>(test, "Progress"));
        Btn(test, "Confirm", m.VideoTestConfirm);
        Btn(test, "Cancel", m.VideoTestCancel);
        Set(m, "vsyncToggle", Tog(video, "Vsync", m.OnVsyncToggle));
        Set(m, "bloomToggle", Tog(video, "Bloom", m.OnBloomToggle));
        Set(m, "chromaticAberrationToggle", Tog(video, "ChromaticAberration", m.OnChromaticAberrationToggle));
        Set(m, "depthOfFieldToggle", Tog(video, "DepthOfField", m.OnDOFAberrationToggle));
        Set(m, "fovSlider", Slide(video, "Fov", 60, 110, m.OnFovSlider));
        Set(m, "postExposureSlider", Slide(video, "PostExposure", 0, 2, m.OnPostExposureSlider));

        var sound = panels[2];
        Set(m, "musicVolSlider", Slide(sound, "MusicVolume", 0, 1, m.OnMusicVolSlider));
        Set(m, "soundVolSlider", Slide(sound, "SoundVolume", 0, 1, m.OnSoundVolSlider));
        Set(m, "voiceVolSlider", Slide(sound, "VoiceVolume", 0, 1, m.OnVoiceVolSlider));
        Set(m, "useVoiceChat", Tog(sound, "UseVoiceChat", m.OnUseVoiceChatToggle));
        Set(m, "usePushToTalk", Tog(sound, "UsePushToTalk", m.OnUsePushToTalkToggle));

        var input = panels[3];
        Set(m, "mouseSensitivitySlider", Slide(input, "MouseSensitivity", 1, 20, m.OnMouseSensitivitySlider));
        Set(m, "invertYToggle", Tog(input, "InvertY", m.OnInvertY));
        Set(m, "alwaysRunToggle", Tog(input, "AlwaysRun", m.OnAlwaysRun));
        Set(m, "autoSlotItemUseToggle", Tog(input, "AutoSlotItemUse", m.OnAutoSlotItemUse));
        Set(m, "gamepadSensitivitySlider", Slide(input, "GamepadSensitivity", 1, 20, m.OnGamepadSensitivitySlider));
        Set(m, "gamepadDeadzoneSlider", Slide(input, "GamepadDeadzone", 0, 0.5f, m.OnGamepadDeadzoneSlider));
        Set(m, "disableGamepadToggle", Tog(input, "DisableGamepad", m.OnDisableGamepad));

        // Skip(1) leaves out the first AppSettings.Key. Each other key gets a Keybind child of
        // panels[4] named after it, with its key field set and a "Key" text child, and the array
        // follows enum order.
        Set(m, "keybinds", Enum.GetValues(typeof(AppSettings.Key)).Cast<AppSettings.Key>().Skip(1).Select(k => {
            var kb = Child<Keybind>(panels[4], k.ToString());
            kb.key = k;
            Child<TextMeshProUGUI>(kb.transform, "Key");
            return kb;
        }).ToArray());
        // Each panel is paired with its index cast to State. The search includes inactive
        // children, so the controls of a hidden tab are listed too.
        Set(m, "stateSelectables", panels.Select((p, i) => new AppSettingsMenu.SettingsStateSelectables {
            state = (AppSettingsMenu.State)i, selectables = p.GetComponentsInChildren<Selectable>(true) }).ToList());
        return m;
    }

    /// <summary>The avatar panel on its state screen: the two preview avatars, one row per item kind, the name and body toggle.</summary>
    static AvatarUI AvatarPanel(Transform t) {
        var ui = t.gameObject.AddComponent<AvatarUI>();
        var avatars = Panel(t, "Avatars");
        Set(ui, "avatarsRoot", avatars.gameObject);
        // Both avatars are built, but only the male one starts active.
        Set(ui, "maleAvatar", Avatar(avatars, "Male", Gender.HumanMale));
        Set(ui, "femaleAvatar", Avatar(avatars, "Female", Gender.HumanFemale));
        // camMain, camBody and camFace are active panels set on fields of the same names.
        foreach (var n in new[] { "camMain", "camBody", "camFace" }) Set(ui, n, Panel(t, n, true));

        var nameInput = Field(t, "PlayerName");
        var sex = Tog(t, "Female", ui.OnSexToggle);
        Set(ui, "playerNameTextInput", nameInput);
        Set(ui, "_sexToggle", sex);
        // Label returns the first TextMeshProUGUI under the toggle, which is the "Label" child
        // that Tog made.
        Set(ui, "_sexToggleText", Label(sex));
        var selectables = new List<Selectable> { nameInput, sex };
        // One row is made per PlayerAvatar.ItemType, named after the type. Each row has an
        // AvatarItemUI and buttons named after the type with "-" and "+" appended.
        Set(ui, "avatarItemUIs", Enum.GetValues(typeof(PlayerAvatar.ItemType)).Cast<PlayerAvatar.ItemType>().Select(type => {
            var row = Child<Selectable>(t, type.ToString());
            var item = row.gameObject.AddComponent<AvatarItemUI>();
            item.itemType = type;
            Set(item, "nameText", Child<TextMeshProUGUI>(row.transform, "Name"));
            Set(item, "itemIndexText", Child<TextMeshProUGUI>(row.transform, "Index"));
            Set(item, "lessButton", Btn(row.transform, type + "-"));
            Set(item, "moreButton", Btn(row.transform, type + "+"));
            selectables.Add(row);
            return item;
        }).ToArray());
        // The order is the name field, the sex toggle, then the item rows in enum order.
        Set(ui, "_avaSelectables", selectables.ToArray());
        Btn(t, "Random", ui.GenRandom);
        Btn(t, "Apply", ui.Apply);
        Btn(t, "Back", ui.Close);
        return ui;
    }

    /// <summary>A preview avatar: the kit's avatar and, per item kind, the pieces it may wear.</summary>
    static PlayerAvatar Avatar(Transform parent, string name, Gender gender) {
        var a = Child<PlayerAvatar>(parent, name);
        a.gameObject.SetActive(gender == Gender.HumanMale);
        a.avatar = a.gameObject.AddComponent<NHAvatar>();
        a.avatar.Gender = gender;
        a.underwear = ScriptableObject.CreateInstance<NHItem>();
        // nhItems gets one entry per element of itemIds, which must already be non-null because
        // Select throws on null. Each entry holds three new empty NHItem assets.
        a.nhItems = a.itemIds.Select(_ => new PlayerAvatar.NHItemArr {
            nhItemArr = Enumerable.Range(0, 3).Select(i => ScriptableObject.CreateInstance<NHItem>()).ToArray() }).ToArray();
        return a;
    }

    // ---- UI objects: a child of the parent with its component, wired as the inspector wires it ----

    /// <summary>A script's tabs, one per member of its states' enum: a panel each (inactive), a button each (clicking it
    /// calls onTab with the tab's index, where the script doesn't wire its buttons itself), their labels' colours and the
    /// underline under the selected one.</summary>
    static RectTransform[] Tabs(Component script, Transform parent, Type states, Action<int> onTab = null) {
        // For a state named X, the helper makes a panel "XPanel" and a button "X".
        var tabs = Enum.GetNames(states);
        var panels = tabs.Select(n => Panel(parent, n + "Panel")).ToArray();
        // When onTab is null, Btn receives null and adds no listener, leaving the script to wire
        // its buttons.
        var buttons = tabs.Select((n, i) => Btn(parent, n, onTab == null ? null : () => onTab(i))).ToArray();
        Set(script, "statePanels", panels);
        Set(script, "stateButtons", buttons);
        // Label takes each button's "Text" child, which Btn created, so the colours apply to those
        // texts.
        Set(script, "stateButtonTexts", buttons.Select(Label).ToArray());
        Set(script, "buttonFontColor", Color.white);
        Set(script, "buttonSelFontColor", Color.yellow);
        Set(script, "selUnderline", Panel(parent, "Underline", true));
        return panels;
    }

    /// <summary>A screen or panel (inactive unless said otherwise).</summary>
    static RectTransform Panel(Transform parent, string name, bool active = false) {
        var rt = Child<RectTransform>(parent, name);
        rt.gameObject.SetActive(active);
        return rt;
    }

    /// <summary>A button with its image and label.</summary>
    static Button Btn(Transform parent, string name, UnityAction onClick = null) {
        // The label's text is the button's own name, so Hands' Find matches a button either by its
        // object name or by its label.
        var b = Child<Button>(parent, name);
        b.gameObject.AddComponent<Image>();
        Child<TextMeshProUGUI>(b.transform, "Text").text = name;
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// GetComponentInChildren also checks the component's own object, and with true it searches
    /// inactive children too.
    /// </summary>
    static TextMeshProUGUI Label(Component c) => c.GetComponentInChildren<TextMeshProUGUI>(true);

    /// <summary>Sets a script's trio of fields for one button: {name}Button, {name}ButtonImg, {name}ButtonText.</summary>
    static void SetButton(Component target, string name, Button b) {
        Set(target, name + "Button", b);
        Set(target, name + "ButtonImg", b.GetComponent<Image>());
        Set(target, name + "ButtonText", Label(b));
    }

    static Toggle Tog(Transform parent, string name, UnityAction<bool> onValueChanged = null) {
        var t = Child<Toggle>(parent, name);
        // The toggle's "Label" child is created, but its text is never set.
        Child<TextMeshProUGUI>(t.transform, "Label");
        if (onValueChanged != null) t.onValueChanged.AddListener(onValueChanged);
        return t;
    }

    /// <summary>
    /// Unlike Tog and Field, Slide always adds its listener, so a null listener is passed straight
    /// to AddListener.
    /// </summary>
    static Slider Slide(Transform parent, string name, float min, float max, UnityAction<float> onValueChanged) {
        var s = Child<Slider>(parent, name);
        s.minValue = min;
        s.maxValue = max;
        s.onValueChanged.AddListener(onValueChanged);
        return s;
    }

    static TMP_InputField Field(Transform parent, string name, UnityAction<string> onValueChanged = null) {
        var f = Child<TMP_InputField>(parent, name);
        if (onValueChanged != null) f.onValueChanged.AddListener(onValueChanged);
        return f;
    }

    /// <summary>A carousel with its label and its left and right arrow buttons ("Name<", "Name>").</summary>
    static CarouselList Carousel(Transform parent, string name, UnityAction<int> onValueChanged, params string[] options) {
        var c = Child<CarouselList>(parent, name);
        Set(c, "_labelText", Child<TextMeshProUGUI>(c.transform, "Label"));
        // Options are appended in the order given, so an option's index is its position in the
        // arguments.
        c.options.AddRange(options);
        c.onValueChanged.AddListener(onValueChanged);
        // The arrow buttons are named from the carousel's name, such as "Quality<" and "Quality>".
        Btn(c.transform, name + "<", c.OnLeftButton);
        Btn(c.transform, name + ">", c.OnRightButton);
        return c;
    }
}

// The game scene's jukebox, sound and music, text and voice chat, and the tavern's props (bell, candles, teleport
// door, well), wired as the inspector would wire them. The sound lists (Assets/SoundEvents/) hold every cue the
// game names (of the voice cues, those the dialogs name); the jukebox's tracks (Assets/Jukebox.json) carry the
// lengths the banks would know, given to FMOD.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dissonance;
using FMODUnity;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using SurfaceType = SoundManager.SurfaceType;

public static partial class Scenes {
    /// <summary>The layers of the tavern's floor and of the terrain: the ground under the footsteps.</summary>
    const int FloorLayer = 10, TerrainLayer = 11;

    /// <summary>The sound hub: the cue lists of Assets/SoundEvents/, one per kind of cue.</summary>
    public static SoundEventHub SoundHub() {
        var hub = ScriptableObject.CreateInstance<SoundEventHub>();
        hub.soundEventLists = Assets<SoundEventList>("SoundEvents");
        return hub;
    }

    /// <summary>A jukebox track's length, as the banks know it (read from the tracks' asset beside the game's fields).</summary>
    [Serializable]
    class TrackLength {
        public EventReference eventRef;
        public float length;
    }

    [Serializable]
    class TrackLengths {
        public TrackLength[] tracks;
    }

    static void MiscScene(Func<string, ItemData> item) {
        var lengths = JsonUtility.FromJson<TrackLengths>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Jukebox.json")));
        foreach (var track in lengths.tracks) RuntimeManager.eventLengths[track.eventRef.Path] = track.length;
        Jukebox(item("Jukebox"));
        Set(Prop<CollectibleMusic>("MusicDisc", new Vector3(-4, 0, 8), new Vector3(0.4f, 0.1f, 0.4f), 0.9f), "_id", (byte)4);
        JukeboxPanel();

        Grounds();
        var ambience = Obj<GameAmbience>();
        var emitter = ambience.gameObject.AddComponent<StudioEventEmitter>();
        emitter.EventReference = new EventReference { Path = "event:/Ambience/World" };
        Set(ambience, "_ambienceSrc", emitter);

        Chat();
        Voice();

        var bell = Prop<RingBell>("Bell", new Vector3(3, 0, 9.5f), new Vector3(0.4f, 0.5f, 0.4f), 1.6f);
        Set(bell, "metalCore", Child<Transform>(bell.transform, "MetalCore"));
        Child<Animation>(bell.transform, "Swing");
        Candles(new Vector3(-3, 0, 6));
        var door = Prop<TeleportationObject>("TeleportDoor", new Vector3(-7.5f, 0, 2), new Vector3(0.2f, 2, 1.2f), 1);
        door.interactive = door.GetComponent<Interactive>();
        door.teleportationPoint = Point("CellarPoint", new Vector3(-20, 0, 20));
        Well(item("Bucket"), item("WaterBucket"), new Vector3(9, 0, 14));
    }

    /// <summary>An object the player uses with E: its script, the Interactive (press on) and a collider of the size given
    /// at the height given, on layer Interactive; a networked script gets its NetworkObject.</summary>
    static T Prop<T>(string name, Vector3 at, Vector3 size, float height) where T : Component {
        var go = new GameObject(name);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<NetworkObject>();
        go.transform.position = at;
        go.layer = LayerMask.NameToLayer("Interactive");
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0, height, 0);
        box.size = size;
        Set(go.AddComponent<Interactive>(), "_isPressAvailable", true);
        return go.AddComponent<T>();
    }

    /// <summary>The jukebox's prefab, a piece of furniture (Furniture before Jukebox, which reads its id; a new game puts it
    /// on its slot), and its view: the turning record's animator and renderer, a record shown per open track.</summary>
    static void Jukebox(ItemData itemData) {
        var root = Engine.NewPrefab("Jukebox", typeof(NetworkObject), typeof(Interactive), typeof(InteractiveObject), typeof(Furniture));
        InteractiveBox(root, new Vector3(0, 0.75f, 0), new Vector3(1, 1.5f, 0.6f));
        Set(root.GetComponent<Interactive>(), "_isPressAvailable", true);
        root.GetComponent<Interactive>().layer = Interactive.Layer.Furniture;
        root.GetComponent<InteractiveObject>().type = InteractiveObject.Type.Jukebox;
        var furniture = root.GetComponent<Furniture>();
        furniture.itemData = itemData;
        itemData.netPrefab = root;
        Set(furniture, "interactive", furniture.GetComponent<Interactive>());
        var jukebox = furniture.jukebox = furniture.gameObject.AddComponent<Jukebox>();
        var view = jukebox.jukeboxView = furniture.gameObject.AddComponent<JukeboxView>();
        Set(view, "jukebox", jukebox);
        Set(view, "animator", Child<Animator>(furniture.transform, "Turntable"));
        Set(view, "vinylRenderer", Child<MeshRenderer>(furniture.transform, "Record"));
        Set(view, "vinylMaterials", new List<Material> { new Material((Shader)null) { name = "RecordLabel" } });
        var vinyls = new List<GameObject>();
        for (int i = 1; i <= 4; i++) {
            vinyls.Add(Child<Transform>(furniture.transform, "Vinyl" + i).gameObject);
            vinyls[^1].SetActive(false);
        }
        Set(view, "vinyls", vinyls);
    }

    /// <summary>The jukebox's panel: a row per track (its name, a check that puts it in the playlist), the buttons,
    /// loop and sync, the volume (0-100).</summary>
    static void JukeboxPanel() {
        var panel = StatePanel(PlayerInventory.State.Jukebox, "JukeboxPanel");
        var ui = hudRoot.GetComponent<PlayerUI>().jukeboxUI = panel.gameObject.AddComponent<JukeboxUI>();
        Set(ui, "_trackListView", Child<RectTransform>(panel, "Tracks"));
        var row = Engine.NewPrefab("Track", typeof(RectTransform), typeof(Selectable), typeof(MusicTrackElement)).GetComponent<MusicTrackElement>();
        Set(row, "_icon", Child<Image>(row.transform, "Icon"));
        Set(row, "_name", Child<TextMeshProUGUI>(row.transform, "Name"));
        Set(row, "_toggle", Tog(row.transform, "Check"));
        Set(row, "selectedGO", Panel(row.transform, "Selected").gameObject);
        Set(ui, "_trackElementPrefab", row);
        foreach (var button in new[] { "Play", "Stop", "Next", "Previous" }) Set(ui, $"_{button.ToLower()}Button", Btn(panel, button));
        Set(ui, "_loopToggle", Tog(panel, "Loop"));
        Set(ui, "_syncToggle", Tog(panel, "Sync"));
        var volume = Child<Slider>(panel, "JukeboxVolume");
        volume.maxValue = 100;
        Set(ui, "_volumeSlider", volume);
    }

    /// <summary>The ground the footsteps tell: the tavern's wooden floor and, north of it, a terrain of grass with a dirt
    /// road painted along its middle; both flush with the plain ground, on their own layers.</summary>
    static void Grounds() {
        var wood = new PhysicMaterial { name = "Wood" };
        var floor = new GameObject("TavernFloor").AddComponent<BoxCollider>();
        floor.gameObject.layer = FloorLayer;
        floor.center = new Vector3(0, -0.1f, 3);
        floor.size = new Vector3(16, 0.2f, 14);
        floor.sharedMaterial = wood;

        var terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.gameObject.layer = TerrainLayer;
        terrain.transform.position = new Vector3(-30, 0, 10);
        var data = terrain.terrainData = new TerrainData { size = new Vector3(60, 600, 60), alphamapResolution = 16 };
        data.terrainLayers = new[] { new TerrainLayer { name = "Grass" }, new TerrainLayer { name = "Dirt" } };
        var splat = new float[16, 16, 2];
        for (int y = 0; y < 16; y++)
            for (int x = 0; x < 16; x++) splat[y, x, x == 7 || x == 8 ? 1 : 0] = 1f;
        data.SetAlphamaps(0, 0, splat);
        var box = terrain.gameObject.AddComponent<BoxCollider>();
        box.center = new Vector3(30, -0.1f, 30);
        box.size = new Vector3(60, 0.2f, 60);
        terrain.gameObject.AddComponent<TerrainTextureDetector>();

        var sound = UnityEngine.Object.FindObjectOfType<SoundManager>();
        Set(sound, "_groundLM", (LayerMask)(1 << FloorLayer | 1 << TerrainLayer));
        Set(sound, "_terrainLM", (LayerMask)(1 << TerrainLayer));
        Set(sound, "_terrainTexIndexToSurfaceTypes", new[] { SurfaceType.Grass, SurfaceType.Dirt });
        var surfaces = new SoundManager.PhysicsMaterialSurfaceType();
        surfaces.Add(wood, SurfaceType.Wood);
        Set(sound, "_physicsMaterialSurfaceType", surfaces);
    }

    /// <summary>The chat: the recent lines over the game's view, and the panel Return opens: the whole log and the input field.</summary>
    static void Chat() {
        var view = Child<TextChatViewUI>(hudRoot.Find("Game"), "Chat");
        Set(view, "_tmpChatView", Child<TextMeshProUGUI>(view.transform, "RecentLines"));
        var panel = StatePanel(PlayerInventory.State.TextChat, "ChatPanel");
        Set(view, "_tmpEnterChatView", Child<TextMeshProUGUI>(panel, "ChatLog"));
        Set(panel.gameObject.AddComponent<TextChatInputUI>(), "_inputField", Field(panel, "ChatInput"));
    }

    /// <summary>The voice chat's player name; the host tells when the local player's microphone is muted or unmuted.</summary>
    static void Voice() {
        var comms = UnityEngine.Object.FindObjectOfType<DissonanceComms>();
        comms.gameObject.AddComponent<DissonancePlayerName>();
        Action hook = null;
        hook = () => {
            if (PlayerNet.Instance == null) return;
            Engine.onUpdate -= hook;
            PlayerNet.Instance.playerSound.onMute += muted => Debug.Log($"[host] voice muted={muted} deafened={comms.IsDeafened}");
        };
        Engine.onUpdate += hook;
    }

    /// <summary>The tavern's lights (dark until the candle is hit three times): the candle, its flame and click sparks,
    /// the god rays of the dark tavern, the bright lights and the other candles' flames, a reflection probe for each.</summary>
    static void Candles(Vector3 at) {
        var lights = Obj<SwitchLights>();
        var candle = Child<BoxCollider>(lights.transform, "Candle");
        candle.transform.position = at;
        candle.gameObject.layer = LayerMask.NameToLayer("Interactive");
        candle.center = new Vector3(0, 1, 0);
        candle.size = new Vector3(0.3f, 0.4f, 0.3f);
        Set(lights, "candleInteractive", candle.gameObject.AddComponent<Interactive>());
        Set(lights, "candleClickParticle", Child<ParticleSystem>(candle.transform, "ClickSparks"));
        Set(lights, "candleDefaultParticle", Child<ParticleSystem>(candle.transform, "Flame"));
        Set(lights, "godRaysContainer", Child<Transform>(lights.transform, "GodRays").gameObject);
        Set(lights, "brightLightsContainer", new List<GameObject> { Child<Light>(lights.transform, "BrightLights").gameObject });
        Set(lights, "candleParticlesDefault", new List<GameObject> { Child<ParticleSystem>(lights.transform, "CandleFlames").gameObject });
        Set(lights, "candleParticlesBurst", new List<ParticleSystem> { Child<ParticleSystem>(lights.transform, "CandleBurst") });
        foreach (var data in new[] { "darkData", "brightData" })
            Set(typeof(SwitchLights).GetField(data, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lights),
                "<ReflectionProbe>k__BackingField", Child<Transform>(lights.transform, data + "Probe").gameObject);
    }

    /// <summary>The well: holding E turns the handle (WellView) and fills the bucket in the bag (ItemTransformer on the same Interactive).</summary>
    static void Well(ItemData bucket, ItemData waterBucket, Vector3 at) {
        var view = Prop<WellView>("Well", at, new Vector3(1.2f, 1, 1.2f), 0.5f);
        Set(view.GetComponent<Interactive>(), "_isPressAvailable", false);
        Set(view, "handlemModel", Child<Transform>(view.transform, "Handle"));
        view.gameObject.AddComponent<NetworkObject>();
        var well = view.gameObject.AddComponent<ItemTransformer>();
        well.interactive = view.GetComponent<Interactive>();
        well.iEvent = Interactive.Event.UseHold;
        var fill = ScriptableObject.CreateInstance<TransitionData>();
        fill.itemIn = bucket;
        fill.itemOut = waterBucket;
        well.transitionDatas = new[] { fill };
        well.collectibleSpawn = Child<Transform>(view.transform, "BucketSpot");
    }
}

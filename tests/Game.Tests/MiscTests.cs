/*
 * Drives a hosted game through console-style input lines, simulated keys and frames, then checks
 * what the game logged, raised, showed or changed for the jukebox, sounds and music, text and
 * voice chat, and the tavern's props. The constructor boots to the main menu, turns on sound and
 * music logging, starts a new game and waits one second before tests run. Log lines collect in
 * `heard` and game events in `events`. Both are static lists that every test instance shares, so
 * the constructor clears them before each test.
 */
using System.Collections.Generic;
using System.Linq;
using Dissonance;
using FMODUnity;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The jukebox, sound and music, text and voice chat, the tavern's props, driven by the host's input lines.</summary>
public class MiscTests : World {
    static readonly List<string> heard = new List<string>();
    static readonly List<(GameEvent e, uint obj, int value)> events = new List<(GameEvent, uint, int)>();

    /// <summary>
    /// Static rather than a lambda, so the constructor can take it off `Debug.logMessageReceived`
    /// by reference.
    /// </summary>
    static void Heard(string line, string trace, LogType type) => heard.Add(line);

    /// <summary>New Game, with the game's own log lines of the sounds and music it plays (what the `log` argument turns on).</summary>
    public MiscTests() {
        heard.Clear();
        // xUnit builds a new instance for each test. Removing before adding keeps exactly one
        // subscription, so no log line is recorded twice.
        Debug.logMessageReceived -= Heard;
        Debug.logMessageReceived += Heard;
        Boot();
        RunUntilScene("MainMenu");
        // Set after the main menu loads but before New Game, so the night music's `GameMusic.Play`
        // line from the scene start reaches `heard`. The footstep test depends on that line.
        DebugLog.Instance.soundManager = DebugLog.Instance.gameMusic = true;
        Click("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        // Cleared just before this instance's handler is added, so events raised while the game
        // started do not count.
        events.Clear();
        Game.Instance.onGameEvent += (e, obj, value) => events.Add((e, obj, value));
    }

    static PlayerInventory Inventory => PlayerInventory.Instance;

    /// <summary>
    /// Searches inactive texts too. `First` throws if no text has that name, which fails the test.
    /// </summary>
    static string Shown(string objectName) =>
        PlayerUI.Instance.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == objectName).text;

    [Fact]
    public void TheJukeboxPlaysTheCheckedTracksInTurnAndARecordFoundOpensATrack() {
        var jukebox = Object.FindObjectOfType<Jukebox>();
        // The enemies' raid at two o'clock would kill the player waiting by the jukebox.
        Program.Line("god");
        Program.Line("go Jukebox");
        Program.Line("key E");
        Assert.Equal(PlayerInventory.State.Jukebox, Inventory.state);
        // Ticks tracks 1 and 2, turns loop on, then presses Play. The first ticked track, id 1,
        // starts.
        foreach (var line in new[] { "Check#1", "Check#2", "Loop", "Play" }) Program.Line(line);
        Assert.Equal(1, jukebox.currentTrackId.Value);
        Assert.True(jukebox.isLocallyPlaying);
        // The first track lasts 95 s; with loop on, the next checked one follows.
        Engine.RunSeconds(95f);
        Assert.Equal(2, jukebox.currentTrackId.Value);
        // With the second track alone checked, the loop plays it again once it ends (at 120 s).
        Program.Line("Check#1");
        // 121 s runs one second past the 120 s end of track 2.
        Engine.RunSeconds(121f);
        Assert.Equal(2, jukebox.currentTrackId.Value);
        Assert.True(jukebox.isLocallyPlaying);
        Program.Line("Stop");
        Assert.False(jukebox.isLocallyPlaying);

        Program.Line("key Tab");
        // Track 4 must not be open yet; only picking up the disc opens it.
        Assert.DoesNotContain((byte)4, JukeboxManager.Instance.openTracks);
        Program.Line("go MusicDisc");
        Program.Line("key E");
        Assert.Contains((byte)4, JukeboxManager.Instance.openTracks);
        // The disc's object is gone once it has been taken.
        Assert.Null(GameObject.Find("MusicDisc"));
    }

    [Fact]
    public void FootstepsSoundTheGroundUnderThemAndTheMusicAndAmbiencePlay() {
        // The music line was logged in the constructor, which does not clear `heard` after New
        // Game.
        Assert.Contains(heard, l => l.StartsWith("GameMusic.Play") && l.EndsWith("(event:/Music/nightMusic)"));
        Assert.True(Object.FindObjectOfType<GameAmbience>().GetComponent<StudioEventEmitter>().IsPlaying());

        heard.Clear();
        Program.Line("key W 2");
        // Keeps the last character of each footstep line as the ground kind, so it holds only
        // single-digit kinds.
        var steps = heard.Where(l => l.StartsWith("SoundManager.Play FPStep")).Select(l => l.Substring(l.Length - 1)).ToList();
        // The tavern's wooden floor (2), then the terrain's dirt road (1).
        Assert.Equal("2", steps.First());
        Assert.Equal("1", steps.Last());
    }

    [Fact]
    public void AGuestSaysHelloAsItsOrderIsTaken() {
        Program.Line("go TavernStateTablet");
        Program.Line("key E");
        // Waits until any guest is ready to order. Asserting the result fails the test instead of
        // letting it go on with no such guest.
        Assert.True(Engine.RunUntil(() => CustomersManager.Instance.CustomersList.Values.Any(c => c.CurrentState.Value == CustomerState.WaitingForOrderTake), 3000));
        Engine.RunSeconds(2f);
        Program.Line("go Customer");
        Program.Line("key E");
        // Accepts either voice, since the guest's gender is not fixed.
        Assert.Contains(heard, l => l.StartsWith("SoundManager.Play MaleCustomerHi") || l.StartsWith("SoundManager.Play FemaleCustomerHi"));
    }

    [Fact]
    public void AChatLineIsShownToEveryoneAndPushToTalkOpensTheMicWhileHeld() {
        Program.Line("key Return");
        Assert.Equal(PlayerInventory.State.TextChat, Inventory.state);
        Program.Line("type ChatInput hello there");
        Program.Line("key Return");
        // The Return that sends the line closes the chat, and does not open it again.
        Assert.Equal(PlayerInventory.State.Play, Inventory.state);
        // The sent line comes back with a `<br>` after it, prefixed by the sender's name.
        Assert.Equal("Player: hello there<br>", Shown("RecentLines"));
        Engine.RunSeconds(20f);
        // After 20 s the recent lines have faded, leaving the text empty.
        Assert.Equal("", Shown("RecentLines"));

        var mic = Object.FindObjectOfType<VoiceBroadcastTrigger>();
        // Push-to-talk starts muted; only holding V opens the mic for as long as a frame sees it
        // held.
        Assert.True(mic.IsMuted);
        Input.Press(KeyCode.V);
        Engine.Frame();
        Assert.False(mic.IsMuted);
        Input.Release(KeyCode.V);
        Engine.Frame();
        Assert.True(mic.IsMuted);
        // Let go with the bag open, the key still closes the mic.
        Input.Press(KeyCode.V);
        Engine.Frame();
        Program.Line("key Tab");
        Input.Release(KeyCode.V);
        Engine.Frame();
        Assert.True(mic.IsMuted);
        Program.Line("key Tab");

        // Goes Escape, Settings, Sound, then toggles UseVoiceChat, which leaves Dissonance
        // deafened.
        foreach (var line in new[] { "key Escape", "Settings", "Sound", "UseVoiceChat" }) Program.Line(line);
        Assert.True(Object.FindObjectOfType<DissonanceComms>().IsDeafened);
    }

    [Fact]
    public void TheSignOpensTheTavernTheBellRingsTheCandleLightsItTheDoorTeleportsAndTheWellFillsABucket() {
        Program.Line("go TavernStateTablet");
        Program.Line("key E");
        // The sign raises TavernStatus with object 2 and value 1, and finishes quest 1.
        Assert.Contains((GameEvent.TavernStatus, 2u, 1), events);
        Assert.Contains((ushort)1, QuestManager.Instance.completedQuests);

        Program.Line("go Bell");
        Program.Line("key E");
        Assert.Contains((GameEvent.BellRing, 0u, 1), events);
        // Exactly one BellRingCounter event with value 1, so one ring counts once.
        Assert.Equal(new[] { 1 }, events.Where(e => e.e == GameEvent.BellRingCounter).Select(e => e.value));

        Program.Line("go Candle");
        // The candle lever takes three presses before its quest event fires.
        for (int i = 0; i < 3; i++) Program.Line("key E");
        Assert.Contains((GameEvent.QuestEvent, (uint)QuestEvent.CandlelightLeverHasTurned, 1), events);
        var lights = Object.FindObjectOfType<SwitchLights>().transform;
        Assert.True(lights.Find("BrightLights").gameObject.activeSelf);
        Assert.False(lights.Find("GodRays").gameObject.activeSelf);

        Program.Line("go TeleportDoor");
        Program.Line("key E");
        // The door places the player at an exact point, compared with Vector3's equality.
        Assert.Equal(new Vector3(-20, 0, 20), PlayerNet.Instance.transform.position);

        Program.Line("is 201");
        Program.Line("go Collectible");
        Program.Line("key E");
        Program.Line("go Well");
        // Holding E at the well for 2.5 s turns the one item 201 into one item 202.
        Program.Line("key E 2.5");
        Assert.Equal(0u, Inventory.inventory.GetItemAmount(201));
        Assert.Equal(1u, Inventory.inventory.GetItemAmount(202));
        Assert.Contains((GameEvent.ItemTransformed, 202u, 1), events);
    }
}

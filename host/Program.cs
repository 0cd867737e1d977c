// The start: does the engine's part. Sets Application.dataPath (--data <folder>, else ./Data), puts the
// boot objects in place, has Scenes put each scene's objects in place when the code loads it, and runs
// the player loop until Application.Quit(). Lines on standard input are the player's hands (Hands: keys,
// clicks, typing, walking up to an object...); any other line is typed into the in-game console. After each
// line in the game scene a status line tells the game's state. The end of the input quits the game.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program {
    /// <summary>Simulated seconds the loop runs after each console command, and before quitting at the end of input.</summary>
    const float Settle = 5f;

    /// <summary>Simulated seconds the loop runs after each of the hands' lines (a key, a click...).</summary>
    const float HandSettle = 2f;

    /// <summary>Simulated seconds a line waits for its button or console command to appear.</summary>
    const float Patience = 60f;

    public static int Main(string[] args) {
        int d = Array.IndexOf(args, "--data");
        Application.dataPath = Path.GetFullPath(d >= 0 && d + 1 < args.Length ? args[d + 1] : "Data");
        Scenes.CopyStreamingAssets();
        Engine.sceneBuilder = Scenes.Build;
        Engine.Build(Scenes.Boot);
        int net = Array.IndexOf(args, "--net"); // the transport Master's inspector holds: Steam, Steam480...
        if (net >= 0 && net + 1 < args.Length) Master.Instance.netTransportType = Enum.Parse<Master.NetTransportType>(args[net + 1], true);
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            Debug.Log($"[host] scene \"{scene.name}\" loaded; Master.state={Master.Instance?.state}");

        var lines = new BlockingCollection<string>();
        new Thread(() => {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!Engine.hasQuit) {
            string line = null;
            // The loop runs while the player's next line is awaited, at most a frame a step of real time.
            while (!Engine.hasQuit && !lines.IsCompleted && !lines.TryTake(out line, (int)(Engine.frameStep * 1000f))) Engine.Frame();
            if (Engine.hasQuit) break;
            if (line == null) {
                Engine.RunSeconds(Settle);
                Application.Quit();
                Engine.Frame();
                break;
            }
            Line(line);
        }
        return 0;
    }

    /// <summary>One line of the player's: waits for its object or command, does it (a hand's line, else a console
    /// command), lets the game run, then tells the game's state.</summary>
    public static void Line(string line) {
        line = line.Trim();
        if (line.Length == 0) return;
        bool console = false;
        Engine.RunUntil(() => Ready(line, out console), Mathf.CeilToInt(Patience / Engine.frameStep));
        if (Engine.hasQuit) return; // the game has ended: no hands left
        Engine.Frame(); // the frame that shows it: a new scene's Starts run before the player acts
        try {
            if (console || !Hands.Do(line)) {
                console = true;
                Debug.Log($"[host] console: {line}");
                DebugLogConsole.ExecuteCommand(line);
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
        Engine.RunSeconds(console ? Settle : HandSettle);
        if (!GameStatus.Instance) return;
        Debug.Log("[host] " + Hands.Status());
        // The HUD's texts, when they changed.
        string hud = Hands.Hud();
        if (hud != shown) Debug.Log("[host] hud: " + (shown = hud));
    }

    static string shown = "";

    /// <summary>Whether the line can be done now: its object is there (a hand's line), or its console command is registered.</summary>
    static bool Ready(string line, out bool console) {
        console = false;
        try {
            if (Hands.Ready(line)) return true;
        } catch (Exception) {
            return true;
        }
        console = DebugLogConsole.HasCommand(line.Split(' ')[0]);
        return console;
    }

    /// <summary>The active, interactable Button of the open scene whose object bears this name.</summary>
    public static Button FindButton(string name) =>
        UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.IsInteractable());
}

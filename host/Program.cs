// The start: does the engine's part. Sets Application.dataPath (--data <folder>, else ./Data), puts the
// boot objects in place, has Scenes put each scene's objects in place when the code loads it, and runs
// the player loop until Application.Quit(). Lines on standard input are the player's hands: a line that
// names a Button of the open scene clicks it, any other line is typed into the in-game console. The end
// of the input quits the game.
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
    /// <summary>Simulated seconds the loop runs after each typed line, and before quitting at the end of input.</summary>
    const float Settle = 5f;

    /// <summary>Simulated seconds a line waits for its button or console command to appear.</summary>
    const float Patience = 60f;

    public static int Main(string[] args) {
        int d = Array.IndexOf(args, "--data");
        Application.dataPath = Path.GetFullPath(d >= 0 && d + 1 < args.Length ? args[d + 1] : "Data");
        Scenes.CopyStreamingAssets();
        Engine.sceneBuilder = Scenes.Build;
        Engine.Build(Scenes.Boot);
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
            line = line.Trim();
            if (line.Length == 0) continue;
            Engine.RunUntil(() => FindButton(line) != null || DebugLogConsole.HasCommand(line.Split(' ')[0]),
                Mathf.CeilToInt(Patience / Engine.frameStep));
            var button = FindButton(line);
            if (button != null) {
                Debug.Log($"[host] click {line}");
                button.OnPointerClick(new PointerEventData(EventSystem.current));
            } else {
                Debug.Log($"[host] console: {line}");
                DebugLogConsole.ExecuteCommand(line);
                Engine.RunSeconds(Settle);
                if (GameStatus.Instance)
                    Debug.Log($"[host] money={GameStatus.Instance.money.Value} exp={GameStatus.Instance.exp.Value} " +
                        $"level={GameStatus.Instance.level.Value} day={DayNight.Instance.day.Value} time={DayNight.Instance.hours.Value:00}:{DayNight.Instance.minutes:00} " +
                        $"customers={CustomersManager.Instance.CustomersList.Count} collectibles={CollectibleManager.Instance.collectibles.Count}");
                continue;
            }
            Engine.RunSeconds(Settle);
        }
        return 0;
    }

    /// <summary>The active, interactable Button of the open scene whose object bears this name.</summary>
    public static Button FindButton(string name) =>
        UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.IsInteractable());
}

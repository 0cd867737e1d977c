// The start: does the engine's part. Sets Application.dataPath (--data <folder>, else ./Data), puts the
// boot objects in place, has Scenes put each scene's objects in place when the code loads it, and runs
// the player loop until Application.Quit(). Lines on standard input are the player's hands; the end of
// the input quits the game once the loop has settled.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program {
    /// <summary>Simulated seconds the loop runs before each typed line is taken, and after the last one.</summary>
    const float Settle = 5f;

    public static int Main(string[] args) {
        int d = Array.IndexOf(args, "--data");
        Application.dataPath = Path.GetFullPath(d >= 0 && d + 1 < args.Length ? args[d + 1] : "Data");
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
            Engine.RunSeconds(Settle);
            if (Engine.hasQuit) break;
            string line;
            try { line = lines.Take(); } catch (InvalidOperationException) { line = null; }
            if (line == null) {
                Application.Quit();
                Engine.Frame();
                break;
            }
            Scenes.Type(line.Trim());
        }
        return 0;
    }
}

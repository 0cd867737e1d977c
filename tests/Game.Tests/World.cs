using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world: no objects, time at zero, a fresh data folder.</summary>
public abstract class World : IDisposable {
    protected World() {
        Engine.Reset();
        Input.ReleaseAll();
        UnityEngine.Random.InitState(1);
        Application.dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    public void Dispose() => Engine.Reset();

    /// <summary>The program's start: the boot objects, with the network scene that the `uip` argument picks.</summary>
    protected static void Boot() {
        Scenes.CopyStreamingAssets();
        Engine.sceneBuilder = Scenes.Build;
        Engine.Build(Scenes.Boot);
        Master.Instance.netTransportType = Master.NetTransportType.Uip;
    }

    protected static void RunUntilScene(string name) =>
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == name, 2000), "scene " + name + " loads");

    /// <summary>The player's click on a button of the open scene, named as the host names it.</summary>
    protected static void Click(string name) {
        Assert.True(Engine.RunUntil(() => Program.FindButton(name) != null, 500), "button " + name + " is there");
        Program.FindButton(name).OnPointerClick(new PointerEventData(EventSystem.current));
    }

    /// <summary>Boot, main menu, New Game: the hosted game scene is running.</summary>
    protected static void HostNewGame() {
        Boot();
        RunUntilScene("MainMenu");
        Click("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
    }
}

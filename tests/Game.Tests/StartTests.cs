/*
 * Exercises the program's start-up: Master's timed switch to the network scene, the main menu's
 * New Game path into a hosted game, the settings file written on the first launch and read on the
 * next, and connection approval that reads a client's payload. Unlike the other fixtures, each
 * test calls Boot or HostNewGame itself, so it chooses how far start-up goes. The first test
 * builds Master by hand with no scene builder.
 */
using System.IO;
using System.Linq;
using System.Text;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : World {
    [Fact]
    public void MasterLoadsTheNetSceneAfterItsDelayAndFollowsIt() {
        Engine.sceneBuilder = null; // Master alone: the scenes it loads hold nothing
        Engine.Build(() => {
            var boot = new GameObject("Master");
            boot.AddComponent<DebugLog>();
            boot.AddComponent<Master>();
        });
        // At 2.9 seconds Master is still in Init, and by 3.4 seconds in all it has loaded the
        // scene, so its delay falls between the two.
        Engine.RunSeconds(2.9f);
        Assert.Equal(Master.State.Init, Master.Instance.state);

        Engine.RunSeconds(0.5f);
        // No transport argument in a test run: the inspector's default transport picks the scene.
        Assert.Equal("LocalDebug", SceneManager.GetActiveScene().name);
        Assert.Equal(Master.State.Game, Master.Instance.state);
        // Unity's bool conversion is false for a destroyed component, so true shows that Master
        // outlived the scene change.
        Assert.True(Master.Instance, "Master survives the scene load");
    }

    [Fact]
    public void NewGameOnTheMainMenuSavesAndHostsTheGameScene() {
        Boot();
        RunUntilScene("MainMenu");
        Assert.Equal(Master.State.MainMenu, Master.Instance.state);

        Click("NewGame");
        RunUntilScene("Playtest");

        Assert.True(NetworkManager.Singleton.IsHost);
        // Only the host's own client id 0 is connected.
        Assert.Equal(new ulong[] { 0 }, NetworkManager.Singleton.ConnectedClientsIds.ToArray());
        Assert.Equal(Master.State.Game, Master.Instance.state);
        Assert.Equal("tavern0", SaveManager.Instance.saveName);
        Assert.False(SaveManager.Instance.isLoadingGame);
    }

    [Fact]
    public void SettingsAreWrittenOnTheFirstLaunchAndReadOnTheNext() {
        Boot();
        RunUntilScene("MainMenu");
        // World's constructor points the data folder at a new temp directory for each test, so the
        // first Boot finds no settings file and writes one.
        var file = Path.Combine(Application.dataPath, "settings.json");
        Assert.True(File.Exists(file));
        Assert.True(Master.Instance.isFirstLaunch);
        Assert.Equal("Player", AppSettingsManager.Instance.appSettings.avatar.name);

        File.WriteAllText(file, File.ReadAllText(file).Replace("\"Player\"", "\"Innkeeper\""));
        // Reset clears the scene objects but keeps the data folder, so the second Boot reads the
        // edited file.
        Engine.Reset();
        Boot();
        RunUntilScene("MainMenu");
        Assert.False(Master.Instance.isFirstLaunch);
        Assert.Equal("Innkeeper", AppSettingsManager.Instance.appSettings.avatar.name);
    }

    /// <summary>A joining client's payload: name length, name, body, 21 avatar item ids.</summary>
    static byte[] Payload(string name, int items = 21) =>
        new[] { (byte)name.Length }.Concat(Encoding.ASCII.GetBytes(name)).Concat(new byte[] { 1 }).Concat(new byte[items]).ToArray();

    [Fact]
    public void AClientIsApprovedWithItsNameAndSkinAndAShortPayloadIsRefused() {
        HostNewGame();
        var net = NetworkManager.Singleton;

        // A payload with 21 item ids is accepted, and its name, body byte 1 and item ids are
        // stored under the new client id.
        ulong guest = net.ConnectTestClient(Payload("Guest"));
        Assert.Contains(guest, net.ConnectedClientsIds);
        Assert.Equal("Guest", Master.Instance.clientNames[guest]);
        Assert.Equal(1, Master.Instance.clientBodies[guest]);
        Assert.Equal(21, Master.Instance.clientSkins[guest].Length);

        // With only 20 item ids the payload is one byte short, so the client is refused and no
        // name is stored.
        ulong bad = net.ConnectTestClient(Payload("Guest", 20));
        Assert.DoesNotContain(bad, net.ConnectedClientsIds);
        Assert.False(Master.Instance.clientNames.ContainsKey(bad));
    }
}

/*
 * Boots the game to its main menu and plays the host's input lines through Hands, then checks
 * settings.json, the saves folder, the network state and the transports. Do waits for a line's
 * target to be ready, performs the line and lets two seconds of game time pass, so each step sees
 * the result of the step before. Restart resets the engine and boots again over the same data
 * folder; this is how the tests check what persists from one run to the next. The overload of
 * MainMenu that takes a transport sets Master's transport after Boot and before the menu scene is
 * reached.
 */
using Dissonance;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Reflection;
using Netcode.Transports.Facepunch;
using Steamworks;
using System.Linq;
using TMPro;
using Unity.Netcode;
using IngameDebugConsole;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>The menus as the player uses them: the host's input lines on the main menu, its panels and the pause menu.</summary>
public class MenuTests : World {
    /// <summary>One of the player's lines, as the host does it: waits for its object, does it, lets the game run.</summary>
    static void Do(string line) {
        // Fails, naming the line, if its button or field is not ready within 3000; a disabled
        // target therefore fails here instead of being skipped quietly.
        Assert.True(Engine.RunUntil(() => Hands.Ready(line), 3000), line + " is there");
        Assert.True(Hands.Do(line), line);
        // Two seconds let the UI and any scene change react before the next line.
        Engine.RunSeconds(2f);
    }

    /// <summary>
    /// Read again on every use, so each check sees what the last Apply wrote.
    /// </summary>
    static string SettingsFile => File.ReadAllText(Path.Combine(Application.dataPath, "settings.json"));

    static void MainMenu() {
        // Runs until the MainMenu scene is active, then one second more so its panels are ready.
        Boot();
        RunUntilScene("MainMenu");
        Engine.RunSeconds(1f);
    }

    /// <summary>The player quits and starts the game again, with the data folder as it was left.</summary>
    static void Restart() {
        // The data folder is left as it is, so settings, saves and backups carry over into the new
        // boot.
        Engine.Reset();
        MainMenu();
    }

    static string Saves => Path.Combine(Application.dataPath, "saves");

    /// <summary>
    /// A screen mode that is applied but not confirmed reverts after the trial: FullScreenWindow
    /// for 10 s, then ExclusiveFullScreen again with screenMode 0 in the file; once confirmed, 1 is
    /// saved.
    /// </summary>
    [Fact]
    public void AScreenModeTrialRevertsUnconfirmedAndARebindSwapsTheKeyInUse() {
        MainMenu();
        Do("Settings");
        Do("Video");
        Do("ScreenMode>");
        Do("Apply");
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Engine.RunSeconds(10f);
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        Assert.Contains("\"screenMode\": 0", SettingsFile);

        Do("ScreenMode>");
        Do("Apply");
        Do("Confirm");
        Assert.Contains("\"screenMode\": 1", SettingsFile);

        // Binding W to use swaps the keys: use becomes 119 (KeyCode.W), and forward takes use's
        // old key, 101 (KeyCode.E).
        Do("Settings");
        Do("Keybinds");
        Do("use");
        Do("key W");
        // Return on the selected row starts a rebind that takes the next key pressed, however long
        // Return is held.
        Do("key Return 0.5");
        Do("key W");
        Do("Apply");
        Assert.Contains("\"use\": 119", SettingsFile);
        Assert.Contains("\"forward\": 101", SettingsFile);
    }

    /// <summary>
    /// Apply writes the avatar into the settings, and the hosted player carries it: slot 0 of
    /// Master's client tables holds its name, body and skin ids.
    /// </summary>
    [Fact]
    public void TheCharacterCreatorsLookIsSavedAndTheHostedPlayerGetsIt() {
        MainMenu();
        Do("Avatar");
        Do("Female");
        Do("type PlayerName Innkeeper");
        Do("HairI+");
        Do("Apply");
        var avatar = AppSettingsManager.Instance.appSettings.avatar;
        Assert.Equal(1, avatar.body);
        Assert.Contains("\"name\": \"Innkeeper\"", SettingsFile);

        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.Equal("Innkeeper", Master.Instance.clientNames[0]);
        Assert.Equal(1, Master.Instance.clientBodies[0]);
        Assert.Equal(avatar.itemIds, Master.Instance.clientSkins[0]);
    }

    /// <summary>
    /// A first Apply that changes only the sound must leave the host's name at "Player".
    /// </summary>
    [Fact]
    public void AFirstSettingsApplyKeepsTheHostedPlayersPlatformName() {
        MainMenu();
        Do("Settings");
        Do("Sound");
        Do("set MusicVolume 0.2");
        Do("Apply");
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.Equal("Player", Master.Instance.clientNames[0]);
    }

    /// <summary>
    /// A name already used by a save, compared without case (MyTav against mytav.sav), or an empty
    /// name keeps NewGame off; "Inn" is saved as "inn".
    /// </summary>
    [Fact]
    public void ANewGameTakesATypedFreeNameAndItsHostOptionReachesTheGame() {
        MainMenu();
        // An empty file is enough for the name to be taken once UpdSaveGames rescans the saves
        // folder.
        File.WriteAllText(Path.Combine(Application.dataPath, "saves", "mytav.sav"), "");
        SaveManager.Instance.UpdSaveGames();
        Do("type GameName MyTav");
        Assert.False(Hands.Ready("NewGame"), "a taken name is refused");
        Do("type GameName ");
        Assert.False(Hands.Ready("NewGame"), "an empty name is refused");
        Do("type GameName Inn");
        Do("HostOptions");
        // The host option chosen here must reach FurnitureManager in the running game.
        Do("ForbidClientsRemoveFurniture");
        Do("Back");
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.Equal("inn", SaveManager.Instance.saveName);
        Assert.True(FurnitureManager.Instance.forbidClientsRemoveFurniture.Value);
    }

    /// <summary>
    /// Autosave every minute, with the backup count cut to 1 by editing settings.json directly and
    /// then restarting so that the new boot reads it.
    /// </summary>
    [Fact]
    public void TheAutosaveSavesOnItsPeriodKeepsTheSettingsCountOfBackupsAndABackupLoads() {
        MainMenu();
        Do("Settings");
        Do("set AutosavePeriod 1");
        Do("Apply");
        var settings = Path.Combine(Application.dataPath, "settings.json");
        File.WriteAllText(settings, SettingsFile.Replace("\"autoSaveBackupCount\": 10", "\"autoSaveBackupCount\": 1"));
        // An old backup of tavern0 that pruning must remove, and a backup of tavern0_2 that it
        // must keep, even though that name starts like tavern0's.
        var oldBackup = Path.Combine(Saves, "tavern0_2020-01-01_00-00.bk");
        File.WriteAllText(oldBackup, "");
        var othersBackup = Path.Combine(Saves, "tavern0_2_2020-01-01_00-00.bk");
        File.WriteAllText(othersBackup, "");
        Restart();

        Do("NewGame");
        RunUntilScene("Playtest");
        // ma adds money through the debug console: 100 now, written by the first autosave after 61
        // s.
        DebugLogConsole.ExecuteCommand("ma 100");
        Engine.RunSeconds(61f);
        Assert.True(File.Exists(Path.Combine(Saves, "tavern0.sav")), "the autosave saved after a minute");
        // Another 50 and another minute make a second autosave; the single backup kept holds the
        // first save's 100, not the 150 now in tavern0.sav, which is why the loaded backup shows
        // 100.
        DebugLogConsole.ExecuteCommand("ma 50");
        Engine.RunSeconds(60f);
        var backups = Directory.GetFiles(Saves, "tavern0_????-??-??_??-??.bk");
        Assert.Single(backups);
        Assert.DoesNotContain(oldBackup, backups);
        Assert.True(File.Exists(othersBackup), "another save's backup is not pruned");

        Restart();
        Do("LoadGame");
        Do("Backups");
        Do("LoadBackup");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.Equal(100UL, GameStatus.Instance.money.Value);
    }

    /// <summary>
    /// Deleting the selected save removes its file and clears the selection, so Load and Backups
    /// stay off.
    /// </summary>
    [Fact]
    public void ADeletedSaveLeavesNothingSelectedToLoad() {
        MainMenu();
        File.WriteAllText(Path.Combine(Saves, "inn.sav"), "");
        Do("LoadGame");
        Do("Delete");
        Do("Confirm");
        Assert.False(File.Exists(Path.Combine(Saves, "inn.sav")));
        Assert.False(Hands.Ready("Load"), "Load is off with nothing selected");
        Assert.False(Hands.Ready("Backups"));
    }

    /// <summary>
    /// inn and inn_2 are separate saves; inn_2's dated backup must neither be listed under inn nor
    /// deleted along with it.
    /// </summary>
    [Fact]
    public void ASavesBackupsAreItsOwnNotThoseOfASaveNamedLikeIt() {
        MainMenu();
        File.WriteAllText(Path.Combine(Saves, "inn.sav"), "");
        File.WriteAllText(Path.Combine(Saves, "inn_2.sav"), "");
        var othersBackup = Path.Combine(Saves, "inn_2_2024-05-01_18-30.bk");
        File.WriteAllText(othersBackup, "");
        Do("LoadGame");
        Do("inn");
        Do("Backups");
        // The label checked is the one inn_2's backup would show if its name were read with "inn_"
        // cut off.
        Assert.False(Hands.Ready("2_2024-05-01_18-30"), "inn_2's backup is not listed as inn's");
        Do("LoadBackup/Back");
        Do("inn");
        Do("Delete");
        Do("Confirm");
        Assert.True(File.Exists(othersBackup), "inn_2's backup is kept");
    }

    /// <summary>
    /// Joining localhost with no host, or with an empty address, ends on the error screen with the
    /// network stopped; a second hosting must still let a guest in.
    /// </summary>
    [Fact]
    public void AJoinWhereNoHostAnswersEndsOnTheErrorScreenAndAGuestJoinsASecondHosting() {
        MainMenu();
        Do("JoinGame");
        Do("type HostIP localhost");
        Do("Join");
        // The error screen shows (only what is active is found).
        Assert.Equal("Connection failed", Object.FindObjectsOfType<TextMeshProUGUI>().FirstOrDefault(t => t.name == "Error")?.text);
        Assert.False(NetworkManager.Singleton.IsListening);
        Do("Back");
        Do("JoinGame");
        Do("type HostIP ");
        Do("Join");
        Assert.Equal("Connection failed", Object.FindObjectsOfType<TextMeshProUGUI>().FirstOrDefault(t => t.name == "Error")?.text);

        Do("Back");
        Do("NewGame");
        RunUntilScene("Playtest");
        Do("connect Guest");
        Do("key Escape");
        Do("Exit");
        Do("ConfirmExit");
        RunUntilScene("MainMenu");
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Do("connect Guest");
        // Two clients: the host and the guest.
        Assert.Equal(2, NetworkManager.Singleton.ConnectedClientsIds.Count);
        Assert.Contains("Guest", Master.Instance.clientNames.Values);
    }

    /// <summary>The start with the transport Master's inspector holds (the host's --net argument).</summary>
    static void MainMenu(Master.NetTransportType net) {
        Boot();
        // The transport is set after Boot and before the menu scene is reached.
        Master.Instance.netTransportType = net;
        RunUntilScene("MainMenu");
        Engine.RunSeconds(1f);
    }

    /// <summary>
    /// On Steam a banned id is written to steam.json and refused on its next connect; that refusal
    /// must not hold up the next player who joins.
    /// </summary>
    [Fact]
    public void TheSteamStartHostsOnSteamAndItsHostBansAPlayer() {
        MainMenu(Master.NetTransportType.Steam);
        Assert.True(SteamClient.IsValid);
        Assert.Equal(Master.NetTransportType.Steam, Master.Instance.netTransportType);
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.True(NetworkManager.Singleton.IsHost);

        Do("connect Guest 42");
        Do("key Escape");
        Do("Players");
        Do("Ban2");
        Assert.Contains("42", File.ReadAllText(Path.Combine(Application.dataPath, "steam.json")));
        Do("connect Guest 42");
        Assert.Equal(2, NetworkManager.Singleton.ConnectedClientsIds.Count); // the host and the first Guest: the banned one is refused
        // The refusal keeps no one waiting: a friend joining next gets its player.
        Do("connect Friend 77");
        Assert.Equal(3, PlayerManager.Instance.players.Count);
    }

    [Fact]
    public void ASteamLobbyIsListedAndAJoinThatFindsNoHostGoesBackToTheMenu() {
        MainMenu(Master.NetTransportType.Steam);
        Do("lobby Guest: inn"); // another player's lobby on Steam
        Do("JoinGame");
        Do("Guest: inn");
        Do("JoinLobby");
        // Reads the lobby back from Steam's list to compare its owner with the local id and with
        // the transport's target.
        var lobby = SteamMatchmaking.LobbyList.RequestAsync().Result.Single(l => l.GetData("name") == "Guest: inn");
        Assert.NotEqual(SteamClient.SteamId, lobby.Owner.Id);
        Assert.Equal(lobby.Owner.Id.Value, Object.FindObjectOfType<FacepunchTransport>().targetSteamId);
        Engine.RunSeconds(2f);
        Assert.Equal(Master.State.MainMenu, Master.Instance.state);
        Assert.True(Hands.Ready("NewGame"), "the menu is back home");
    }

    /// <summary>
    /// Adding 100 money through ma must raise STAT_MONEY_EARNED by 100.
    /// </summary>
    [Fact]
    public void ASteamSoloGameHostsAndCountsTheMoneyEarnedInSteamsStats() {
        MainMenu(Master.NetTransportType.SteamSolo);
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.True(NetworkManager.Singleton.IsHost);
        int before = SteamStat("STAT_MONEY_EARNED");
        DebugLogConsole.ExecuteCommand("ma 100");
        Assert.Equal(before + 100, SteamStat("STAT_MONEY_EARNED"));
    }

    /// <summary>A stat as Steam holds it for the local user.</summary>
    static int SteamStat(string name) {
        // Reads SteamUserStats' private static stats dictionary by reflection; a stat that is
        // absent counts as 0.
        var stats = (Dictionary<string, int>)typeof(SteamUserStats).GetField("stats", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return stats.TryGetValue(name, out int v) ? v : 0;
    }

    /// <summary>
    /// Relay lobbies: GuestB, the newer one, is listed first, so choosing GuestA tests the
    /// selection; a lowercased code must find the same lobby, and a FriendsOnly host makes a
    /// private lobby whose code the pause menu shows.
    /// </summary>
    [Fact]
    public void ARelayLobbyIsJoinedBySelectionOrByCodeAndAFriendsOnlyHostedOneIsPrivate() {
        MainMenu(Master.NetTransportType.Urelay);
        Do("lobby GuestA"); // other players' Relay games
        Do("lobby GuestB"); // the newer one: listed first
        Do("JoinGame");
        Do("List");
        Do("Refresh");
        Do("GuestA");
        Do("JoinSelected");
        var lobby = UrelayManager.Instance.lobby;
        Assert.Equal("GuestA", lobby.Name);
        Do("Back"); // no host answers: the error screen

        Do("JoinGame");
        Do("type LobbyCode " + lobby.LobbyCode.ToLower()); // a member sees the code
        Do("JoinByCode");
        Assert.Equal(lobby.Id, UrelayManager.Instance.lobby.Id);
        Do("Back");

        Do("HostOptions");
        Do("FriendsOnly");
        Do("Back");
        Do("NewGame");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.True(UrelayManager.Instance.lobby.IsPrivate);
        Do("key Escape");
        Assert.True(Hands.Ready(UrelayManager.Instance.lobby.LobbyCode), "the pause menu shows the lobby's code");
    }

    /// <summary>
    /// The pause menu's save is Base64-encoded JSON; decoding it shows the 250 money before
    /// exiting, and loading the save brings the 250 back.
    /// </summary>
    [Fact]
    public void APauseMenuSaveLoadsAfterExitingToTheMainMenu() {
        MainMenu();
        Do("NewGame");
        RunUntilScene("Playtest");
        DebugLogConsole.ExecuteCommand("ma 250");
        Do("key Escape");
        Do("Save");
        var json = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(File.ReadAllText(Path.Combine(Saves, "tavern0.sav"))));
        Assert.Equal(250UL, JsonUtility.FromJson<SaveData>(json).money);
        Do("Exit");
        Do("ConfirmExit");
        RunUntilScene("MainMenu");
        Do("LoadGame");
        Do("Load");
        RunUntilScene("Playtest");
        Engine.RunSeconds(1f);
        Assert.Equal(250UL, GameStatus.Instance.money.Value);
    }

    /// <summary>
    /// The Players page sets the volume of the guest that Dissonance holds under "1" to 0.3, and
    /// kicking the guest keeps the host in its game.
    /// </summary>
    [Fact]
    public void ThePauseMenusPlayersPageSetsAGuestsVoiceVolumeAndKicksItWhileTheHostStays() {
        MainMenu();
        Do("NewGame");
        RunUntilScene("Playtest");
        Do("connect Guest");
        Do("key Escape");
        Do("Settings");
        Do("Back");
        Do("Players");
        Do("set Volume2 0.3");
        Assert.Equal(0.3f, Object.FindObjectOfType<DissonanceComms>().FindPlayer("1").Volume);
        Do("Kick2");
        Assert.True(NetworkManager.Singleton.IsHost, "the host stays");
        Assert.Equal("Playtest", SceneManager.GetActiveScene().name);
    }
}

// The game scene's part of the menus' area: Steam's stats and achievements, fed by the game's events; and the pause
// menu's players page (built in the HUD, Scene.Hud.cs): the player list, a row per player with its voice volume, kick
// and ban, the host's furniture option, Back.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    static void MenusInGame() {
        new GameObject("SteamAchievements").AddComponent<SteamAchievements>();
        PlayersPage(hudRoot.GetComponent<GameMenu>(), hudRoot.Find("MenuPlayers"));
    }

    /// <summary>The players page: PlayerList with its four rows ("Kick2", "Ban2", "Volume2" on the second), Back.</summary>
    static void PlayersPage(GameMenu menu, Transform page) {
        var list = page.gameObject.AddComponent<PlayerList>();
        Set(list, "_ples", Enumerable.Range(1, 4).Select(n => {
            var row = Child<Button>(page, "Player" + n).gameObject.AddComponent<PlayerListElement>();
            Set(row, "_tmpName", Child<TextMeshProUGUI>(row.transform, "Name"));
            var group = Panel(row.transform, "Controls", true);
            Set(row, "_group", group.gameObject);
            Set(row, "_micVolumeSlider", Slide(group, "Volume" + n, 0, 1, row.OnVolume));
            Set(row, "_bKick", Btn(group, "Kick" + n, row.Kick));
            Set(row, "_bBan", Btn(group, "Ban" + n, row.Ban));
            return row;
        }).ToArray());
        Set(list, "_gHintKick", Panel(page, "KickHint").gameObject);
        Set(list, "forbidClientsRemoveFurnitureToggle", Tog(page, "ForbidClientsRemoveFurniture", list.ForbidClientsRemoveFurniture));
        Btn(page, "Back", menu.ShowMenuHome);
    }
}

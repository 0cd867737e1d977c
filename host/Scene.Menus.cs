// The game scene's part of the menus' area: Steam's stats and achievements, fed by the game's events.
using UnityEngine;

public static partial class Scenes {
    static void MenusInGame() {
        new GameObject("SteamAchievements").AddComponent<SteamAchievements>();
    }
}

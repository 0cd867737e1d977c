// The game scene "Playtest": the managers the code looks up, the player prefab and what the hosted
// game's jobs reach, wired as the inspector would wire them.
using UnityEngine;

public static partial class Scenes {
    static void PlaytestScene() {
    }
}

// The "MainMenu" scene: MainMenu and the UI objects it and its panels dereference, wired as the
// inspector would wire them.
using UnityEngine;

public static partial class Scenes {
    static void MainMenuScene() {
    }
}

/// <summary>
/// Enumerates the controller button identifiers, including four directions and a pause input.
/// </summary>
public enum ControllerButtons
{
    LAS_BUTTON,
    RAS_BUTTON,
    BUTX,
    BUTY,
    BUTA,
    BUTB,
    UP,
    DOWN,
    LEFT,
    RIGHT,
    LEFTTOP,
    RIGHTTOP,
    PAUSE
}

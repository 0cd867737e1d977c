/*
 * Serializable data shape for one gamepad layout, loaded from JSON by GamepadManager. Each game or
 * menu action has an array of binds, so one action can map to several inputs.
 */
using System;

[Serializable]
public class GamepadPreset
{
    [Serializable]
    public class GamepadBind
    {
        /// <summary>
        /// Input name read from the preset file. isAxis marks whether it names an axis rather than
        /// a button.
        /// </summary>
        public string inputName;
        public bool isAxis;
        public bool axisThreshold;
    }

    /// <summary>
    /// The JSON keys must match these field names for JsonUtility to fill them.
    /// </summary>
    public string title;
    public GamepadBind[] moveHorizontalAxis;
    public GamepadBind[] moveVerticalAxis;
    public GamepadBind[] lookHorizontalAxis;
    public GamepadBind[] lookVerticalAxis;
    public GamepadBind[] inventoryAxis;
    public GamepadBind[] interact;
    public GamepadBind[] jump;
    public GamepadBind[] reload;
    public GamepadBind[] inventory;
    public GamepadBind[] run;
    public GamepadBind[] crouch;
    public GamepadBind[] attack;
    public GamepadBind[] aim;
    public GamepadBind[] drop;
    public GamepadBind[] remove;
    
    public GamepadBind[] voiceChat;

    public GamepadBind[] inventoryTabRight;
    public GamepadBind[] inventoryTabLeft;
    public GamepadBind[] inventorySubTabRight;
    public GamepadBind[] inventorySubTabLeft;

    public GamepadBind[] menuHorizontalAxis;
    public GamepadBind[] menuVerticalAxis;
    public GamepadBind[] menuTabRight;
    public GamepadBind[] menuTabLeft;
    public GamepadBind[] menuSubmit;
    public GamepadBind[] menuBack;

}

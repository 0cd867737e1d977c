/*
 * Turns game events into colored, localized log lines. Init builds an event-to-settings lookup
 * from the serialized array and must run before any lookup. GetText localizes the format string
 * from the UI table with arguments {0} = obj and {1} = value, plus a name for some events, then
 * wraps the result in a rich-text color tag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

[CreateAssetMenu(fileName = "GameEventText", menuName = "Data/GameEventText")]
public class GameEventText : ScriptableObject
{
    [SerializeField]
    private bool _debugLog;

    [Serializable]
    public class GameEventData
    {
        public GameEvent gameEvent;
        public bool show;
        public string formatString;
        public Color color;
    }

    public GameEventData[] gameEventDatas;

    private Dictionary<GameEvent, GameEventData> gameEventDict;
    private GameEventData undefined;

    private StringBuilder sb;

    /// <summary>
    /// Add throws if two entries in gameEventDatas share an event, so each event may appear once.
    /// </summary>
    public void Init()
    {
        gameEventDict = new Dictionary<GameEvent, GameEventData>();
        foreach (var g in gameEventDatas)
        {
            gameEventDict.Add(g.gameEvent, g);
        }

        sb = new StringBuilder();

        undefined = new GameEventData()
        {
            gameEvent = GameEvent.Undefined,
            formatString = "Undefined",
            color = Color.red,
            show = true
        };
    }

    /// <summary>
    /// Returns false with empty text for Undefined, for events without settings, and for those
    /// whose show flag is off.
    /// </summary>
    public bool TryGetText(GameEvent e, uint obj, int value, out string text)
    {
        text = "";
        if (e == GameEvent.Undefined || !gameEventDict.ContainsKey(e) || !gameEventDict[e].show)
            return false;

        text = GetText(e, obj, value);
        return true;
    }
    
    public string GetText(GameEvent e, uint obj, int value)
    {
        if (e == GameEvent.Undefined || !gameEventDict.ContainsKey(e))
            return "";

        var gameEventData = gameEventDict[e];
        // These fill format placeholders {0} and {1}; the event-specific cases below may append
        // {2}.
        List<object> fArg = new List<object>
        {
            obj, value
        };

        if (_debugLog)
            Debug.Log($"GameEventText.GetText {e}, {obj}, {value}");

        // The builder is shared across calls and cleared each time, so it holds only the current
        // line.
        sb.Clear();
        // Example: a pure red color yields the opening tag <color=#FF0000>.
        sb.Append("<color=#" + ColorUtility.ToHtmlStringRGB(gameEventData.color) + ">");
        if (e == GameEvent.RecipeCollected)
        {
            string recipeName = RecipeManager.Instance.GetRecipeDataById((ushort)obj).name;
            LocalizedString locName = new LocalizedString("ItemData", recipeName);
            string sRecipeName = locName.GetLocalizedString();
            fArg.Add(sRecipeName);
        }

        if (e == GameEvent.LowVariety)
        {
            ushort itemId = (ushort)obj;
            // An unknown item adds no {2}, so a format string that uses it has nothing to fill.
            if (ItemManager.Instance.GetItemData(itemId, out ItemData itemData))
            {
                string sItemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
                fArg.Add(sItemName);
            }
        }

        if (e == GameEvent.PlayerSpawnLocal)
        {
            ulong clientId = obj;
            if (PlayerManager.Instance.players.ContainsKey(clientId))
            {
                string playerName = PlayerManager.Instance.players[clientId].nickname.Value.ToString();
                fArg.Add(playerName);
            }
        }

        if (e == GameEvent.PlayerDespawn)
        {
            ulong clientId = obj;
            if (PlayerManager.Instance.players.ContainsKey(clientId))
            {
                string playerName = PlayerManager.Instance.players[clientId].nickname.Value.ToString();
                fArg.Add(playerName);
            }
            else
            {
                // A player already removed from the dictionary still gets a generic name so the
                // message can be formatted.
                fArg.Add("Player");
            }
        }

        var ls = new LocalizedString("UI", gameEventData.formatString);
        // Set parameters if any.
        if (fArg.Count > 0)
        {
            ls.Arguments = fArg.ToArray();
        }
        sb.Append(ls.GetLocalizedString());
        sb.Append("</color>");

        return sb.ToString();
    }
}

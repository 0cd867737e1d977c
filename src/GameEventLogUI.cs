/*
 * Shows recent game event messages as lines of text. Each incoming message is queued with its
 * arrival time. The queue keeps at most logLen entries, and FixedUpdate drops entries older than
 * ten seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Text;

public class GameEventLogUI : MonoBehaviour
{
    public byte logLen = 10;
    public float expireTime = 10f;

    private struct TimeText {
        public float time;
        public string text;
    }

    private Queue<TimeText> log;

    private TextMeshProUGUI text;

    private StringBuilder sb;

    private void Awake()
    {
        text = GetComponentInChildren<TextMeshProUGUI>();

        sb = new StringBuilder();

        log = new Queue<TimeText>();
    }

    private void Start()
    {
        Game.Instance.onGameEventText += OnGameEventText;
    }

    private void OnDestroy()
    {
        Game.Instance.onGameEventText -= OnGameEventText;
    }

    private void OnGameEventText(string s)
    {
        TimeText ts = new TimeText();
        ts.time = Time.time;
        ts.text = s;

        log.Enqueue(ts);

        // The oldest entries go first, so an 11th message with logLen 10 removes the first one.
        while (log.Count > logLen)
        {
            log.Dequeue();
        }

        UpdText();
    }

    private void UpdText()
    {
        if (log.Count == 0)
        {
            text.text = "";
            return;
        }

        sb.Clear();
        foreach (TimeText ts in log)
        {
            sb.Append(ts.text);
            // <br> is the TextMeshPro line break tag.
            sb.Append("<br>");
        }
        text.text = sb.ToString();
    }

    private void FixedUpdate()
    {
        int cnt = log.Count;

        // Entries are queued in time order, so expired ones are at the front, and the text is
        // rebuilt only when something was removed.
        while (log.Count > 0 && log.Peek().time + 10f < Time.time)
        {
            log.Dequeue();
        }

        if (log.Count < cnt)
        {
            UpdText();
        }
    }
}

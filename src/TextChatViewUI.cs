/*
 * Keeps two views of incoming chat messages. OnMessage adds "name: text" to two queues capped at
 * logLen. One queue also records arrival time, and FixedUpdate drops its entries older than
 * expireTime; the other keeps the latest messages regardless of age. UpdText renders the timed
 * queue into _tmpChatView and the full one into _tmpEnterChatView, ending each line with a <br>
 * tag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections.Generic;

public class TextChatViewUI : MonoBehaviour
{
    struct TimeText
    {
        public float time;
        public string text;
    }

    bool _debugLog;
    /// <summary>
    /// Each queue keeps at most this many messages, dropping the oldest first.
    /// </summary>
    byte logLen = 20;
    /// <summary>
    /// Seconds a message stays in the timed view: one arriving at t = 5 is removed at the first
    /// FixedUpdate after t = 25.
    /// </summary>
    float expireTime = 20f;
 
    [SerializeField] TextMeshProUGUI _tmpChatView;
    [SerializeField] TextMeshProUGUI _tmpEnterChatView;

    Queue<TimeText> _logTimeText;
    Queue<string> _logText;

    StringBuilder sb;

    void Awake() 
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.textChat);
        sb = new StringBuilder();
        _logTimeText = new Queue<TimeText>();
        _logText = new Queue<string>();
    }

    void Start()
    {
        TextChat.Instance.onMessage += OnMessage;
    }

    void OnDestroy()
    {
        TextChat.Instance.onMessage -= OnMessage;
    }

    void OnMessage(string pName, string msg)
    {
        if (_debugLog)
            Debug.Log("TextChatUI.OnMessage " + pName + ": " + msg);

        TimeText tm;
        tm.time = Time.time;
        tm.text = pName + ": " + msg;

        _logTimeText.Enqueue(tm);
        while (_logTimeText.Count > logLen)
            _logTimeText.Dequeue();

        _logText.Enqueue(tm.text);
        while (_logText.Count > logLen)
            _logText.Dequeue();

        UpdText();
    }

    void UpdText()
    {
        if (_logTimeText.Count == 0)
        {
            _tmpChatView.text = "";
            return;
        }

        sb.Clear();
        foreach (var l in _logTimeText)
        {
            sb.Append(l.text);
            sb.Append("<br>");
        }
        _tmpChatView.text = sb.ToString();

        sb.Clear();
        foreach (var l in _logText)
        {
            sb.Append(l);
            sb.Append("<br>");
        }
        _tmpEnterChatView.text = sb.ToString();
    }

    void FixedUpdate()
    {
        int prev = _logTimeText.Count;
        if (prev == 0) return;

        // Messages are queued in arrival order, so removal stops at the first one still fresh.
        while (_logTimeText.Count > 0 && _logTimeText.Peek().time + expireTime < Time.time)
            _logTimeText.Dequeue();

        // The text is rebuilt only when something expired.
        if (_logTimeText.Count < prev)
            UpdText();
    }

}

/*
 * Runs the chat input line. Enabling it clears and focuses the field. Update keeps the field
 * focused and submits trimmed text on Return or keypad Enter. OnSubmit sends non-empty text to the
 * server and then returns the player to the Play state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class TextChatInputUI : MonoBehaviour
{
    bool _debugLog;

    [SerializeField] TMP_InputField _inputField;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.textChat);
    }

    void OnEnable()
    {
        _inputField.text = "";
        SetFocus();
    }

    void Update()
    {
        if (!_inputField.isFocused)
            SetFocus();

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnSubmit(_inputField.text.Trim());
        }
    }

    void SetFocus()
    {
        _inputField.Select();
        _inputField.ActivateInputField();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
    }

    public void OnSubmit(string s)
    {
        _inputField.text = "";
        // Empty input sends nothing but still switches the player back to Play.
        if (s != "")
        {
            TextChat.Instance.SendMessageServerRpc(s);
        }
        PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
    }
}

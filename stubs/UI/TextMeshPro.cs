// Stand-in for TextMeshPro (TMPro): text components that keep their text and style (sizes answered plainly
// from the text's length), the input field and the dropdown with their events, sprite assets as holders.
// A host types into a TMP_InputField by setting `text` (onValueChanged, as keystrokes do) and submits with
// OnSubmit(...) (onSubmit then onEndEdit, as the Enter key does).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
    public abstract partial class TMP_Text : MaskableGraphic {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        /// <summary>Half an em a character, 1.2 em a line.</summary>
        public Vector2 GetPreferredValues() {
            var lines = m_text.Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text { }

    public partial class TMP_InputField : Selectable, ISubmitHandler {
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        bool m_AllowInput;

        public string text {
            get => m_Text;
            set {
                value ??= "";
                // Only the character limit is applied in this stub; Unity's TMP_InputField also
                // passes each character through its content-type validation when text is set.
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused => m_AllowInput;
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void ActivateInputField() {
            if (!IsActive() || !IsInteractable()) return;
            // Focus takes effect at once here, so isFocused is true straight away; Unity's
            // TMP_InputField only schedules activation for its next update.
            m_AllowInput = true;
        }

        public void DeactivateInputField() {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData) {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>The Enter key: a focused field submits its text and stops editing; an unfocused one starts.</summary>
        public virtual void OnSubmit(BaseEventData eventData) {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_AllowInput) { ActivateInputField(); return; }
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        protected virtual void OnDisable() => DeactivateInputField();
    }

    public partial class TMP_Dropdown : Selectable {
        [Serializable] public partial class OptionData {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
        }

        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => Set(value, true); }

        void Set(int input, bool sendCallback) {
            if (m_Options.Count == 0) return;
            input = Mathf.Clamp(input, 0, m_Options.Count - 1);
            // Equality is checked after clamping here, so with three options and value 2, setting
            // 5 raises no event; Unity's dropdown compares before clamping and would raise
            // onValueChanged(2).
            if (input == m_Value) return;
            m_Value = input;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue() {
            // An index past the end blanks the caption here, where Unity's dropdown clamps it and
            // shows the last option's text.
            if (m_CaptionText != null)
                m_CaptionText.text = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void ClearOptions() {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }

    [Serializable]
    public partial class TMP_SpriteGlyph {
        public uint index { get; set; }
        public Sprite sprite;
    }

    public partial class TMP_SpriteAsset : ScriptableObject {
        [SerializeField] List<TMP_SpriteGlyph> m_SpriteGlyphTable = new List<TMP_SpriteGlyph>();
        public List<TMP_SpriteGlyph> spriteGlyphTable { get => m_SpriteGlyphTable; internal set => m_SpriteGlyphTable = value; }
    }
}

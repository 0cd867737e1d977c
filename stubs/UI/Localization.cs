// Stand-in for Unity's Localization package (UnityEngine.Localization and its Settings, Tables, Components
// namespaces): no string tables ship, so every lookup answers as for a missing entry: the entry's key (with
// the call's format arguments applied to it). Locales, the selected locale and SelectedLocaleChanged work.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization {
    [Serializable]
    public partial struct LocaleIdentifier {
        [SerializeField] string m_Code;
        public LocaleIdentifier(string code) { m_Code = code; }
        public string Code => m_Code;
        public override string ToString() => m_Code;
    }

    public partial class Locale : ScriptableObject {
        [SerializeField] LocaleIdentifier m_Identifier;
        [SerializeField] string m_LocaleName;

        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }
        public string LocaleName { get => string.IsNullOrEmpty(m_LocaleName) ? name : m_LocaleName; set => m_LocaleName = value; }

        public static Locale CreateLocale(string code) {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = new LocaleIdentifier(code);
            locale.name = code;
            return locale;
        }

        public override string ToString() => LocaleName;
    }

    [Serializable]
    public partial class LocalizedString {
        [SerializeField] TableReference m_TableReference;
        [SerializeField] TableEntryReference m_TableEntryReference;

        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference { get => m_TableReference; set => m_TableReference = value; }
        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }
        public IList<object> Arguments { get; set; }

        /// <summary>
        /// In this stub neither the table reference nor the selected locale affects the answer;
        /// Unity's package looks the entry up in that table for the selected locale.
        /// </summary>
        public string GetLocalizedString() =>
            LocalizationSettings.StringDatabase.GetLocalizedString(m_TableReference, m_TableEntryReference, Arguments);
    }
}

namespace UnityEngine.Localization.Tables {
    [Serializable]
    public partial struct TableReference {
        [SerializeField] string m_TableCollectionName;
        public static implicit operator TableReference(string tableCollectionName) =>
            new TableReference { m_TableCollectionName = tableCollectionName };
        public override string ToString() => $"TableReference({m_TableCollectionName})";
    }

    [Serializable]
    public partial struct TableEntryReference {
        [SerializeField] string m_Key;
        public string Key => m_Key;
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public override string ToString() => $"TableEntryReference({m_Key})";
    }
}

namespace UnityEngine.Localization.Settings {
    public partial class LocalizationSettings : ScriptableObject {
        static Locale s_Selected;

        /// <summary>
        /// In this stub this starts with seven fixed locales; Unity's package fills it from the
        /// project's localization settings.
        /// </summary>
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>Raised when the selected locale changes to another.</summary>
        public static event Action<Locale> SelectedLocaleChanged;

        /// <summary>The selected locale; English until another is selected.</summary>
        public static Locale SelectedLocale {
            // The first read picks "en", else the first listed locale, else null; Unity's package
            // asks its startup locale selectors instead.
            get => s_Selected ??= AvailableLocales.GetLocale("en") ?? (AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null);
            set {
                if (ReferenceEquals(s_Selected, value)) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public partial class LocalesProvider {
        /// <summary>The locales the game offers; a host may add or remove some.</summary>
        public List<Locale> Locales { get; } = new List<Locale> {
            Named("en", "English (en)"), Named("ru", "Russian (ru)"), Named("de", "German (de)"), Named("fr", "French (fr)"),
            Named("es", "Spanish (es)"), Named("zh-Hans", "Chinese (Simplified) (zh-Hans)"), Named("ja", "Japanese (ja)"),
        };

        public Locale GetLocale(string code) => Locales.Find(l => l.Identifier.Code == code);

        static Locale Named(string code, string localeName) {
            var l = Locale.CreateLocale(code);
            l.name = localeName;
            return l;
        }
    }

    public partial class LocalizedStringDatabase {
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, params object[] arguments) =>
            GetLocalizedString(tableReference, tableEntryReference, (IList<object>)arguments);

        /// <summary>No tables ship, so this is the missing entry's answer: its key, formatted with the arguments.</summary>
        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments) {
            // A missing entry gives its key here; Unity's package answers with its
            // missing-translation message by default.
            string key = tableEntryReference.Key ?? "";
            if (arguments == null || arguments.Count == 0 || key.IndexOf('{') < 0) return key;
            try {
                var args = new object[arguments.Count];
                arguments.CopyTo(args, 0);
                return string.Format(key, args);
            } catch (FormatException) {
                return key;
            }
        }
    }
}

namespace UnityEngine.Localization.Components {
    /// <summary>The component that shows a LocalizedString in a text field; nothing of it is called here.</summary>
    public partial class LocalizeStringEvent : MonoBehaviour { }
}

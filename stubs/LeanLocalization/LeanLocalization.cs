// Stand-in for Lean Localization (Lean.Localization): the translations come from the game's data file
// Resources/Localization/translations.json, { "languages": [..], "entries": [{ "key": .., "values": [.. one per
// language] }] }; the current language is kept in PlayerPrefs as Lean does; "{Token}" in a translation is replaced
// by the value of the tokens LeanToken of that name. Without the file (or the key) a text is its fallback, else its key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Lean.Localization
{
    public class LeanLocalization : MonoBehaviour
    {
        const string PrefsKey = "LeanLocalization.CurrentLanguage";
        static List<string> languages;
        static Dictionary<string, string[]> entries;
        static string current;
        static string loadedFor;

        /// <summary>Raised when translations change (a language set, a token value set, UpdateTranslations).</summary>
        public static event Action OnLocalizationChanged;

        public static string CurrentLanguage
        {
            get { Load(); return current; }
            set => SetCurrentLanguageAll(value);
        }

        public static string GetFirstCurrentLanguage() => CurrentLanguage;

        public static void SetCurrentLanguageAll(string newLanguage)
        {
            Load();
            if (current == newLanguage) return;
            current = newLanguage;
            PlayerPrefs.SetString(PrefsKey, newLanguage);
            UpdateTranslations();
        }

        public static string GetTranslationText(string name, string fallback = null, bool replaceTokens = true)
        {
            Load();
            string text = null;
            int index = languages.IndexOf(current);
            if (name != null && entries.TryGetValue(name, out var values) && index >= 0 && index < values.Length && !string.IsNullOrEmpty(values[index])) text = values[index];
            text ??= fallback ?? name;
            return replaceTokens ? LeanToken.Replace(text) : text;
        }

        public static void UpdateTranslations(bool forceUpdate = true) => OnLocalizationChanged?.Invoke();

        static void Load()
        {
            // Loaded once per data folder, as once per run of the game (tests run many in one process).
            if (entries != null && loadedFor == Application.persistentDataPath) return;
            loadedFor = Application.persistentDataPath;
            languages = new List<string>();
            entries = new Dictionary<string, string[]>();
            var file = Resources.Load<TextAsset>("Localization/translations");
            if (file != null)
            {
                using var doc = JsonDocument.Parse(file.text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                var root = doc.RootElement;
                if (root.TryGetProperty("languages", out var langs)) languages = langs.EnumerateArray().Select(l => l.GetString()).ToList();
                if (root.TryGetProperty("entries", out var list))
                    foreach (var e in list.EnumerateArray())
                        entries[e.GetProperty("key").GetString()] = e.TryGetProperty("values", out var v) ? v.EnumerateArray().Select(x => x.GetString()).ToArray() : Array.Empty<string>();
            }
            string saved = PlayerPrefs.GetString(PrefsKey, "");
            current = saved != "" ? saved : languages.FirstOrDefault() ?? "English";
        }
    }

    /// <summary>A named value ("{Name}" in translations); its name is its GameObject's name, as in Lean.</summary>
    public class LeanToken : MonoBehaviour
    {
        static readonly List<LeanToken> tokens = new List<LeanToken>();
        string value = "";

        public string Value
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value ?? "";
                LeanLocalization.UpdateTranslations();
            }
        }

        public void SetValue(string newValue) => Value = newValue;
        public void SetValue(int newValue) => Value = newValue.ToString();

        void OnEnable() { if (!tokens.Contains(this)) tokens.Add(this); }
        void OnDisable() => tokens.Remove(this);

        internal static string Replace(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) return text;
            foreach (var t in tokens)
                if (t && !string.IsNullOrEmpty(t.name)) text = text.Replace("{" + t.name + "}", t.value);
            return text;
        }
    }
}

// Small working replacement for SmartLocalization (text lookup by key for the current language).
// A language's texts are the TextAsset "Localization/Language.<culture code>" under Resources (for
// example Localization/Language.da-DK): one "key=value" a line, "\n" in a value standing for a line
// break, lines starting with '#' ignored. An array text (GetTextArray) is one value whose entries are
// separated by '|'. A key without a text, and every key of a language without a file, answers with
// the key itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager : MonoBehaviour
    {
        public const string ResourceFolder = "Localization";
        public const string ResourcePrefix = "Language.";
        private const char ArraySeparator = '|';

        private static LanguageManager instance;

        /// <summary>The loaded texts, shared by every manager (the one Instance and any added by a container).</summary>
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>The one language manager; created on a new GameObject when none exists yet.</summary>
        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var created = new GameObject("LanguageManager").AddComponent<LanguageManager>();
                    if (instance == null)
                    {
                        instance = created;
                    }
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Loads the texts of the culture code, replacing the current ones. A language without texts
        /// in Resources logs a warning and leaves no texts, so keys answer themselves.
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            texts.Clear();
            var asset = string.IsNullOrEmpty(languageCode) ? null : Resources.Load<TextAsset>(ResourcePath(languageCode));
            if (asset == null)
            {
                Debug.LogWarning("SmartLocalization: no texts for language '" + languageCode + "' (Resources/" + ResourcePath(languageCode) + "); keys answer themselves");
                return;
            }
            foreach (var rawLine in asset.text.Split('\n'))
            {
                var line = rawLine.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int separator = line.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }
                texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\n", "\n");
            }
        }

        /// <summary>The text of the key, or the key itself when the language has no text for it.</summary>
        public string GetTextValue(string key)
        {
            if (key != null && texts.TryGetValue(key, out var value))
            {
                return value;
            }
            return key;
        }

        /// <summary>The text of the key with its {0}, {1}... placeholders filled from the arguments.</summary>
        public string GetTextValueFormatted(string key, params object[] args)
        {
            var format = GetTextValue(key);
            if (format == null)
            {
                return null;
            }
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>The '|'-separated entries of the key's text; the key itself as one entry when there is no text.</summary>
        public string[] GetTextArray(string key)
        {
            return GetTextValue(key)?.Split(ArraySeparator) ?? new string[0];
        }

        private static string ResourcePath(string languageCode)
        {
            return ResourceFolder + "/" + ResourcePrefix + languageCode;
        }
    }
}

using System;
using System.Collections.Generic;
using SmartLocalization;
using SytaRen.Loading;
using UnityEngine;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Program-wide helpers: the language setting and the reading of configuration resources.
    /// The two resources read with a key (InternalSafeConfig and TobiiApplicationKey) are hidden
    /// from this build: their members log that and answer null, as a missing resource does.
    /// </summary>
    public static class DRASATORExtensions
    {
        /// <summary>
        /// Names the task in stack traces, e.g. LoadingTask("OnLogin" #3).
        /// </summary>
        public static string CallstackPrint(this LoadingTask task)
        {
            return $"{nameof(LoadingTask)}(\"{task.Id}\" #{task.Number})";
        }

        public static void SetLanguage(LanguageManager language, string languageCode)
        {
            language.ChangeLanguage(languageCode);
        }

        /// <summary>
        /// The content of a resource read with a key is hidden, so this logs that and returns null.
        /// </summary>
        public static byte[] DecryptBytes(TextAsset asset, string key)
        {
            Debug.LogWarning($"The resource \"{key}\" is hidden in this build; it is not read.");
            return null;
        }

        /// <summary>
        /// The content of a resource read with a key is hidden, so this logs that and returns null.
        /// </summary>
        public static Dictionary<string, string> ToConfigDict(this TextAsset asset, string key)
        {
            Debug.LogWarning($"The resource \"{key}\" is hidden in this build; it is not read.");
            return null;
        }

        /// <summary>
        /// Reads plain "key=value" lines. Keys and values are trimmed; empty lines, lines starting
        /// with '#' and lines without '=' are skipped. A later key replaces an earlier one.
        /// </summary>
        public static Dictionary<string, string> ToConfigDict(this TextAsset asset)
        {
            var result = new Dictionary<string, string>();
            foreach (var rawLine in asset.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var line = rawLine.Trim();
                var separator = line.IndexOf('=');
                if (line.StartsWith("#") || separator <= 0)
                {
                    continue;
                }
                result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return result;
        }
    }
}

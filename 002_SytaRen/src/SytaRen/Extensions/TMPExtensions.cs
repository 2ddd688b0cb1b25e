using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SmartLocalization;
using TMPro;
using UnityEngine;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Helpers on TextMesh Pro texts, input fields and drop-downs. Drop-down options made by
    /// SetOptions carry the item they were made from as their tag.
    /// </summary>
    public static class TMPExtensions
    {
        private const string FONT_FOLDER = "Fonts/";
        private static readonly Regex RICH_TEXT_TAG = new Regex("<[^>]*>");

        /// <summary>
        /// Does nothing without a label; a null text shows as empty.
        /// </summary>
        public static void SetTextSafe(this TMP_Text label, string text)
        {
            if (label != null)
            {
                label.text = text ?? string.Empty;
            }
        }

        /// <summary>
        /// Turns one style on or off and leaves the others as they are.
        /// </summary>
        public static void SetFontStyle(this TMP_Text label, FontStyles style, bool isOn)
        {
            label.fontStyle = isOn ? label.fontStyle | style : label.fontStyle & ~style;
        }

        public static void SetBold(this TMP_Text label, bool isBold)
        {
            label.SetFontStyle(FontStyles.Bold, isBold);
        }

        public static bool IsBold(this TMP_Text label)
        {
            return (label.fontStyle & FontStyles.Bold) == FontStyles.Bold;
        }

        public static bool IsItalic(this TMP_Text label)
        {
            return (label.fontStyle & FontStyles.Italic) == FontStyles.Italic;
        }

        public static void SetItalic(this TMP_Text label, bool isItalic)
        {
            label.SetFontStyle(FontStyles.Italic, isItalic);
        }

        /// <summary>
        /// Sets the font asset of that name from Resources/Fonts; a name with no asset leaves the font.
        /// </summary>
        public static void SetFontResource(this TMP_Text label, string fontName)
        {
            TMP_FontAsset font = Resources.Load<TMP_FontAsset>(FONT_FOLDER + fontName);
            if (font == null)
            {
                Debug.LogWarningFormat("Font asset \"{0}\" not found in Resources/{1}.", fontName, FONT_FOLDER);
                return;
            }
            label.font = font;
        }

        /// <summary>
        /// The text without its rich text tags.
        /// </summary>
        public static string GetVisibleText(this TMP_Text label)
        {
            return label.text == null ? string.Empty : RICH_TEXT_TAG.Replace(label.text, string.Empty);
        }

        public static void SetPlaceholder(this TMP_InputField input, string text)
        {
            (input.placeholder as TMP_Text).SetTextSafe(text);
        }

        /// <summary>
        /// The field takes whole numbers only; a number below minValue is raised to it when the
        /// edit ends.
        /// </summary>
        public static void SetNumberInputType(this TMP_InputField input, int minValue)
        {
            input.contentType = TMP_InputField.ContentType.IntegerNumber;
            input.onEndEdit.AddListener(text =>
            {
                int value;
                if (int.TryParse(text, out value) && value < minValue)
                {
                    input.text = minValue.ToString();
                }
            });
        }

        public static bool IsSelected(this TMP_InputField input)
        {
            return input.isFocused;
        }

        /// <summary>
        /// Replaces the options with one per item, showing toText(item). With keepSelection the
        /// option whose tag equals the old choice's stays chosen.
        /// </summary>
        public static void SetOptions<T>(this TMP_Dropdown dropdown, IEnumerable<T> items, Func<T, string> toText, bool keepSelection = true)
        {
            dropdown.SetOptions(items, toText, null, keepSelection);
        }

        /// <summary>
        /// As SetOptions, and styleItem styles the label showing the chosen item, e.g. in its font.
        /// </summary>
        public static void SetOptions<T>(this TMP_Dropdown dropdown, IEnumerable<T> items, Func<T, string> toText, Action<T, TMP_Text> styleItem, bool keepSelection)
        {
            ReplaceOptions(dropdown, items.Select(i => new TaggedOptionData(toText(i), i)), keepSelection);
            if (styleItem != null)
            {
                dropdown.onValueChanged.AddListener(index => StyleCaption(dropdown, styleItem));
                StyleCaption(dropdown, styleItem);
            }
        }

        /// <summary>
        /// Options from (text, tag) pairs.
        /// </summary>
        public static void SetOptions(this TMP_Dropdown dropdown, IEnumerable<Tuple<string, object>> options, bool keepSelection)
        {
            ReplaceOptions(dropdown, options.Select(o => new TaggedOptionData(o.Item1, o.Item2)), keepSelection);
        }

        public static void SetOptions(this TMP_Dropdown dropdown, Tuple<string, object> option, bool keepSelection)
        {
            dropdown.SetOptions(new[] { option }, keepSelection);
        }

        /// <summary>
        /// Options for texts, each tagged with its text.
        /// </summary>
        public static void SetOptions(this TMP_Dropdown dropdown, IEnumerable<string> texts)
        {
            dropdown.SetOptions(texts, t => t);
        }

        /// <summary>
        /// Options for the values from to to of the enum, tagged with the value; the text of a value
        /// is the language text of "enum.typename.number", e.g. "enum.fromrule.1".
        /// </summary>
        public static void SetEnumOptionsLocalized<TEnum>(this TMP_Dropdown dropdown, int from, int to) where TEnum : struct
        {
            dropdown.SetOptions(
                Enumerable.Range(from, to - from + 1).Select(v => (TEnum)Enum.ToObject(typeof(TEnum), v)),
                v => LanguageManager.Instance.GetTextValue(GetEnumKey(v)));
        }

        /// <summary>
        /// The language key of an enum value, as SetEnumOptionsLocalized names it.
        /// </summary>
        public static string GetEnumKey<TEnum>(TEnum value) where TEnum : struct
        {
            return $"enum.{typeof(TEnum).Name}.{Convert.ToInt32(value)}".ToLowerInvariant();
        }

        /// <summary>
        /// The tag of the chosen option, or null when nothing is chosen.
        /// </summary>
        public static object GetTag(this TMP_Dropdown dropdown)
        {
            if (dropdown.value < 0 || dropdown.value >= dropdown.options.Count)
            {
                return null;
            }
            return (dropdown.options[dropdown.value] as TaggedOptionData)?.Tag;
        }

        public static T GetTag<T>(this TMP_Dropdown dropdown)
        {
            return (T)dropdown.GetTag();
        }

        /// <summary>
        /// Chooses the first option whose tag equals tag; the choice stays when none does.
        /// </summary>
        public static void SetValueByTag(this TMP_Dropdown dropdown, object tag)
        {
            int index = dropdown.options.FindIndex(o => Equals((o as TaggedOptionData)?.Tag, tag));
            if (index >= 0)
            {
                dropdown.value = index;
            }
        }

        private static void ReplaceOptions(TMP_Dropdown dropdown, IEnumerable<TaggedOptionData> options, bool keepSelection)
        {
            object selected = keepSelection ? dropdown.GetTag() : null;
            dropdown.options = options.Cast<TMP_Dropdown.OptionData>().ToList();
            if (selected != null)
            {
                dropdown.SetValueByTag(selected);
            }
        }

        private static void StyleCaption<T>(TMP_Dropdown dropdown, Action<T, TMP_Text> styleItem)
        {
            object tag = dropdown.GetTag();
            if (tag is T && dropdown.captionText != null)
            {
                styleItem((T)tag, dropdown.captionText);
            }
        }

        private class TaggedOptionData : TMP_Dropdown.OptionData
        {
            public object Tag { get; }

            public TaggedOptionData(string text, object tag) : base(text)
            {
                Tag = tag;
            }
        }
    }
}

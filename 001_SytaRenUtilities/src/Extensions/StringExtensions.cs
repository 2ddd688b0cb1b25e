using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SytaRen.Utilities.Extensions
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExtensions
    {
        private const string VOWELS = "aeiouyæøåäöüéèêáàíìóòúù";

        /// <summary>
        /// At most maxLength characters from the start.
        /// </summary>
        public static string Truncate(this string str, int maxLength)
        {
            if (str == null || str.Length <= maxLength)
            {
                return str;
            }
            return str.Substring(0, maxLength);
        }

        /// <summary>
        /// Removes the prefix once when the text starts with it.
        /// </summary>
        public static string TrimStart(this string str, string prefix)
        {
            return str.StartsWith(prefix) ? str.Substring(prefix.Length) : str;
        }

        /// <summary>
        /// Substring clipped to the text, so a start or length outside it gives the part that
        /// exists (possibly empty) instead of throwing.
        /// </summary>
        public static string SubstringSafe(this string str, int startIndex, int length)
        {
            if (str == null)
            {
                return null;
            }
            int start = Math.Min(Math.Max(startIndex, 0), str.Length);
            int end = Math.Min(Math.Max(startIndex + length, start), str.Length);
            return str.Substring(start, end - start);
        }

        public static bool EndsWithAny(this string str, params string[] endings)
        {
            return endings.Any(e => str.EndsWith(e));
        }

        /// <summary>
        /// Removes every character that matches.
        /// </summary>
        public static string Remove(this string str, Func<char, bool> predicate)
        {
            return new string(str.Where(c => !predicate(c)).ToArray());
        }

        /// <summary>
        /// Puts the characters the replacer gives in place of each character.
        /// </summary>
        public static string Replace(this string str, Func<char, IEnumerable<char>> replacer)
        {
            return new string(str.SelectMany(replacer).ToArray());
        }

        public static string RemoveWhitespace(this string str)
        {
            return str.Remove(char.IsWhiteSpace);
        }

        /// <summary>
        /// First letter of every word upper case, e.g. "anna berg" gives "Anna Berg".
        /// </summary>
        public static string ToTitleCase(this string str)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
        }

        /// <summary>
        /// Words joined with their first letters upper case, e.g. "march" gives "March" and
        /// "reading help" gives "ReadingHelp".
        /// </summary>
        public static string ToPascalCase(this string str)
        {
            var words = str.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Select(w => char.ToUpper(w[0]) + w.Substring(1)));
        }

        /// <summary>
        /// True for a letter that is not a vowel (Danish vowels included).
        /// </summary>
        public static bool IsConsonant(this char c)
        {
            return char.IsLetter(c) && VOWELS.IndexOf(char.ToLower(c)) < 0;
        }
    }
}

/*
 * Converts book text to and from a flat list of word and tag tokens and splits that list into
 * sentences. StringToTokens collapses whitespace and cuts the text into bare words and bracketed
 * tags. TokensToString joins tokens back with spaces and ends the line after a page tag. The
 * TOKEN_ strings are built by BBToken, so equality checks compare against its exact ToString form.
 * SeparateSentencesBBCode cuts the stream at structural tags, drops all tags, and hands the
 * remaining words to TextUtilities for sentence splitting.
 */
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SytaRen.Utilities.Ejrbook
{
    public static class DrasatorBookUtils
    {
        /// <summary>
        /// Each is an open tag with no value; for example, TOKEN_PAGE is "[page]".
        /// </summary>
        public static string TOKEN_PAGE { get; } = new BBToken("page", false).ToString();
        public static string TOKEN_BREAK { get; } = new BBToken("br", false).ToString();
        public static string TOKEN_SENTENCE_END { get; } = new BBToken("sen_end", false).ToString();
        public static string TOKEN_CHOICE { get; } = new BBToken("choice", false).ToString();

        public static IEnumerable<string> GetImageToken(string key)
        {
            // Example: GetImageToken(" cat ") yields [img="cat"] followed by "[/img]".
            return new[] { new BBToken("img", key.Trim()).ToString(), new BBToken("img", true).ToString() };
        }

        public static string GetChoiceToken(string key)
        {
            return new BBToken("choice", key.Trim()).ToString();
        }

        public static bool IsControlToken(string token)
        {
            return BBToken.IsToken(token);
        }


        public static bool IsBreakToken(string token)
        {
            // Plain string equality, so only the exact text "[br]" counts.
            return token == TOKEN_BREAK;
        }

        public static bool IsPageToken(string token)
        {
            return token == TOKEN_PAGE;
        }

        public static IEnumerable<string> GetTextOnly(IEnumerable<string> tokens)
        {
            HashSet<string> isInScopes = new HashSet<string>();
            foreach (string t in tokens)
            {
                BBToken bbToken = BBToken.Parse(t);

                // Any string that parses as a tag is withheld; every other token is yielded in its
                // original order.
                if (bbToken != null)
                {
                    if (bbToken.IsClosed)
                    {
                        isInScopes.Remove(bbToken.Name);
                    }
                    else
                    {
                        isInScopes.Add(bbToken.Name);
                    }
                }
                else
                {
                    yield return t;
                }
            }
        }

        static readonly Regex spaceRegex = new Regex(@"\s+|\t+|\n+|\r+");
        static readonly Regex tokenizer = new Regex(@"[^ \[\]\s]+|\[.+?\]");
        public static IEnumerable<string> StringToTokens(string input)
        {
            // Every whitespace run becomes one space, so line breaks never reach the tokens.
            string cleaned = spaceRegex.Replace(input, " ");
            // A match is either a run of characters other than spaces and brackets, or a bracketed
            // tag taken lazily up to the first ']'. Example: "Hi [b]there[/b]" gives "Hi", "[b]",
            // "there", "[/b]".
            var ret = tokenizer.Matches(cleaned)
                .Cast<Match>()
                .Select(m => m.Value.Trim())
                .Where(s => !string.IsNullOrEmpty(s)).ToList();
            return ret;
        }

        public static string TokensToString(IEnumerable<string> tokens)
        {
            string pageToken = new BBToken("page", false).ToString();
            // Page tokens get a trailing newline before all tokens are joined with spaces.
            return tokens.BuildString(t => BreakAfterPage(t, pageToken), " ");
        }

        static string BreakAfterPage(string token, string pageToken)
        {
            if (token == pageToken)
            {
                return token + '\n';
            }
            else
            {
                return token;
            }
        }

        public static IEnumerable<IEnumerable<string>> SeparateSentencesBBCode(this IEnumerable<string> wordTokens)
        {
            // Only tags with these names close a group; b, i, br and choice stay inside the
            // running text.
            List<string> matches = new List<string> { "page", "img", "sen_end", "list", "*", "h1" };
            //Does not account for other scopes being broken, these should probably be forbidden (and detected).
            var superParagraphs = wordTokens.BatchAfter(s => BBToken.IsToken(s) && matches.Contains(BBToken.Parse(s).Name));
            // Sentences with no words are removed, and ToList runs the whole chain once.
            var sentences = superParagraphs.Select(GetTextOnly).SelectMany(TextUtilities.SeparateSentences).Where(l => l.Count() > 0).ToList();
            return sentences;
        }
    }
}

/*
 * Represents one BBCode-style tag such as [b], [/b] or [img="key"], parsed from text by character
 * position and written back by ToString. A static name table maps tag names to Tokens bit flags,
 * so ApplyToken can fold a run of open and close tags into one combined style value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SytaRen.Utilities.BBCode
{
    public class BBToken
    {
        static readonly Regex regexBBToken = new Regex(@"\[\/?([^=\]]+)(=""(.*)"")?\]");

        public const string PAGE = "page";
        public const string SENTENCE_END = "sen_end";
        public const string BREAK_LINE = "br";
        public const string IMAGE = "img";
        public const string HEADER = "h1";
        public const string BOLD = "b";
        public const string ITALIC = "i";
        public const string LIST = "list";
        public const string LIST_POINT = "*";
        public const string CHOICE = "choice";
        public const string CHOICE_IMG = "choice-img";

        /// <summary>
        /// TokenStrings and TokenValues are parallel arrays: the name at position n maps to the
        /// flag at position n, so both must be edited together. Strong and RightContent have no
        /// name entry, so ApplyToken never sets or clears them.
        /// </summary>
        static readonly string[] TokenStrings = new[] { PAGE, SENTENCE_END, BREAK_LINE, IMAGE, HEADER, BOLD, ITALIC, LIST, LIST_POINT, CHOICE, CHOICE_IMG };
        static readonly Tokens[] TokenValues =
            new[] { Tokens.Page, Tokens.NewSentense, Tokens.NewLine, Tokens.Image, Tokens.Header,
                Tokens.Bold, Tokens.Italic, Tokens.List, Tokens.ListPoint, Tokens.Choice, Tokens.ChoiceImg};

        /// <summary>
        /// Returns the shared array itself, so a caller writing into it changes the lookup
        /// ApplyToken uses.
        /// </summary>
        public static string[] GetAllTokenNames()
        {
            return TokenStrings;
        }

        /// <summary>
        /// Each main member is a distinct bit, so several styles can be held in one value at once.
        /// </summary>
        [Flags]
        public enum Tokens
        {
            None = 0,
            Page = 1 << 0,
            NewSentense = 1 << 1,
            NewLine = 1 << 2,

            Image = 1 << 3,

            Header = 1 << 4,
            Bold = 1 << 5,
            Italic = 1 << 6,
            List = 1 << 7,
            ListPoint = 1 << 8,
            Choice = 1 << 9,
            ChoiceImg = 1 << 10,
            Strong = 1 << 11,
            RightContent = 1 << 12,

            // Names the page layout reads the same flags by.
            bold = Bold,
            italic = Italic,
            strong = Strong,
            richTextRight = RightContent
        }

        public static Tokens ApplyToken(Tokens tokens, string tokenName, bool isClosed)
        {
            // Example: ApplyToken(Tokens.Bold, "i", false) finds "i" at index 6 and returns
            // Bold|Italic. ApplyToken(that, "b", true) then clears the bold bit, leaving Italic. A
            // name not in the table returns the input unchanged.
            int index = Array.IndexOf(TokenStrings, tokenName);
            if (index < 0)
            {
                return tokens;
            }
            else if (isClosed)
            {
                return tokens & (~TokenValues[index]);
            }
            else
            {
                return tokens | TokenValues[index];
            }
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
        public bool IsClosed { get; private set; }

        public BBToken(string name, bool isClosed)
        {
            Name = name;
            Value = null;
            IsClosed = isClosed;
        }

        public BBToken(string name, string value)
        {
            Name = name;
            Value = value;
            IsClosed = false;
        }


        /// <summary>
        /// Returns null for anything IsToken rejects. Otherwise the tag is split by position:
        /// valued, closing, or plain open.
        /// </summary>
        public static BBToken Parse(string token)
        {
            if (IsToken(token))
            {
                //Is long representation?
                //[tag=")"]...[/tag]
                if (token[token.Length - 2] == '"' && token.IndexOf("=\"") >= 0)
                {
                    int tagSep = token.IndexOf("=\"");
                    return new BBToken(token.Substring(1, tagSep - 1), token.Substring(tagSep + 2, token.Length - tagSep - 4));
                }
                // Is closed?
                //[/tag]
                else if (token[1] == '/')
                {
                    return new BBToken(token.Substring(2, token.Length - 3), true);
                }
                //Is open
                //[tag]
                else
                {
                    // Example: "[b]" gives Substring(1, 1) = "b", marked open.
                    return new BBToken(token.Substring(1, token.Length - 2), false);
                }
            }

            return null;
        }

        public static bool IsToken(string token)
        {
            // Needs at least three characters, so "[]" is not a token.
            return token != null && token.Length > 2 && token[0] == '[' && token[token.Length - 1] == ']';
        }

        //e.g. [/img] or [ ... /]
        private static bool IsClosedToken(string token)
        {
            return IsToken(token) && (token[1] == '/' || token[token.Length - 2] == '/');
        }

        public override string ToString()
        {
            // Example: a closed "b" prints "[/b]" and an open "img" with value "cat" prints
            // [img="cat"]. Both parse back to the same name, value and state.
            string exPart = string.IsNullOrEmpty(Value) ? string.Empty : string.Format("=\"{0}\"", Value);
            return string.Format("[{2}{0}{1}]", Name, exPart, IsClosed ? "/" : string.Empty);
        }
    }
}

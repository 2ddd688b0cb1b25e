/*
 * One measured word on a page: its rectangle, per-character widths for the raw text, the cleaned
 * word inside that raw text, font data, and the word and token indexes. The width helpers find the
 * clean word inside the raw word with IndexOf and sum the character widths of the extra characters
 * around it. CharacterWidths therefore needs one entry per raw character. Identity rests on
 * TokenIndex alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Utilities;

namespace SytaRen.TransferModel.Book
{
    public class WordMeasure : IMeasuredObject
    {
    	[JsonIgnore]
		public PageLayout Parent { get; internal set; }

        public WordMeasure (string word, string wordRaw, int wordIndex, int tokenIndex, int fontSize, bool isBold, bool isItalic, JsonRect rect, List<float> charWidths)
        {
            this.Word = word;
            this.WordRaw = wordRaw;
            this.WordIndex = wordIndex;
            this.TokenIndex = tokenIndex;
            this.FontSize = fontSize;
            this.IsBold = isBold;
            this.IsItalic = isItalic;

            this.Rect = rect;
            this.CharacterWidths = charWidths;
        }
        public WordMeasure() {}

        [JsonProperty("rect")]
        public JsonRect Rect { get; set; }

        [JsonProperty("char_w")]
        public List<float> CharacterWidths { get; set; }

        [JsonProperty("word")]
        public string Word { get; set; } // The clean version of the word

        [JsonProperty("raw")]
        public string WordRaw { get; set; }

        [JsonProperty("index")]
        public int WordIndex { get; set;}

        [JsonProperty("token")]
        public int TokenIndex { get; set;}

        [JsonProperty("font_size")]
        public int FontSize { get; set;}

        [JsonProperty("b")]
        public bool IsBold { get; set;}

        [JsonProperty("i")]
        public bool IsItalic { get; set;}

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("WordMeasure:[word=");
            sb.Append(Word);
            sb.Append(" tokenIndex=");
            sb.Append(TokenIndex);
            sb.Append(" index=");
            sb.Append(WordIndex);
            sb.Append(" rect=");
            sb.Append(Rect);
            sb.Append("]");
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            return TokenIndex;
        }

        public override bool Equals(object obj)
        {
            // Compares hashes, which are the TokenIndex, so two measures of the same type with
            // equal TokenIndex count as equal whatever their other fields hold.
            return obj != null &&
                this.GetType().Equals(obj.GetType()) &&
                this.GetHashCode().Equals(obj.GetHashCode());
        }

        public float GetUnCleanWidth()
        {
            float result = 0;
            if (this.Word != this.WordRaw)
            {
                // Sums the widths of raw characters before and after the clean word: for raw (dog)
                // the word dog starts at 1, so widths at indexes 0 and 4 are added.
                var startIndex = this.WordRaw.IndexOf(this.Word);
                for (int i = 0; i < startIndex; i ++)
                {
                    result += this.CharacterWidths[i];
                }

                for (int i = startIndex + this.Word.Length; i < this.WordRaw.Length; i ++)
                {
                    result += this.CharacterWidths[i];
                }

            }
            return result;
        }

        public float GetCleanOffset(float marginX)
        {
            // When the raw and clean text are equal, or the clean word is empty, the result falls
            // back to marginX.
            if (this.Word == this.WordRaw)
            {
                return marginX;
            }
            else if (this.Word == "")
            {
                return marginX;
            }
            else
            {
                var startIndex = this.WordRaw.IndexOf(this.Word);
                // Leading extra characters replace the margin: raw (dog returns the width at index
                // 0, while a clean word at the very start returns marginX.
                if (startIndex > 0)
                {
                    float result = 0;
                    for (int i = 0; i < startIndex; i ++)
                    {
                        result += this.CharacterWidths[i];
                    }
                    return result;
                }

                return marginX;
            }
        }

        public float GetCleanWidth(float marginX, float marginZ)
        {
            if (this.Word == this.WordRaw)
            {
                // Without extra characters, the margins on both sides come off the full rectangle
                // width.
                return this.Rect.Width - marginX - marginZ;
            }
            else if (this.Word == "")
            {
                return 0;
            }
            else
            {
                var startIndex = this.WordRaw.IndexOf(this.Word);
                var unCleanWidth = GetUnCleanWidth();
                // A margin is subtracted only on a side where the clean word reaches the raw edge:
                // raw dog, with word dog gives Rect.Width minus the width at index 3 minus
                // marginX.
                if (startIndex == 0)
                {
                    unCleanWidth += marginX;
                }

                if (startIndex + this.Word.Length == this.WordRaw.Length)
                {
                    unCleanWidth += marginZ;
                }

                return this.Rect.Width - unCleanWidth;
            }
        }
    }
}

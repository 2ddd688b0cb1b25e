/*
 * Layout of one book page as stored in JSON. It holds the measured words, buttons that carry their
 * own words, an image rectangle, content keys, the token range the page covers, and words keyed by
 * word index and help type. After deserialization, each plain word and each center word gets its
 * Parent set to the page. Lookups by word index go through AllWords, a list built on first use
 * from the page words followed by each button's words. WordHelpPair serves both as a dictionary
 * key and as its own string converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.TransferModel.Basic;
using PridaVia.Enum;
using SytaRen.TransferModel.Planning;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;

namespace SytaRen.TransferModel.Book
{
    public class PageLayout
    {
        [JsonIgnore]
        private List<WordMeasure> _allWords;

		[JsonIgnore]
        public BookLayout Parent { get; set; }

        public PageLayout()
        {
            // The default bounds (-1,-1) match no token index except -1 in ContainsToken.
            TokenBounds = new JsonTuple<int, int>(-1, -1);
            this.Words = new List<WordMeasure>();
            Buttons = new List<ButtonMeasure>();
            CenterWords = new Dictionary<WordHelpPair, WordMeasure>();
        }

        [JsonProperty("is_last", Order = 0)]
        public bool IsLastPage { get; set; }

        /// <summary>
        /// Order value: Determines the order of serialization. Properties with higher order values will be serialized after those with lower order values.
        /// </summary>
        [JsonProperty("token_bounds", Order = 3)]
        public JsonTuple<int, int> TokenBounds { get; set; }

        [JsonProperty("words", Order = 4)]
        public List<WordMeasure> Words { get; set; }

        [JsonProperty("buttons", Order = 4)]
        public List<ButtonMeasure> Buttons { get; set; }

        [JsonProperty("imageRect", Order = 2)]
        public JsonRect ImageRect { get; set; }

        [JsonProperty("contentType", Order = 1)]
        public SlotContentType ContentType { get; set; }

        [JsonProperty("imageKey", Order = 1)]
        public string ImageKey { get; set; }


        [JsonProperty("contentKey", Order = 1)]
        public string ContentKey { get; set; }

        [JsonProperty("leftContentType", Order = 1)]
        public SlotContentType? LeftContentType { get; set; }

        [JsonProperty("leftContentKey", Order = 1)]
        public string LeftContentKey { get; set; }

        /// <summary>
        /// Dictionary between word index and measure. Key is class using the WordHelpPair type converter to make this serializeable.
        /// </summary>
        [JsonProperty("centerWords", Order = 5)]
        public Dictionary<WordHelpPair, WordMeasure> CenterWords { get; set; }

        [JsonProperty("endTokens", Order = 6)]
        public long? EndTokens { get; set; }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Restores the back-links, which JsonIgnore keeps out of the JSON; button words are
            // not touched here.
            this.Words.ForEach(w => w.Parent = this);
            CenterWords.Values.ForEach(w => w.Parent = this);
        }

        [JsonIgnore]
        public WordMeasure this[int wordIndex]
        {
            get
            {
                // Returns the first word with that index, button words included, or null when no
                // word has it.
                return AllWords
                    .FirstOrDefault(w => w.WordIndex == wordIndex);
            }
        }


		[JsonIgnore]
        public List<WordMeasure> AllWords
        {
            get
            {
                if (_allWords == null)
                {
                    _allWords = GetAllWords();
                }
                return _allWords;
            }
        }

        public bool ContainsToken(int tokenIndex)
        {
            // Both bounds are inclusive: bounds (5,9) contain tokens 5 and 9.
            return this.TokenBounds.First <= tokenIndex && this.TokenBounds.Second >= tokenIndex;
        }

        public bool IsValid()
        {
            // Checks only Words, not button words; a coordinate of exactly 0 fails, and a page
            // with no words passes.
            return Words.All(w => w.Rect.X > 0 && w.Rect.Y > 0);
        }

        public List<WordMeasure> GetAllWords()
        {
            var result = Words.ToList();
            // Page words come first, then the words of each button in button order.
            result.AddRange(Buttons.SelectMany(i => i.Words));

            return result;
        }

        public int GetMaxWordIndex(int defaultValue)
        {
            // Covers button words as well as page words, because it reads AllWords.
            return AllWords.Max(w => w.WordIndex, defaultValue);
        }

        public bool ContainsImageWithKey(string id)
        {
            // Matches the main image key or the left content key, but not ContentKey.
            return this.ImageKey == id || this.LeftContentKey == id;
        }

        [TypeConverter(typeof(WordHelpPair))]
        public class WordHelpPair : TypeConverter
        {
            [JsonProperty("wordIndex")]
            public int WordIndex { get; set; }
            [JsonProperty("help")]
            public ReadingHelpType HelpId { get; set; }

            public WordHelpPair() { }

            public WordHelpPair(int wordIndex, ReadingHelpType helpId)
            {
                this.WordIndex = wordIndex;
                this.HelpId = helpId;
            }

            public override string ToString()
            {
                // Writes the help type as its integer value, which ConvertFrom parses back into
                // the enum.
                return string.Format("WordHelpPair[{0}|{1}]", WordIndex, (int)HelpId);
            }

            public override bool Equals(object obj)
            {
                if (!(obj is WordHelpPair))
                    return false;

                var other = obj as WordHelpPair;
                if (!this.WordIndex.Equals(other.WordIndex)) return false;
                if (!this.HelpId.Equals(other.HelpId)) return false;

                return true;

            }

            public override int GetHashCode()
            {
                // Combines the same two fields that Equals compares.
                return WordIndex.GetHashCode() ^ HelpId.GetHashCode();
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context,
                    CultureInfo culture, object value)
            {
                WordHelpPair result = null;
                try
                {
                    string strValue = value as string;
                    // Tracing WordHelpPair[12|3]: the word index runs from position 13, just after
                    // '[', up to the '|' at 15, giving 12. The help part runs from 16 to just
                    // before the final character, giving 3.
                    int startWordIndex = strValue.IndexOf('[') + 1;
                    int seperatorIndex = strValue.IndexOf('|');
                    string strWordIndex = strValue.Substring(startWordIndex, seperatorIndex - startWordIndex);
                    string strHelpIndex = strValue.Substring(seperatorIndex + 1, strValue.Length - seperatorIndex - 2);
                    var helpIndex = int.Parse(strHelpIndex);
                    // Any parse failure lands in the catch below, and the method then returns
                    // null.
                    result = new WordHelpPair(int.Parse(strWordIndex), PrimitiveUtils.ParseEnum<ReadingHelpType>(helpIndex));
                }
                catch (Exception)
                {
                    // Dump value
                }
                return result;
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Assumes value is a WordHelpPair; destinationType is not checked.
                return (value as WordHelpPair).ToString();
            }

        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.TransferModel.Book;

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// How a reading is started, ended and shown, and which books and helps it allows.
    /// </summary>
    public class ReadingSettings
    {
        /// <summary>
        /// Where the reader starts. Free lets the reader choose (play, or continue where progress
        /// exists), as Parent does; Book starts from the beginning and Progress from the last
        /// result, as FromBegining and FromResult do. FromBegining to FromResult is the range the
        /// planning wizard offers.
        /// </summary>
        public enum FromRule
        {
            Free = 0,
            Parent = Free,
            FromBegining = 1,
            Book = FromBegining,
            Page = 2,
            FromResult = 3,
            Progress = FromResult
        }

        /// <summary>
        /// When the reading ends. The wizard's ByTime (EndValue in minutes) and ByWords (EndValue
        /// words) are the rules the book checks as TimeReached and WordIndexReached; the locked
        /// book preview's ReachPageEnd (EndValue pages) is the book's PageReached.
        /// </summary>
        public enum TerminationRule
        {
            ByTime = 0,
            TimeReached = ByTime,
            ByWords = 1,
            WordIndexReached = ByWords,
            BySelection = 2,
            PageReached = 3,
            ReachPageEnd = PageReached
        }

        [JsonProperty(PropertyName = "start_rule")]
        public FromRule StartRule { get; set; }

        [JsonProperty(PropertyName = "start_value")]
        public int? StartValue { get; set; }

        [JsonProperty(PropertyName = "end_rule")]
        public TerminationRule EndRule { get; set; }

        [JsonProperty(PropertyName = "end_value")]
        public int? EndValue { get; set; }

        [JsonProperty(PropertyName = "help")]
        public List<ReadingHelpType> AllowedHelp { get; set; }

        [JsonProperty(PropertyName = "books")]
        public List<long> BookOptions { get; set; }

        [JsonProperty(PropertyName = "web_books")]
        public List<long> WebBookOptions { get; set; }

        [JsonProperty(PropertyName = "font")]
        public string Font { get; set; }

        [JsonProperty(PropertyName = "font_size")]
        public int FontSize { get; set; }

        /// <summary>
        /// Titles of the known books among BookOptions, joined with ", ".
        /// </summary>
        public string GetBooksTitle(IEnumerable<PlannedReading> readings, IEnumerable<BookInfo> books)
        {
            if (BookOptions == null || books == null)
            {
                return string.Empty;
            }
            return string.Join(", ", books.Where(b => BookOptions.Contains(b.Id) && b.Metadata != null).Select(b => b.Metadata.Title));
        }
    }
}

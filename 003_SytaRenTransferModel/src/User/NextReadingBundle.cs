using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.User
{
    public class NextReadingBundle
    {
        [JsonProperty(PropertyName = "user_id")]
        public long UserId { get; set; }

        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "user_settings")]
        public UserSettings UserSettings { get; set; }

        [JsonProperty(PropertyName = "reading")]
        public PlannedReading PlannedReading { get; set; }

        [JsonProperty(PropertyName = "books")]
        public List<BookInfo> BookOptions { get; set; }

        /// <summary>
        /// Key = bookId
        /// Value = last known pageIndex
        /// </summary>
        [JsonProperty(PropertyName = "progress")]
        public Dictionary<long, int> BookProgress { get; set; }

        [JsonProperty(PropertyName = "choice_progress")]
        public List<ChoiceProgress> BookChoiceProgress { get; set; }

        /// <summary>
        /// InstitutionId is -1 until set. Lists start empty, so they stay non-null when JSON omits
        /// them. BookProgress, UserSettings and PlannedReading stay null when absent.
        /// </summary>
        public NextReadingBundle()
        {
            this.InstitutionId = -1;
            this.BookOptions = new List<BookInfo>();
            this.BookChoiceProgress = new List<ChoiceProgress>();
        }

        /// <summary>
        /// The settings that rule this reading: the planned reading's, else the user's default,
        /// else free reading of the offered books.
        /// </summary>
        public ReadingSettings GetReadingSettings()
        {
            if (PlannedReading != null && PlannedReading.Settings != null)
                return PlannedReading.Settings;
            if (UserSettings != null && UserSettings.DefaultReading != null)
                return UserSettings.DefaultReading;
            return new ReadingSettings
            {
                StartRule = ReadingSettings.FromRule.Free,
                AllowedHelp = new List<ReadingHelpType>(),
                BookOptions = BookOptions.Select(b => b.Id).ToList()
            };
        }

        /// <summary>
        /// True when the user has progress in the book, i.e. is in the middle of reading it.
        /// </summary>
        public bool IsReading(long bookId)
        {
            return BookProgress != null && BookProgress.ContainsKey(bookId);
        }
    }
}

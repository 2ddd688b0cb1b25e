using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Extensions;
using LINQ = SytaRen.Utilities.Extensions.LINQExtensions;

namespace SytaRen.TransferModel.User
{
    /// <summary>
    /// Data object which holds read statistics of a user.
    /// </summary>
    public class UserStats : IIdentity
    {

        /// <summary>
        /// Gets the unique identifier of this item. The identifier is determined in the database. This property is merely a redirection to the user Id.
        /// </summary>
        [JsonIgnore]
        public long Id 
        {
            // Reads through User, so getting or setting Id throws when User is null; the
            // constructor never creates a User, so one must be assigned or deserialized first.
            get
            {
                return User.Id;
            }
            set
            {
                User.Id = value;
            }
        }

        /// <summary>
        /// Gets the User which this statistics object is associated with.
        /// </summary>
        [JsonProperty(PropertyName="user")]
        public User User { get; set; }
        /// <summary>
        /// Gets or sets whether the user wants the server and public displays to display arrange the user name.
        /// </summary>
        [JsonProperty(PropertyName = "visible")]
        public bool IsVisible { get; set; }
        /// <summary>
        /// Gets whether the content of this statistic object has changed since the last load.
        /// </summary>
        [JsonProperty(PropertyName = "changes")]
        public bool HasChanges { get; set; }
        /// <summary>
        /// Gets the average seen words per minute.
        /// </summary>
        [JsonProperty(PropertyName = "swpm")]
        public float SeenWPM { get; set; }
        /// <summary>
        /// Gets the average presented words per minute.
        /// </summary>
        [JsonProperty(PropertyName = "pwpm")]
        public float PresentedWPM { get; set; }
        /// <summary>
        /// Gets the number of seen words.
        /// </summary>
        [JsonProperty(PropertyName = "swords")]
        public int SeenWordsCount { get; set; }
        /// <summary>
        /// Gets the number of presented words.
        /// </summary>
        [JsonProperty(PropertyName = "pwords")]
        public int PresentedWordsCount { get; set; }
        /// <summary>
        /// Gets the total time spent in seconds.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        public int TotalTime { get; set; }
        /// <summary>
        /// Gets the longest words that have been presented to the user.
        /// </summary>
        [JsonProperty(PropertyName = "longest_words")]
        public List<string> LongestPresentedWords { get; set; }
        /// <summary>
        /// Gets the misread high-frequency words that the user has assigned.
        /// </summary>
        [JsonProperty(PropertyName = "misread")]
        public List<string> MisreadWords { get; set; }
        /// <summary>
        /// Gets the adjusted number of valid encountered terms.
        /// </summary>
        [JsonProperty(PropertyName = "cor_seen")]
        public int CorrectedSeenWords { get; set; }
        /// <summary>
        /// Gets the time at which the last reading session of this user was started. Is null if the user has not read yet.
        /// </summary>
        [JsonProperty(PropertyName="last_session")]
        public DateTimeOffset? LastSession { get; set; }
        /// <summary>
        /// Gets the session identifier of the last reading session of this user. Is null if the user has not read yet.
        /// </summary>
        [JsonProperty(PropertyName = "last_session_id")]
        public long? LastSessionId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SytaRen.TransferModel.User.UserStats"/> class.
        /// </summary>
        public UserStats()
        {
            // The value -1 means no average computed yet, since a real words-per-minute rate is
            // never negative.
            SeenWPM = -1;
            PresentedWPM = -1;
            // Both lists start empty rather than null, so callers can add or enumerate before any
            // data is loaded.
            MisreadWords = new List<string>();
            LongestPresentedWords = new List<string>();
        }

        /// <summary>
        /// Equality goes by identity, so two stats objects for the same user Id are equal even if
        /// their figures differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        /// <summary>
        /// Reading Id needs a non-null User.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

    }
}

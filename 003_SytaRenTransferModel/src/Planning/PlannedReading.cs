using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// A reading a teacher plans for users, alone or as part of a group or a chain.
    /// </summary>
    public class PlannedReading : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "chain")]
        public PlannedReadingChain.ChainInfo Chain { get; set; }

        [JsonProperty(PropertyName = "group_id")]
        public long? GroupId { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public ReadingSettings Settings { get; set; }

        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "creator_id")]
        public long CreatorId { get; set; }

        [JsonProperty(PropertyName = "users")]
        public List<long> Users { get; set; }

        [JsonProperty(PropertyName = "excluded")]
        public List<long> UsersExcluded { get; set; }

        /// <summary>
        /// Users who have done the reading, with the session they did it in.
        /// </summary>
        [JsonProperty(PropertyName = "performed")]
        public Dictionary<long, long> MemberPerformed { get; set; }

        /// <summary>
        /// Id -1 marks a reading not saved yet; the lists start empty.
        /// </summary>
        public PlannedReading()
        {
            Id = -1;
            Settings = new ReadingSettings();
            Users = new List<long>();
            UsersExcluded = new List<long>();
            MemberPerformed = new Dictionary<long, long>();
        }

        public string GetTitle()
        {
            return Title ?? string.Empty;
        }

        /// <summary>
        /// The page the user starts on: StartValue under the Page rule, else the first page.
        /// </summary>
        public int GetStartPage(long userId)
        {
            if (Settings != null && Settings.StartRule == ReadingSettings.FromRule.Page && Settings.StartValue.HasValue)
            {
                return Settings.StartValue.Value;
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

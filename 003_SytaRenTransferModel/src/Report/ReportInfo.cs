/*
 * Describes as JSON what a report is built from: either a group with planned reading ids, or a
 * date range with user ids. Each of these has its own constructor, and both chain to the
 * parameterless one. Two helpers turn the basis into text, and identity goes through Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// What a report is made from: the planned readings of a group, or the sessions of users
    /// between two dates.
    /// </summary>
    public class ReportInfo : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "hidden")]
        public bool Hidden { get; set; }

        [JsonProperty(PropertyName = "creation_time")]
        public DateTimeOffset CreationTime { get; set; }

        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "creator_id")]
        public long CreatorId { get; set; }

        [JsonProperty(PropertyName = "group_id")]
        public long? GroupId { get; set; }

        [JsonProperty(PropertyName = "readings")]
        public List<long> PlannedReadingIds { get; set; }

        [JsonProperty(PropertyName = "date_start")]
        public DateTimeOffset? DateStart { get; set; }

        [JsonProperty(PropertyName = "date_end")]
        public DateTimeOffset? DateEnd { get; set; }

        [JsonProperty(PropertyName = "users")]
        public List<long> UserIds { get; set; }

        /// <summary>
        /// Both id lists start empty, so GetBasisText can read their Count even on a report that
        /// has neither kind of basis.
        /// </summary>
        public ReportInfo()
        {
            Id = -1;
            PlannedReadingIds = new List<long>();
            UserIds = new List<long>();
        }

        /// <summary>
        /// With no reading ids given, the list stays empty and GetBasisText falls back to UserIds.
        /// </summary>
        public ReportInfo(long id, long groupId, params long[] plannedReadingIds) : this()
        {
            Id = id;
            GroupId = groupId;
            PlannedReadingIds = plannedReadingIds.ToList();
        }

        /// <summary>
        /// For example, new ReportInfo(5, start, end, 7, 9) gives UserIds [7, 9] and leaves GroupId
        /// null.
        /// </summary>
        public ReportInfo(long id, DateTimeOffset dateStart, DateTimeOffset dateEnd, params long[] userIds) : this()
        {
            Id = id;
            DateStart = dateStart;
            DateEnd = dateEnd;
            UserIds = userIds.ToList();
        }

        /// <summary>
        /// The ids the report is made from: the planned readings, or else the users.
        /// </summary>
        public string GetBasisText()
        {
            // Planned readings win whenever there is at least one; for example, readings [] and
            // users [7, 9] give "7, 9".
            var ids = PlannedReadingIds.Count > 0 ? PlannedReadingIds : UserIds;
            return string.Join(", ", ids);
        }

        /// <summary>
        /// "start - end" as short dates in the culture; empty for a report without dates.
        /// </summary>
        public string GetRangeText(CultureInfo culture)
        {
            // Both dates are needed, and a report from the group constructor has neither.
            if (!DateStart.HasValue || !DateEnd.HasValue)
            {
                return string.Empty;
            }
            // "d" is the culture's short date pattern, so the order of day and month follows the
            // culture.
            return DateStart.Value.ToString("d", culture) + " - " + DateEnd.Value.ToString("d", culture);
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

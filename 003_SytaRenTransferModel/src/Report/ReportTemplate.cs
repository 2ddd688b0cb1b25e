/*
 * Holds a named report design of an institution as JSON, with its content as a Report.DataContent;
 * identity goes through Id.
 */
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// A saved report design that new reports can start from.
    /// </summary>
    public class ReportTemplate : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "content")]
        public Report.DataContent Content { get; set; }

        /// <summary>
        /// Only Id is set, to -1; Name and Content start null.
        /// </summary>
        public ReportTemplate()
        {
            Id = -1;
        }

        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        /// <summary>
        /// Hashes by Id alone, so every template still at -1 falls into the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

/*
 * Holds a reading group as JSON: its name, its institution id and its members as user ids.
 * Equality goes through Id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// Users of an institution who are given readings together.
    /// </summary>
    public class ReadingGroup : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "users")]
        public List<long> Users { get; set; }

        /// <summary>
        /// Only Id and Users are set: Id to -1 and Users to an empty list, so members can be added
        /// before the group has another id.
        /// </summary>
        public ReadingGroup()
        {
            Id = -1;
            Users = new List<long>();
        }

        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        /// <summary>
        /// Hashes by Id alone, so every group still at -1 falls into the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

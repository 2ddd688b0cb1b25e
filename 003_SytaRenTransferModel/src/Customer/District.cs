/*
 * Describes a district for JSON transfer: its data source and source key, its name, the IDs of its
 * institutions and its plan, plus an optional active flag. Equality is delegated to the shared
 * IdentityEquals extension, and the hash is taken from Id alone.
 */
using SytaRen.TransferModel.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Customer
{
    public class District : IIdentity
    {
        /// <summary>
        /// Unique database identification number.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        
        [JsonProperty(PropertyName = "source")]
        public DataSource DataSource { get; set; }

        [JsonProperty(PropertyName = "source_key")]
        public string SourceKey { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "inst")]
        public List<long> Institutions { get; set; }

        [JsonProperty(PropertyName = "plan")]
        public CustomerPlan Plan { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore leaves a null IsActive out of the written JSON instead of
        /// writing it as null.
        /// </summary>
        [JsonProperty(PropertyName = "is_active", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsActive { get; set; }

        public District()
        {
            // A new district starts with Id -1 and an empty Institutions list, so institution IDs
            // can be added without a null check until something assigns the list.
            this.Id = -1;
            this.Institutions = new List<long>();
        }

        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        public override int GetHashCode()
        {
            // Hashing by Id alone gives districts with the same Id the same hash code.
            return Id.GetHashCode();
        }
    }
}

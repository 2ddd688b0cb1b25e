using SytaRen.TransferModel.Extensions;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace SytaRen.TransferModel.Customer
{
    /// <summary>
    /// An institution points back to a full District object, while District keeps only institution
    /// ids.
    /// </summary>
    public class Institution : IIdentity
    {
        /// <summary>
        /// Unique database identification number.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Data source from which this Institution is provided from. This is
        /// a enumarated (database integers) value and SourceKey needs to be
        /// specified to identify during update interval.
        /// </summary>
        [JsonProperty(PropertyName = "source")]
        public DataSource DataSource { get; set; }

        /// <summary>
        /// Identification strings for update in specified data source. This is key to use
        /// together with DataSource to determine which SourceKeys and DataSources to pass
        /// to API during update data fetch.
        /// </summary>
        [JsonProperty(PropertyName = "source_key")]
        public string SourceKey { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "dist")]
        public District District { get; set; }

        [JsonProperty(PropertyName = "plan")]
        public CustomerPlan Plan { get; set; }

        /// <summary>
        /// Has no NullValueHandling, unlike District, so a null value is written out as JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "is_active")]
        public bool? IsActive { get; set; }

        /// <summary>
        /// The initializer and the constructor both set false; either alone gives the default.
        /// </summary>
        [JsonProperty(PropertyName = "exp")]
        public bool InExperimental { get; set; } = false;

        [JsonProperty(PropertyName = "allow_first_user")]
        public bool? AllowFirstUser { get; set; }

        [JsonProperty(PropertyName = "allow_webgl")]
        public bool AllowAccessToWebGlClient { get; set; } = false;

        /// <summary>
        /// Id -1 marks an unsaved institution.
        /// </summary>
        public Institution()
        {
            this.Id = -1;
            this.InExperimental = false;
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

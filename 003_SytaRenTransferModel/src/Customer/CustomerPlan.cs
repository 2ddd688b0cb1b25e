using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Customer
{
    /// <summary>
    /// Represents a customer plan
    /// </summary>
    public class CustomerPlan : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// The name/label for the plan.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Contains information about the specific plan features.
        /// </summary>
        [JsonProperty(PropertyName = "features")]
        public Dictionary<PlanFeature, int> Features { get; set; }

        /// <summary>
        /// Contains information about all available bundles for a plan.
        /// </summary>
        [JsonProperty(PropertyName = "bookBundles")]
        public List<BookBundle> BookBundles { get; set; }

        /// <summary>
        /// Equality goes through the IdentityEquals extension on IIdentity.
        /// </summary>
        public override bool Equals(object obj) { return this.IdentityEquals(obj); }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}

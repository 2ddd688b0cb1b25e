using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.Customer
{
    /// <summary>
    /// A group in an institution, linked by InstitutionId and carrying its member users.
    /// </summary>
    public class InstitutionGroup : IIdentity
    {
        /// <summary>
        /// Unique database identification number
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Data source from which this Institution Group is provided from. This is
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

        /// <summary>
        /// The name of this Institution Group.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Type of group. Is returned by calling the API functions. Read only.
        /// </summary>
        [JsonProperty(PropertyName = "grp_type")]
        public string GroupType { get; set; }

        /// <summary>
        /// Level of the Group in terms of schools (F = 0 and 1-12 otherwise)
        /// </summary>
        [JsonProperty(PropertyName = "level")]
        public string Level { get; set; }

        /// <summary>
        /// Derived from the string Level and not serialized. The setter writes the number back as
        /// text.
        /// </summary>
        [JsonIgnore]
        public int LevelInt
        {
            get
            {
                // -1 means Level is null or has no digits, as with "F".
                int levelNum = -1;

                if (HasDigits(Level))
                {
                    // All non-digits are stripped, digits from anywhere joined: "Grade 3" gives 3,
                    // while "1a2" gives 12. int.Parse throws if the digits overflow int.
                    string intLevel = Level.Remove((c) => { return !Char.IsDigit(c); });
                    levelNum = int.Parse(intLevel);
                }

                return levelNum;
            }
            set
            {
                Level = value.ToString();
            }
        }

        /// <summary>
        /// Guards int.Parse in LevelInt against an empty digit string.
        /// </summary>
        private Boolean HasDigits(string str)
        {
            if (str == null)
                return false;

            foreach (char c in str)
            {
                if (char.IsDigit(c))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The Institutution Group ID to which this Group is associated. Is OPTIONAL since
        /// not all the groups are assigned to a parent Group.
        /// </summary>
        [JsonProperty(PropertyName = "inst")]
        public long InstitutionId { get; set; }

        /// <summary>
        /// Fully qualified because the namespace User is also imported.
        /// </summary>
        [JsonProperty(PropertyName = "users")]
        public List<User.User> Users { get; set; }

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

/*
 * Holds a user account as sent over JSON, with its source, institutions, consents and server
 * notices, plus helpers for a password prompt and a possessive name. The constructor sets Id to -1
 * and fills every list with an empty one. Equals treats Id -1 as not yet stored: such users match
 * by data source and source key, and other users match through IdentityEquals. GetHashCode hashes
 * Id only, so all users with Id -1 share one hash, which keeps it in step with the source-key
 * comparison.
 */
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.User
{
    public class User : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "source")]
        public DataSource DataSource { get; set; }

        [JsonProperty(PropertyName = "source_key")]
        public string SourceKey { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "full_name")]
        public string FullName { get; set; }

        [JsonProperty(PropertyName = "e-mail")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "teacher")]
        public bool IsTeacher { get; set; }

        [JsonProperty(PropertyName = "creation_time")]
        public DateTimeOffset CreationTime { get; set; }

        [JsonProperty(PropertyName = "inst")]
        public List<Institution> Institutions { get; set; }

        [JsonProperty(PropertyName = "instgroups")]
        public List<InstitutionGroup> InstitutionGroups { get; set; }

        [JsonProperty(PropertyName = "consent")]
        public List<string> ConsentOptionKeys { get; set; }

        [JsonProperty(PropertyName = "auth_inst")]
        public List<long> AuthorizedAtInst { get; set; }

        [JsonProperty(PropertyName = "notices")]
        public List<JsonTuple<UserNotice, string>> Notices { get; set; }

        [JsonProperty(PropertyName = "plan")]
        public CustomerPlan InstitutionPlan { get; set; }

        public User()
        {
            this.Id = -1;
            this.Institutions = new List<Institution>();
            this.InstitutionGroups = new List<InstitutionGroup>();
            this.ConsentOptionKeys = new List<string>();
            this.AuthorizedAtInst = new List<long>();
            this.Notices = new List<JsonTuple<UserNotice, string>>();
        }

        /// <summary>
        /// True when the server asks the user to set a new password.
        /// </summary>
        public bool ToChangePassword()
        {
            // Each notice is a pair whose First is the notice kind; the second string is not
            // looked at here.
            return Notices.Any(n => n.First == UserNotice.PasswordResetRequired);
        }

        /// <summary>
        /// The name in the genitive: "Anna" gives "Annas", a name ending in s, x or z takes "'".
        /// </summary>
        public string GetNamePossessive()
        {
            // FullName wins when it has text, otherwise Username is used, and an empty string when
            // both are missing, so an unnamed user gets just "s".
            string name = string.IsNullOrEmpty(FullName) ? Username ?? string.Empty : FullName;
            // Only the last character counts, in either case, over s, x and z: "Max" gives "Max'"
            // and "Lena" gives "Lenas".
            return name.Length > 0 && "sxzSXZ".IndexOf(name[name.Length - 1]) >= 0 ? name + "'" : name + "s";
        }

        public override bool Equals(object obj)
        {
            if (this == null) return false;
            if (this.Id != -1) return this.IdentityEquals(obj); // The pointer may be inaccurate in some cases.
            // Virtual users will be compared by data source & key until Id has been set.
            User other = (obj as User);
            if (other != null)
            {
                // Two virtual users with the same source and key are equal even when they are
                // different objects.
                return (other.DataSource == this.DataSource && other.SourceKey == this.SourceKey);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}

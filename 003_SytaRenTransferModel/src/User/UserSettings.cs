/*
 * Holds one user's settings for an institution: the default reading rules, consent answers and
 * note sharing level, together with the user they belong to. Identity comes from that user, since
 * Id reads and writes User.Id and is kept out of the JSON.
 */
using SytaRen.TransferModel.Planning;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SytaRen.TransferModel.User
{
    public class UserSettings : IIdentity
    {
        [JsonProperty(PropertyName = "inst")]
        public long InstitutionId { get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "reading")]
        public ReadingSettings DefaultReading { get; set; }

        [JsonProperty(PropertyName = "consent")]
        public List<ConsentOption> ConsentOptions { get; set; }

        [JsonProperty(PropertyName = "share_notes")]
        public SharingLevel SharingNotes { get; set; }

        [JsonIgnore]
        public long Id { get { return this.User.Id; } set { this.User.Id = value; } }

        public UserSettings()
        {
            // Id forwards to User, so a user must be in place before Id is read or set.
            this.User = new User();
            this.InstitutionId = -1;
            this.DefaultReading = new ReadingSettings();
            // A fresh instance reads freely, with empty lists of allowed help and book options.
            this.DefaultReading.StartRule = ReadingSettings.FromRule.Free;
            this.DefaultReading.AllowedHelp = new List<ReadingHelpType>();
            this.DefaultReading.BookOptions = new List<long>();
            this.ConsentOptions = new List<ConsentOption>();
        }

        public class ConsentOption
        {
            [JsonProperty(PropertyName = "key")]
            public string ConsentKey { get; set; }

            [JsonProperty(PropertyName = "pos")]
            public bool IsPositive { get; set; }

            [JsonProperty(PropertyName = "text")]
            public string PresentedText { get; set; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType()) return false;
            // The type check above makes the cast succeed, so equality comes down to matching User
            // ids.
            return (this.Id == (obj as IIdentity).Id);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}

/*
 * Carries one piece of feedback a user sends: the text, when it was written, which screen it came
 * from and a contact string, tied to the user by id.
 */
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Customer;
using Newtonsoft.Json;
using System;

namespace SytaRen.TransferModel.User
{
    public class UserFeedback
    {
        [JsonProperty(PropertyName = "user_id")]
        public long UserId { get; set; }

        [JsonProperty(PropertyName = "time")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "screen")]
        public string AtScreen { get; set; }

        [JsonProperty(PropertyName = "contact")]
        public string Contact { get; set; }
    }
}

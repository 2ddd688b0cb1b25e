/*
 * Holds one client error for sending as JSON; each JsonProperty attribute fixes the wire key, so
 * renaming a C# property leaves the JSON unchanged. The class holds data only, with no checks or
 * defaults.
 */
using System;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Meta
{
    /// <summary>
    /// An error the client reports to the server's error log.
    /// </summary>
    public class ClientError
    {
        /// <summary>
        /// Severity rises with the value, from Warning at 0 to Critical at 2.
        /// </summary>
        public enum ErrorLevel
        {
            Warning = 0,
            Error = 1,
            Critical = 2
        }

        [JsonProperty(PropertyName = "client")]
        public string Client { get; set; }

        [JsonProperty(PropertyName = "client_version")]
        public string ClientVersion { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        [JsonProperty(PropertyName = "time")]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Nullable, so an error can be sent with no user id.
        /// </summary>
        [JsonProperty(PropertyName = "user_id")]
        public long? UserId { get; set; }

        [JsonProperty(PropertyName = "tracker_id")]
        public string TrackerId { get; set; }

        [JsonProperty(PropertyName = "level")]
        public ErrorLevel Level { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string ErrorName { get; set; }

        [JsonProperty(PropertyName = "details")]
        public string Details { get; set; }
    }
}

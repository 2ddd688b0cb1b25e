using Newtonsoft.Json;

namespace SytaRen.TransferModel.External
{
    /// <summary>
    /// A user as an outside user directory (a DataSource) knows it, by that source's key.
    /// </summary>
    public class ExternalUser
    {
        /// <summary>
        /// The DataSource number of the directory.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int ExternalType { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}

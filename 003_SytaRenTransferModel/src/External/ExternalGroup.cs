using Newtonsoft.Json;

namespace SytaRen.TransferModel.External
{
    /// <summary>
    /// A group as an outside user directory (a DataSource) knows it, by that source's keys.
    /// </summary>
    public class ExternalGroup
    {
        /// <summary>
        /// The DataSource number of the directory.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int ExternalType { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "inst_key")]
        public string InstitutionKey { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}

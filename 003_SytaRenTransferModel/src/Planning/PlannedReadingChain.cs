using Newtonsoft.Json;

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// A row of planned readings done one after another.
    /// </summary>
    public class PlannedReadingChain : IIdentity
    {
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// A reading's or session's place in a chain: ChainIndex counts from 0 to ChainLength - 1.
        /// </summary>
        public class ChainInfo
        {
            [JsonProperty(PropertyName = "id")]
            public long Id { get; set; }

            [JsonProperty(PropertyName = "index")]
            public int ChainIndex { get; set; }

            [JsonProperty(PropertyName = "length")]
            public int ChainLength { get; set; }
        }
    }
}

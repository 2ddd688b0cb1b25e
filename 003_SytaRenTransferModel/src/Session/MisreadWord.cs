using Newtonsoft.Json;

namespace SytaRen.TransferModel.Session
{
	/// <summary>
	/// Object to transfer the misreading of a single word between client and server.
	/// </summary>
	public class MisreadWord
	{
        
        /// <summary>
        /// "word" holds the word index, not the text.
        /// </summary>
        [JsonProperty(PropertyName="session")]
        public long SessionId { get; set; }
        [JsonProperty(PropertyName="word")]
		public int WordIndex { get; set; }
        [JsonProperty(PropertyName="misread")]
		public bool WasMisread { get; set; }
        /// <summary>
        /// The time of the misreading as a float, in the same session time base as event times.
        /// </summary>
        [JsonProperty(PropertyName="time")]
		public float Time { get; set; }

		public MisreadWord()
		{
            
		}
	}
}

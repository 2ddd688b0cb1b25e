using Newtonsoft.Json;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Class that stores attention to word information that are used for word selection in session.
    /// </summary>
    public class WordAttention : Attention
    {
        /// <summary>
        /// Word's index in the session's book.
        /// </summary>
        [JsonProperty(PropertyName = "word_index")]
        public int WordIndex { get; set; }
        /// <summary>
        /// Starting time of mouse word attention.
        /// </summary>
        [JsonProperty(PropertyName = "start")]
        public float StartTime { get; set; }

        /// <summary>
        /// Ending time of mouse word attention.
        /// </summary>
        [JsonProperty(PropertyName = "end")]
        public float EndTime { get; set; }
    }
}

using System;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Session
{
	/// <summary>
	/// Data object to transfer information about a fixation in a session.
	/// A fixation is a sequence of scanpath points that are covered
	/// by one specific word.
	/// </summary>
	public class FixationInfo
	{

        /// <summary>
        /// Gets or sets the identifier of the session this fixation belongs to.
        /// </summary>
        [JsonProperty(PropertyName="session")]
        public long SessionId { get; set; }
        
        /// <summary>
        /// Gets or sets the number of fixation in this session.
        /// </summary>
        [JsonProperty(PropertyName="fixation_index")]
		public int FixationIndex { get; set; }
		
        /// <summary>
        /// Gets or sets the index of the word that was covered by the fixation.
        /// </summary>
        [JsonProperty(PropertyName="word_index")]
        public int? WordIndex { get; set; }
		
        /// <summary>
        /// Gets or sets the actual string of the word that was covered by the fixation.
        /// </summary>
        [JsonProperty(PropertyName="word")]
        public String Word { get; set; }
		
        /// <summary>
        /// Gets or sets the fixation time in seconds.
        /// </summary>
        [JsonProperty(PropertyName="duration")]
        public float Duration { get; set; }

		/// <summary>
		/// Used when deserializing; WordIndex stays null when the fixation did not cover a word.
		/// </summary>
		public FixationInfo()
		{
            
		}
	}
}

using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Basic;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Class that contains stats of given sessions such as word problem evidences, longest fixations and attentions.
    /// </summary>
	public class SessionStats
    {
        /// <summary>
        /// Ids of the session that used for calculating stats.
        /// </summary>
        [JsonProperty(PropertyName = "source")]
        public List<long> Source { get; set; }

        /// <summary>
        /// Dictionary that stores attentions by their session ids.
        /// </summary>
        [JsonProperty(PropertyName = "atts")]
        public Dictionary<long, List<Attention>> Attentions { get; set; }

        /// <summary>
        /// List that contains Word and tuple evidence list that corresponds to the number seen and the session.
        /// </summary>
        [JsonProperty(PropertyName = "problem_words")]
        public List<WordProblemEvidence> WordProblemEvidences { get; set; }

        /// <summary>
        /// List of fixations that sorted by fixation time.
        /// </summary>
        [JsonProperty(PropertyName = "longest_fix")]
        public List<FixationInfo> LongestFixations { get; set; }

        /// <summary>
        /// All collections start empty rather than null, so a fresh stats object serialises as
        /// empty lists and maps.
        /// </summary>
        public SessionStats()
        {
            Source = new List<long>();
            Attentions = new Dictionary<long, List<Attention>>();
            WordProblemEvidences = new List<WordProblemEvidence>();
            LongestFixations = new List<FixationInfo>();
        }

        /// <summary>
        /// Class used for WordProblem Evidence. Contains word text, count of that word seen and the evident count list.
        /// </summary>
        public class WordProblemEvidence
        {
            [JsonProperty(PropertyName = "word")]
            public string Word { get; set; }

            [JsonProperty(PropertyName = "evidence")]
            public List<JsonTuple<long, int>> Evidence { get; set; }

            [JsonProperty(PropertyName = "count")]
            public int CountSeen { get; set; }
        }
    }
}

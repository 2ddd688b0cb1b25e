using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Highlighting
{
    /// <summary>
    /// A named set of word sequences to highlight; the name is the reading help that uses it.
    /// </summary>
    public class HighLightingSet
    {
        [JsonProperty(PropertyName = "name")]
        public string SetName { get; set; }

        [JsonProperty(PropertyName = "sequences")]
        public List<HighlightSequence> Sequences { get; set; }

        public HighLightingSet()
        {
            Sequences = new List<HighlightSequence>();
        }
    }
}

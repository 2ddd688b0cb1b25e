using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Highlighting
{
    /// <summary>
    /// Words that are highlighted together when they come in this order, under one key.
    /// </summary>
    public class HighlightSequence
    {
        [JsonProperty(PropertyName = "words")]
        public List<string> words { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string key { get; set; }
    }
}

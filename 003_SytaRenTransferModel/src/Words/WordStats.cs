/*
 * Holds what is known about one word for JSON transfer: its forms, syllables, morphemes,
 * probability and letter sounds.
 */
using SytaRen.Utilities.Text;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Words
{
    public class WordStats
    {
        [JsonProperty(PropertyName = "word")]
        public string Word { get; set; }

        [JsonProperty(PropertyName = "forms")]
        public List<string> Forms { get; set; }

        [JsonProperty(PropertyName = "syl")]
        public List<string> Syllables { get; set; }

        [JsonProperty(PropertyName = "morph")]
        public List<string> Morphemes { get; set; }

        [JsonProperty(PropertyName = "prob")]
        public double Probability { get; set; }

        /// <summary>
        /// Sounds travels in JSON only through this string: writing calls Sounds.ToString, and
        /// reading builds a new WordLetterSounds from the text.
        /// </summary>
        [JsonProperty(PropertyName = "sound")]
        public string SoundsRaw
        {
            get { return Sounds.ToString(); }
            set { Sounds = new WordLetterSounds(value); }
        }

        [JsonIgnore]
        public WordLetterSounds Sounds { get; set; }
    }
}

/*
 * Book-level metadata read and written as JSON: descriptive fields, references to the content,
 * image location and cover, the reading format, and word statistics.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PridaVia.Enum;

namespace SytaRen.TransferModel.Book
{
    public class ZipBookMeta
    {
        public ZipBookMeta()
        {
            // Starts empty so WordTypeCounts is not null on a new instance; reading JSON may still
            // replace it.
            WordTypeCounts = new Dictionary<string,int>();
        }

        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("creator")]
        public string Creator { get; set; }
        [JsonProperty("desciption")]
        public string Description { get; set; }
        [JsonProperty("publisher")]
        public string Publisher { get; set; }
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("content")]
        public string ContentRef { get; set; }
        [JsonProperty("image_location")]
        public string ImageLocation { get; set; }
        [JsonProperty("cover")]
        public string CoverRef { get; set; }

        [JsonProperty("reading_format")]
        public BookReadingFormat ReadingFormat { get; set; }

        [JsonProperty("word_count")]
        public int WordCount { get; set; }

        [JsonProperty("lix")]
        public float Lix { get; set; }
        [JsonProperty("let")]
        public float Lettal { get; set; }
        /// <summary>
        /// Counts keyed by word type names given as strings.
        /// </summary>
        [JsonProperty("word_type_count")]
        public Dictionary<String, int> WordTypeCounts { get; set; }
    }
}

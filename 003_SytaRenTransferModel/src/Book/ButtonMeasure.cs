using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.Book
{
    /// <summary>
    /// A clickable area on a page. ContentId names the action and ContentValue carries its
    /// arguments.
    /// </summary>
    public class ButtonMeasure : IMeasuredObject
    {
        /// <summary>
        /// The ID this button has for its action. Identifies an action to execute
        /// then this button is clicked.
        /// </summary>
        [JsonProperty(PropertyName ="content_id")]
        public string ContentId { get; set; }

        /// <summary>
        /// The value this button has. This can contain arguments to the action 
        /// specified by content ID.
        /// </summary>
        [JsonProperty(PropertyName = "content_value")]
        public string ContentValue { get; set; }

        /// <summary>
        /// The style specified from a books style.txt.
        /// </summary>
        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }

        /// <summary>
        /// The rectangle containing information about the position and size
        /// of this button.
        /// </summary>
        [JsonProperty(PropertyName = "rect")]
        public JsonRect Rect { get; set; }

        /// <summary>
        /// Contains the properties for each word.
        /// </summary>
        [JsonProperty(PropertyName = "words", Order = 4)]
        public List<WordMeasure> Words { get; set; } = new List<WordMeasure>();
    }
}

/*
 * Carries the payload of a choice event: the ID of the choice and the selected index, both kept as
 * strings to match the JSON.
 */
using Newtonsoft.Json;

namespace SytaRen.TransferModel.EventValues
{
    /// <summary>
    /// "EventType": "CHOICE",
    /// "EventValue": { "id": string, "index": string }
    /// </summary>
    public class MakeChoiceEventValue
    {
        [JsonProperty(PropertyName = "id")]
        public string ChoiceId { get; set; }

        [JsonProperty(PropertyName = "index")]
        public string SelectedIndex { get; set; }

        /// <summary>
        /// This parameterless constructor lets the JSON serializer create the object before it
        /// fills the properties.
        /// </summary>
        public MakeChoiceEventValue() { }

        public MakeChoiceEventValue(string choiceId, string selectedIndex)
        {
            this.ChoiceId = choiceId;
            this.SelectedIndex = selectedIndex;
        }
    }
}

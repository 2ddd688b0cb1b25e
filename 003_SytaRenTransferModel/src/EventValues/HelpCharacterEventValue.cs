/*
 * Carries the payload of a help-character event: the index of a word and the indices of characters
 * within it, written to JSON as index and charIndex.
 */
using Newtonsoft.Json;

namespace SytaRen.TransferModel.EventValues
{
    /// <summary>
    /// "EventType": "HELP_C",
    /// "EventValue": { "index": int || null, "charIndex": int || null }
    /// </summary>
    public class HelpCharacterEventValue
    {
        [JsonProperty(PropertyName = "index")]
        public int WordIndex { get; set; }

        [JsonProperty(PropertyName = "charIndex")]
        public int[] CharacterIndices { get; set; }

        public HelpCharacterEventValue()
        { }

        public HelpCharacterEventValue(int wordIndex, int[] chars)
        {
            WordIndex = wordIndex;
            CharacterIndices = chars;
        }
        /// <summary>
        /// Wraps one character index in a one-element array, so CharacterIndices has the same shape
        /// for one character or many.
        /// </summary>
        public HelpCharacterEventValue(int wordIndex, int character)
            : this(wordIndex, new int[] { character })
        {

        }
    }
}

/*
 * Carries the payload of a help-selected event: an optional word index, the reading help mode and
 * an optional character index. The three-argument constructor chains to the two-argument one and
 * then sets the character index, which otherwise stays null.
 */
using SytaRen.TransferModel.Planning;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.EventValues
{
    /// <summary>
    /// "EventType": "HELP",
    /// "EventValue": { "index": int || null, "mode": reading help type, "char": int || null },
    /// </summary>
    public class HelpSelectedEventValue
    {
        /// <summary>
        /// Nullable, so an event can name no word at all.
        /// </summary>
        [JsonProperty(PropertyName = "index")]
        public int? WordIndex { get; set; }

        [JsonProperty(PropertyName = "mode")]
        public ReadingHelpType HelpMode { get; set; }

        [JsonProperty(PropertyName = "char")]
        public int? CharacterIndex { get; set; }

        public HelpSelectedEventValue() { }

        public HelpSelectedEventValue(int? wordIndex, ReadingHelpType mode)
        {
            this.WordIndex = wordIndex;
            this.HelpMode = mode;
        }

        public HelpSelectedEventValue(int? wordIndex, ReadingHelpType mode, int? charIndex)
            : this(wordIndex, mode)
        {
            this.CharacterIndex = charIndex;
        }

        public override string ToString()
        {
            // Only the index and mode are shown, so CharacterIndex never appears in this text, and
            // a null WordIndex prints as an empty value.
            return string.Format("HelpEvent:[index={0}, mode={1}]", WordIndex, HelpMode);
        }
    }

    
}

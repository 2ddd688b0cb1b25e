using System.Collections.Generic;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using UnityEngine;
using Zenject;

namespace SytaRen.Help
{
    /// <summary>
    /// Marks words that have a definition in the loaded set named "DefinitionsHelp", and shows
    /// a marked word as its definition, the key its set holds for it. GuiBook picks this help
    /// for marked words.
    /// </summary>
    public class DefinitionsHelp : ReadingHelp, IWordHighlighter
    {
        [Inject]
        public IWordHighlightEngine WordHighlightEngine { get; set; }

        [Inject]
        public IBookWordHighlighter WordHighlighter { get; set; }

        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.Definitions;
        }

        public override string GetName()
        {
            return "readinghelp.definitions";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_definitions";
        }

        /// <summary>
        /// The word is looked up on its own, so only definitions of single words are found here.
        /// Without a definition the word is shown unchanged.
        /// </summary>
        public override void TransformWord(string word, string lan, System.Action<string> callback)
        {
            // Looked up at each use, since the sets may load or be replaced at any time.
            var set = WordHighlightEngine.GetHighlightLookup<DefinitionsHelp>();
            (bool found, string definition) = set?.ShouldHighlight(new List<WordMeasure> { new WordMeasure { Word = word } }, 0) ?? (false, null);
            callback.Invoke(found ? definition : word);
        }

        void IWordHighlighter.HighLightWord(List<WordMeasure> wordList, int index, Word word, JsonRect rect)
        {
            var set = WordHighlightEngine.GetHighlightLookup<DefinitionsHelp>();
            if (set != null && set.ShouldHighlight(wordList, index).shouldHighlight)
            {
                // The colour is pale blue (0.7, 0.9, 1).
                WordHighlighter.SetBackgroundColor(word, new Color(0.7f, 0.9f, 1f), rect);
            }
        }
    }
}

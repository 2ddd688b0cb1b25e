using System.Collections.Generic;
using SytaRen.TransferModel.Book;

namespace SytaRen.Help
{
    /// <summary>
    /// A set of phrases to find among the words of a page.
    /// </summary>
    public interface IWordHighlightSet
    {
        /// <summary>
        /// Whether the word at index is part of a phrase of the set, and that phrase's key.
        /// </summary>
        (bool shouldHighlight, string key) ShouldHighlight(List<WordMeasure> words, int index);
    }
}

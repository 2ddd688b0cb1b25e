using System.Collections.Generic;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;

namespace SytaRen.Help
{
    /// <summary>
    /// A help that marks words while a page is built.
    /// </summary>
    public interface IWordHighlighter
    {
        /// <summary>
        /// wordList holds the counted words of the previous, current and next page; index points at
        /// the word being placed, shown by word at rect.
        /// </summary>
        void HighLightWord(List<WordMeasure> wordList, int index, Word word, JsonRect rect);
    }
}

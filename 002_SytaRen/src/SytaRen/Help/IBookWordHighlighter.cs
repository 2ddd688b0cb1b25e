using SytaRen.TransferModel.Basic;
using UnityEngine;

namespace SytaRen.Help
{
    /// <summary>
    /// Draws highlights behind the words of a book page.
    /// </summary>
    public interface IBookWordHighlighter
    {
        void SetBackgroundColor(Word word, Color color, JsonRect rect);
    }
}

using System.Collections.Generic;
using SytaRen.TransferModel.Highlighting;

namespace SytaRen.Help
{
    /// <summary>
    /// Holds the phrase sets the highlighting helps look words up in.
    /// </summary>
    public interface IWordHighlightEngine
    {
        void UpdateHighlights(List<HighLightingSet> sets);

        /// <summary>
        /// The set named after the type T, or null.
        /// </summary>
        IWordHighlightSet GetHighlightLookup<T>();
    }
}

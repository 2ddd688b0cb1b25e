/*
 * Holds the current highlight sets and lets reading helps look one up by name. Each update
 * rebuilds every set from transfer data and replaces everything loaded before.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Highlighting;

namespace SytaRen.Help
{
    public class WordHighlightEngine : IWordHighlightEngine
    {
        /// <summary>
        /// Rebuilt on each UpdateHighlights call; lookups see only the latest list.
        /// </summary>
        private List<WordHighlightSet> HighlightSets = new List<WordHighlightSet>();

        public void UpdateHighlights(List<HighLightingSet> sets)
        {
            UnityEngine.Debug.Log($"UpdateHighlights1 Count: {sets.Count}");
            // Sets from earlier calls are dropped, so a set missing from the new list is no longer
            // found.
            HighlightSets.Clear();
            UnityEngine.Debug.Log($"UpdateHighlights2 Count: {sets.Count}");
            foreach (var set in sets)
            {
                WordHighlightSet newSet = new WordHighlightSet();
                newSet.LoadSet(set.SetName, set.Sequences);
                HighlightSets.Add(newSet);
            }
            UnityEngine.Debug.Log($"UpdateHighlights3 Count: {HighlightSets.Count}");
        }

        public IWordHighlightSet GetHighlightLookup<T>()
        {
            // Matches on the simple name of T; the first set with that name wins, and null comes
            // back when none matches.
            return HighlightSets.FirstOrDefault(hs => hs.Name == typeof(T).Name);
        }
    }
}

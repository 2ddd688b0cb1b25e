/*
 * Finds whether a word on a page belongs to one of a set's word sequences. Loading indexes every
 * word of every sequence by its lower-case text and stores where in the sequence it sits; lookup
 * then checks each candidate sequence against the page words around the given position. Candidates
 * are sorted longest first, so the longest matching sequence decides the returned key.
 */
using SytaRen.TransferModel.Highlighting;
using System;
using System.Collections.Generic;

namespace SytaRen.Help
{
    public class WordHighlightSet : IWordHighlightSet
    {
        public string Name { get; private set; }
        /// <summary>
        /// Lower-case word to every sequence containing it, with the word's position in that
        /// sequence, the whole sequence and its key.
        /// </summary>
        private Dictionary<string, List<(int startindex, List<string> words, string key)>> LookupTable = new Dictionary<string, List<(int, List<string>, string)>>();

        public void LoadSet(string name, List<HighlightSequence> data)
        {
            Name = name;
            // Loading again replaces earlier data instead of adding to it.
            LookupTable.Clear();

            foreach (var sequence in data)
            {
                // A word that occurs twice in one sequence gets two entries, one per position.
                for (int i = 0; i < sequence.words.Count; i++)
                {
                    List<(int sindex, List<string> seq, string key)> list = GetOrCreateWordLookupList(sequence.words[i]);
                    list.Add(new ValueTuple<int, List<string>, string>(i, sequence.words, sequence.key));
                }
            }

            SortLookupTables();
        }

        private void SortLookupTables()
        {
            // Sort each lookup table to be ordered after the longest matching sequence.
            foreach (var keyLookupPair in LookupTable)
            {
                if (keyLookupPair.Value.Count > 1)
                {
                    // Longer sequences come first so a longer phrase wins over a shorter one
                    // sharing this word; equal lengths go by the word's position, e.g. positions 0
                    // then 2.
                    keyLookupPair.Value.Sort((seq1, seq2) =>
                    {
                        if (seq1.Item2.Count > seq2.Item2.Count)
                            return -1;
                        else if (seq1.Item2.Count < seq2.Item2.Count)
                            return 1;
                        else
                            return seq1.Item1 - seq2.Item1; // Sort on index in sentence when equal length.
                    });
                }
            }
        }

        private List<(int startindex, List<string> words, string key)> GetOrCreateWordLookupList(string word)
        {
            // Keys are lower-cased here and ShouldHighlight lowers the page word too, so lookup
            // ignores case.
            word = word.ToLower();
            List<(int, List<string>, string)> result;
            if (!LookupTable.TryGetValue(word, out result))
            {
                result = new List<(int, List<string>, string)>();
                LookupTable.Add(word, result);
            }

            return result;
        }

        public (bool shouldHighlight, string key) ShouldHighlight(List<SytaRen.TransferModel.Book.WordMeasure> words, int index)
        {
            string basectxlowerword = words[index].Word.ToLower();
            List<(int startindex, List<string> words, string key)> lookupList;
            if (!LookupTable.TryGetValue(basectxlowerword, out lookupList))
            {
                return (false, null);
            }

            foreach (var match in lookupList)
            {
                // Skips sequences that would run off either end of the page. E.g. sequence of 3
                // words with this word at position 1: at index 0 it would start at -1; at index 9
                // of 10 words, 9 + 1 = 10 is past the last word.
                if (match.startindex > index || index + (match.words.Count - match.startindex - 1) >= words.Count)
                {
                    continue;
                }

                // Page index where the sequence would begin if it matched here.
                int indexSubTarget = index - match.startindex;
                bool foudMatch = true;

                foreach (var word in match.words)
                {
                    // Every sequence word must equal the page word at the same offset, ignoring
                    // case.
                    if (String.Compare(words[indexSubTarget++].Word, word, ignoreCase: true) != 0)
                    {
                        foudMatch = false;
                        break;
                    }
                }

                if (foudMatch)
                {
                    // The first full match in sorted order is the longest, and its key is
                    // returned.
                    return (true, match.key);
                }
            }

            return (false, null);
        }
    }
}

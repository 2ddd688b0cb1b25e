using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Utilities.Text
{
    public static class TextUtilities
    {
        /// <summary>
        /// Characters that may follow the end mark of a sentence, e.g. the quote in «Nej!».
        /// </summary>
        private static readonly char[] closingChars = { '"', '\'', ')', ']', '»', '«', '”', '’' };
        private static readonly char[] endChars = { '.', '!', '?' };

        /// <summary>
        /// Splits a word sequence into sentences; a sentence ends after a word ending in '.', '!'
        /// or '?', closing quotes and brackets after it allowed. A last sentence without an end
        /// mark is kept.
        /// </summary>
        public static IEnumerable<IEnumerable<string>> SeparateSentences(IEnumerable<string> words)
        {
            var sentences = new List<IEnumerable<string>>();
            var sentence = new List<string>();
            foreach (string word in words)
            {
                sentence.Add(word);
                string trimmed = word.TrimEnd(closingChars);
                if (trimmed.Length > 0 && endChars.Contains(trimmed[trimmed.Length - 1]))
                {
                    sentences.Add(sentence);
                    sentence = new List<string>();
                }
            }
            if (sentence.Count > 0)
            {
                sentences.Add(sentence);
            }
            return sentences;
        }
    }
}

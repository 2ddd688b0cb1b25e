/*
 * Spells an integer as a sequence of words in one language.
 */
using System.Collections.Generic;

namespace SytaRen.Utilities.Text
{
    public interface INumberSpeller
    {
        string LanguageCode { get; }
        IEnumerable<string> NumberToWords(int number);
    }
}

/*
 * Computes a text's LIX readability score for one language code.
 */
namespace SytaRen.Utilities.Text
{
    public interface ILixCalculator
    {
        string LanguageCode { get; }
        float CalculateLix(string text);
    }
}

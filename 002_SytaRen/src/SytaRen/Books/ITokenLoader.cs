using System.Collections.Generic;

namespace SytaRen.Books
{
    /// <summary>
    /// Gives the tokens of a book by index. An index past the last token gives null, which marks
    /// the end.
    /// </summary>
    public interface ITokenLoader : IEnumerator<string>
    {
        string this[int index] { get; }

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        IEnumerable<string> GetRange(int firstIndex, int lastIndex);

        /// <summary>
        /// Names of the tags still open at the given index.
        /// </summary>
        IEnumerable<string> GetOpenScopes(int index);
    }
}

/// <summary>
/// A kind of word, such as the words of a list or words of a given spelling pattern.
/// </summary>
public interface IWordType
{
	/// <summary>
	/// Case-insensitive; punctuation is ignored.
	/// </summary>
	bool ContainsWord(string word);

	string GetName();
}

namespace SharpConfig
{
	/// <summary>
	/// Represents a comment, containing the comment symbol(s) and the text behind it.
	/// </summary>
	public struct Comment
	{
		/// <summary>
		/// The encapsulated text.
		/// </summary>
		public string Value;

		/// <summary>
		/// The comment symbol that is prepended to the comment's text.
		/// </summary>
		public char Symbol;

		public Comment(string value)
		{
			Value = value;
			// Uses the first valid comment character as the default symbol, so that list must not
			// be empty.
			Symbol = Configuration.ValidCommentChars[0];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> struct.
		/// </summary>
		/// <param name="value">The text associated with the comment.</param>
		/// <param name="symbol">The comment symbol.</param>
		public Comment(string value, char symbol)
		{
			Value = value;
			Symbol = symbol;
		}

		public override string ToString()
		{
			// A null Value is written as an empty string, so the output is always the symbol
			// followed by a space.
			return $"{Symbol} {Value ?? string.Empty}";
		}
	}
}

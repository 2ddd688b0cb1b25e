/*
 * Records a word with its occurrence count, passing the evidence on to the ReadingProblem base.
 */
using System.Collections.Generic;

public class WordProblem : ReadingProblem
{
	public string Word { get; private set; }
	public int Occurrences { get; private set; }

	public WordProblem(string word, IEnumerable<SessionEvidence> evidence, int occurrences) : base(evidence)
	{
		Word = word;
		Occurrences = occurrences;
	}
}

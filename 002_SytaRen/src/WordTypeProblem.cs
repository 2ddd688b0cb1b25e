/*
 * Pairs a word type with evidence held by the ReadingProblem base; ToString prints the type name,
 * then the comma-joined evidence.
 */
using System.Collections.Generic;
using SytaRen;
using SytaRen.Utilities.Extensions;

public class WordTypeProblem : ReadingProblem
{
	public IWordType WordType { get; set; }

	public WordTypeProblem(IWordType wt, IEnumerable<SessionEvidence> evidenceWords) : base(evidenceWords)
	{
		WordType = wt;
	}

	public override string ToString()
	{
		return string.Format("WordTypeProblem({0})[{1}]", WordType.GetName(), Evidence.BuildString(", "));
	}
}

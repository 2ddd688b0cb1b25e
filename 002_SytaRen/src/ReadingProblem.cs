using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A reading problem found in sessions, with the evidence it rests on.
/// </summary>
public abstract class ReadingProblem
{
	public List<SessionEvidence> Evidence { get; private set; }

	protected ReadingProblem(IEnumerable<SessionEvidence> evidence)
	{
		Evidence = evidence.ToList();
	}
}

/*
 * Bundles what a pattern part's checks see: the element under test, every value matched so far,
 * and the current repeating part's run.
 */
using System.Collections.Generic;

namespace LorbeVik.Processing.AttentionPatterns.Matching
{
	public class PatternContext<T>
	{
		public T CurElement { get; }
		public List<T> PrevMatches { get; }
		public List<T> CurRepeatingMatches { get; }

		public PatternContext(T curElement, List<T> prevMatches, List<T> curRepeatingMatches)
		{
			CurElement = curElement;
			PrevMatches = prevMatches;
			CurRepeatingMatches = curRepeatingMatches;
		}
	}
}

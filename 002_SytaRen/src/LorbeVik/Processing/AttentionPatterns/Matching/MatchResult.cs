/*
 * Records a match attempt as (pattern part index, sequence index) pairs in the order found.
 * Matched values are read back from the held sequence only when asked for. The matcher sets
 * IsComplete once every part is satisfied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeVik.Processing.AttentionPatterns.Matching
{
	public class MatchResult<T>
	{
		private IEnumerable<T> sequence;

		public IEnumerable<PatternPart<T>> Pattern { get; }
		public List<Tuple<int, int>> Matches { get; }
		public List<int> MatchIndices => Matches.Select(t => t.Item2).ToList();
		public List<T> MatchValues => MatchIndices.Select(i => sequence.ElementAt(i)).ToList();
		public bool IsComplete { get; set; }

		public MatchResult(IEnumerable<T> sequence, IEnumerable<PatternPart<T>> pattern)
		{
			this.sequence = sequence;
			Pattern = pattern;
			IsComplete = false;
			Matches = new List<Tuple<int, int>>();
		}

		public void AddIndex(int patternIndex, int index)
		{
			Matches.Add(Tuple.Create(patternIndex, index));
		}

		/// <summary>
		/// Takes only the trailing run of entries for patternIndex: with Matches
		/// [(0,2),(1,3),(1,4)], index 1 gives the elements at 3 and 4, and index 0 gives none.
		/// </summary>
		public List<T> GetPatternMatchValues(int patternIndex)
		{
			return Matches.Reverse<Tuple<int, int>>().TakeWhile((t) => t.Item1 == patternIndex).Reverse().Select(t => sequence.ElementAt(t.Item2)).ToList();
		}
	}
}

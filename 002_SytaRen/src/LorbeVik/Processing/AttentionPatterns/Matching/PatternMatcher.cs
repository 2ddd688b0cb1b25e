/*
 * Searches a copied sequence for ordered runs of pattern parts, trying each start index in turn.
 * Find walks parts and elements recursively. A match records the index and then either advances to
 * the next part or, for a repeating part, stays on it. A breaking element, the sequence end or
 * spent chances hand a repeating part to its RepeatingEvaluator before moving on. All state of one
 * attempt lives in its MatchResult, which the parts read through a PatternContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.Extensions;
using UnityEngine;

namespace LorbeVik.Processing.AttentionPatterns.Matching
{
	public class PatternMatcher<T>
	{
		private readonly List<T> sequence;
		public bool AllowsOverlaps { get; }

		public PatternMatcher(IEnumerable<T> sequence, bool allowOverlaps = false)
		{
			// Copied into a list so Count and indexing work directly and the source is enumerated
			// once.
			this.sequence = new List<T>(sequence);
			AllowsOverlaps = allowOverlaps;
		}

		/// <summary>
		/// Finds one or more possibly non-overlapping pattern matches.
		/// Evaluates patterns in a group of non-overlapping sequences.
		/// Accepted patterns are break when they are not part of said group.
		/// Good when you need to find step-wise the same pattern until it is no longer valid.
		/// </summary>
		public IEnumerable<MatchResult<T>> Evaluate(params PatternPart<T>[] pattern)
		{
			for(int i = 0; i < sequence.Count; i++)
			{
				MatchResult<T> result = Evaluate(i, pattern);
				if(result.IsComplete)
				{
					// Without overlaps, the next attempt starts one past the last matched index,
					// since the loop adds one after this assignment.
					if(!AllowsOverlaps)
						i = result.MatchIndices.Last();
					yield return result;
				}
			}
		}

		private MatchResult<T> Evaluate(int startIndex, PatternPart<T>[] pattern)
		{
			if(pattern.Count() == 0)
				return null;

			var result = new MatchResult<T>(sequence, pattern);
			Find(pattern.First().Chances, pattern, 0, startIndex, result);
			return result;
		}

		/// <summary>
		/// chancesLeft counts tolerated mismatches. With Chances 1, a mismatch passes 0 and the
		/// next element is still tested; a second mismatch passes -1 and the search stops there. A
		/// value of -2 never decreases.
		/// </summary>
		private void Find(int chancesLeft, PatternPart<T>[] patterns, int patternIndex, int sequenceIndex, MatchResult<T> result)
		{
			PatternPart<T> cur = patterns[patternIndex];
			T curElement = sequence.TryGet(sequenceIndex);
			PatternContext<T> context = GetContext(curElement, result.MatchValues, result.GetPatternMatchValues(patternIndex));

			if(AllChancesUsed(chancesLeft))
			{
				MoveToNextPatternIfRepeated(patterns, patternIndex, result);
				return;
			}

			// Hitting the sequence end, like spent chances, can still complete a repeating part
			// that already has matches.
			if(sequenceIndex >= sequence.Count)
			{
				MoveToNextPatternIfRepeated(patterns, patternIndex, result);
				return;
			}

			// Breaking is checked before Matches, so a breaking element ends the repeat even if it
			// would also match.
			if(cur.IsBreaking(context)) // Break previous repeated pattern
			{
				MoveToNextPatternIfRepeated(patterns, patternIndex, result);
				return;
			}

			bool matches = cur.Matches(context);
			if(matches)
			{
				result.AddIndex(patternIndex, sequenceIndex);
				if(!cur.IsRepeating) // Don't repeat
				{
					MoveToNextPattern(patterns, patternIndex + 1, sequenceIndex + 1, result);
				}
				else // Repeat current pattern
				{
					// On the final element with this as the last part nothing is left to read, so
					// the RepeatingEvaluator decides completion here.
					if(sequenceIndex + 1 >= sequence.Count && patternIndex + 1 >= patterns.Length)
					{
						result.IsComplete = CheckRepeatedCompleted(patterns, patternIndex, result);
					}
					else
					{
						// Chances reset after every match of a repeating part.
						Find(cur.Chances, patterns, patternIndex, sequenceIndex + 1, result);
					}
				}
			}
			else
			{
				// Mismatches are only skipped once something has matched. Before that the attempt
				// ends, so the first part must match at the start index.
				if(context.PrevMatches.Count > 0)
				{
					Find(DecrementChances(chancesLeft), patterns, patternIndex, sequenceIndex + 1, result);
				}
			}
		}

		private bool AllChancesUsed(int chancesLeft)
		{
			return chancesLeft < 0 && chancesLeft != -2;
		}

		/// <summary>
		/// Only a repeating part with a trailing run of matches can move on. If its
		/// RepeatingEvaluator accepts the run, the search goes on one past the last matched index;
		/// otherwise the attempt stays incomplete.
		/// </summary>
		private void MoveToNextPatternIfRepeated(PatternPart<T>[] patterns, int patternIndex, MatchResult<T> result)
		{
			PatternPart<T> cur = patterns[patternIndex];
			bool isRepeated = cur.IsRepeating && result.GetPatternMatchValues(patternIndex).Count > 0;
			if(isRepeated)
			{
				int nextPatternIndex = patternIndex + 1;
				bool completed = CheckRepeatedCompleted(patterns, patternIndex, result);
				if(completed)
				{
					if(nextPatternIndex >= patterns.Length)
					{
						result.IsComplete = true;
						return;
					}
					MoveToNextPattern(patterns, patternIndex + 1, result.MatchIndices.Last() + 1, result);
				}
			}
		}

		/// <summary>
		/// The context holds no current element (default T), only every matched value and this
		/// part's trailing run.
		/// </summary>
		private bool CheckRepeatedCompleted(PatternPart<T>[] patterns, int patternIndex, MatchResult<T> result)
		{
			var context = GetContext(prevMatches: result.MatchValues, curRepeatingMatches: result.GetPatternMatchValues(patternIndex));
			return patterns[patternIndex].RepeatingEvaluator.Matches(context);
		}

		private void MoveToNextPattern(PatternPart<T>[] patterns, int nextPatternIndex, int nextSequenceIndex, MatchResult<T> result)
		{
			if(nextPatternIndex >= patterns.Length)
			{
				result.IsComplete = true;
				return;
			}
			Find(patterns[nextPatternIndex].Chances, patterns, nextPatternIndex, nextSequenceIndex, result);
		}

		private PatternContext<T> GetContext(T curElement = default, List<T> prevMatches = null, List<T> curRepeatingMatches = null)
		{
			// Null lists become empty ones, so parts never receive null.
			return new PatternContext<T>(curElement, prevMatches ?? new List<T>(), curRepeatingMatches ?? new List<T>());
		}

		/// <summary>
		/// Returns the last index in fromIndex where the pattern continuously matches.
		/// </summary>
		private int GetLastMatch(PatternPart<T> pattern, List<T> prevMatches, int fromIndex)
		{
			int i = fromIndex;
			while(i + 1 < sequence.Count &&
				  pattern.Matches(GetContext(sequence[i + 1], prevMatches, sequence.GetRange(fromIndex, i - fromIndex + 1))))
			{
				i++;
			}
			return i;
		}

		// AKA: Punish
		private int DecrementChances(int value)
		{
			// -2 is returned unchanged, so it never reaches AllChancesUsed's limit.
			return value == -2 ? -2 : value - 1;
		}
	}
}

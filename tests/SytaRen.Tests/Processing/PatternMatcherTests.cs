/*
 * Tests PatternMatcher on integer sequences. Patterns are PatternPart predicates on the current
 * element, combined with AND, OR and NOT, or made repeating with an evaluator, a number of chances
 * and a breaking part. Each test checks which indices, and sometimes which values, a match covers.
 */
using System.Linq;
using LorbeVik.Processing.AttentionPatterns.Matching;
using Xunit;

namespace SytaRen.Tests.Processing
{
    public class PatternMatcherTests
    {
        /// <summary>
        /// Wraps a plain predicate so that it tests only the current element of the match context.
        /// </summary>
        private static PatternPart<int> Part(System.Predicate<int> predicate) => new PatternPart<int>(c => predicate(c.CurElement));

        [Fact]
        public void AndOrNotPartsMatchInOrder()
        {
            var even = Part(v => v % 2 == 0);
            var pattern = new[]
            {
                PatternPart<int>.AND(even, Part(v => v > 2)),
                PatternPart<int>.OR(Part(v => v == 5), Part(v => v == 7)),
                PatternPart<int>.NOT(Part(v => v % 2 == 1))
            };

            // Indices 3, 4, 5 hold 4, 5, 6: 4 is even and above 2, 5 passes the OR, and 6 is not
            // odd. Indices 6, 7, 8 hold 4, 7, 8 in the same way. Index 1 holds 2, which fails v >
            // 2. Indices 9 and 10 hold 4 and 6, and 6 fails the OR.
            var matches = new PatternMatcher<int>(new[] { 1, 2, 3, 4, 5, 6, 4, 7, 8, 4, 6 }).Evaluate(pattern).ToList();

            Assert.Equal(2, matches.Count);
            Assert.Equal(new[] { 4, 5, 6 }, matches[0].MatchValues);
            Assert.Equal(new[] { 3, 4, 5 }, matches[0].MatchIndices);
            Assert.Equal(new[] { 6, 7, 8 }, matches[1].MatchIndices);
        }

        [Fact]
        public void RepeatingPartEndsOnAMissUnlessItHasChances()
        {
            var sequence = new[] { 2, 4, 6, 1, 8 };
            PatternPart<int> Evens() => Part(v => v % 2 == 0).SetRepeating(c => c.CurRepeatingMatches.Count >= 3);

            // Without chances, the run 2, 4, 6 reaches three and the 1 ends it, so 8 is not taken.
            // With one chance, the run passes over the 1 and takes 8 at index 4.
            var strict = new PatternMatcher<int>(sequence).Evaluate(Evens()).Single();
            var lenient = new PatternMatcher<int>(sequence).Evaluate(Evens().SetChances(1)).Single();

            Assert.Equal(new[] { 0, 1, 2 }, strict.MatchIndices);
            Assert.Equal(new[] { 0, 1, 2, 4 }, lenient.MatchIndices);
        }

        [Fact]
        public void BreakingPartStopsARepeatAndTheRunMustSatisfyItsEvaluator()
        {
            var sequence = new[] { 2, 4, 0, 6, 8, 10 };
            var pattern = Part(v => v % 2 == 0)
                .SetRepeating(c => c.CurRepeatingMatches.Count >= 3)
                .SetBreaking(Part(v => v == 0));

            var matches = new PatternMatcher<int>(sequence).Evaluate(pattern).ToList();

            // The run 2,4 is broken before it reaches three; 6,8,10 completes at the end.
            Assert.Single(matches);
            Assert.Equal(new[] { 3, 4, 5 }, matches[0].MatchIndices);
        }
    }
}

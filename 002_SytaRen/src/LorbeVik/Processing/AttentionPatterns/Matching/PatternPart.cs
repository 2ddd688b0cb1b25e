/*
 * Wraps a predicate over a PatternContext as one step of a pattern, together with settings that a
 * matcher reads: a Chances count, an optional breaking part and an optional repeating evaluator.
 * Combinators build new parts whose predicates call the operands at match time. Each new part
 * starts with default settings and does not take the operands' Chances, Breaking or repeating
 * evaluator. The setters change the part and return it, so calls can be chained.
 */
using System;

namespace LorbeVik.Processing.AttentionPatterns.Matching
{
    public class PatternPart<T>
    {
        public const int DEFAULT_CHANCES = 0;

        public const int INFINITE_CHANCES = -2;

        private readonly Predicate<PatternContext<T>> predicate;

        /// <summary>
        /// A pattern part is only a match when both match.
        /// </summary>
        public static PatternPart<T> AND(PatternPart<T> m1, PatternPart<T> m2) =>
            new PatternPart<T>(c => m1.Matches(c) && m2.Matches(c));

        /// <summary>
        /// OR skips the second operand when the first matches, just as AND skips it when the first
        /// fails. XOR always evaluates both.
        /// </summary>
        public static PatternPart<T> OR(PatternPart<T> m1, PatternPart<T> m2) =>
            new PatternPart<T>(c => m1.Matches(c) || m2.Matches(c));

        public static PatternPart<T> XOR(PatternPart<T> m1, PatternPart<T> m2) =>
            new PatternPart<T>(c => m1.Matches(c) ^ m2.Matches(c));

        public static PatternPart<T> NOT(PatternPart<T> match) =>
            new PatternPart<T>(c => !match.Matches(c));

        public int Chances { get; private set; }


        public PatternPart<T> Breaking { get; private set; }

        public PatternPart<T> RepeatingEvaluator { get; private set; }

        public bool HasBreaking => Breaking != null;

        public bool IsRepeating => RepeatingEvaluator != null;

        public PatternPart(Predicate<PatternContext<T>> predicate)
        {
            this.predicate = predicate;
            Chances = DEFAULT_CHANCES;
            Breaking = null;
            RepeatingEvaluator = null;
        }

        public bool Matches(PatternContext<T> context)
        {
            return predicate(context);
        }

        /// <summary>
        /// Returns false when no breaking part is set, without evaluating anything.
        /// </summary>
        public bool IsBreaking(PatternContext<T> context)
        {
            return HasBreaking && Breaking.Matches(context);
        }

        public PatternPart<T> SetChances(int chances)
        {
            Chances = chances;
            return this;
        }

        public PatternPart<T> SetBreaking(PatternPart<T> breaking)
        {
            Breaking = breaking;
            return this;
        }


        public PatternPart<T> SetRepeating(PatternPart<T> repeatingEvaluator)
        {
            RepeatingEvaluator = repeatingEvaluator;
            return this;
        }

        public PatternPart<T> SetRepeating(Predicate<PatternContext<T>> repeatingEvaluator)
        {
            return SetRepeating(new PatternPart<T>(repeatingEvaluator));
        }

        /// <summary>
        /// An always-true evaluator makes IsRepeating true without adding any condition of its own
        /// on continuing.
        /// </summary>
        public PatternPart<T> SetRepeating()
        {
            return SetRepeating(c => true);
        }
    }
}

/*
 * Filters a token list, dropping bold and italic control tokens that repeat or cancel out against
 * the token before them. Two private predicates each take a token and its predecessor and compare
 * their parsed names and open or closed state. Positions matched by either predicate are
 * collected, and the result keeps every other token in its original order.
 */
using SytaRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Utilities.BBCode
{
    public static class BBCodeUtils
    {
        public static IEnumerable<string> RemoveDuplicateControlTokens(IEnumerable<string> tokens)
        {
            List<int> eliminatedIndices = tokens.IndexesOfByPrev(DuplicateStyleTokens).ToList();
            eliminatedIndices.AddRange(tokens.IndexesOfByPrev(UnusedStyleTokens).SelectMany(i => PrimitiveUtils.Range(i - 1, i)));
            // The index here is each token's position in the original sequence, so the collected
            // positions must refer to that same sequence. The input is enumerated again at this
            // point.
            return tokens.Where((s, i) => !eliminatedIndices.Contains(i));
        }

        private static bool DuplicateStyleTokens(string cur, string prev)
        {
            var tCur = BBToken.Parse(cur);
            var tPrev = BBToken.Parse(prev);
            if (tCur == null || tPrev == null) return false;
            if (tCur.Name != tPrev.Name) return false;
            if (tCur.Name != "b" && tCur.Name != "i") return false;
            // Example: "[b]" after "[b]", or "[/i]" after "[/i]", returns true. Plain words never
            // match because Parse returns null for them. Tags other than b and i are rejected by
            // the name check.
            return tCur.IsClosed == tPrev.IsClosed;
        }

        private static bool UnusedStyleTokens(string cur, string prev)
        {
            var tCur = BBToken.Parse(cur);
            var tPrev = BBToken.Parse(prev);
            if (tCur == null || tPrev == null) return false;
            if (tCur.Name != tPrev.Name) return false;
            if (tCur.Name != "b" && tCur.Name != "i") return false;
            // Example: "[/b]" right after "[b]" returns true, as does "[i]" right after "[/i]".
            // Both are a pair that opens and immediately closes, or closes and immediately
            // reopens, the same style.
            return tCur.IsClosed != tPrev.IsClosed;
        }
    }
}

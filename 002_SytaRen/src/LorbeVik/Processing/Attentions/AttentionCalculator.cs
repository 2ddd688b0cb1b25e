/*
 * Turns a session's eye data into fixations and looks for attention patterns in them. The
 * constructor computes the fixations, builds a matcher over them and fills a table that maps each
 * attention id to an ordered array of pattern parts. FindMatches lets the matcher evaluate the
 * array for the given id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Session;
using static SytaRen.TransferModel.Session.SessionData;
using SytaRen.TransferModel.Utilities.Fixation;
using SytaRen.Utilities.Extensions;
using LorbeVik.Processing.AttentionPatterns.Matching;
using UnityEngine;

namespace LorbeVik.Processing.Attentions {
    public class AttentionCalculator
    {
        private readonly PatternMatcher<Fixation> matcher;
        private Dictionary<long, PatternPart<Fixation>[]> patterns;

        public AttentionCalculator(ISessionData data) {
            var eyeEvents = data.CalculateFixations();
            matcher = new PatternMatcher<Fixation>(eyeEvents, false);
            patterns = GetAttentionPatterns();
        }

        public IEnumerable<MatchResult<Fixation>> FindMatches(long attentionId) {
            if (patterns.ContainsKey(attentionId))
                return matcher.Evaluate(patterns[attentionId]);
            // Ids without a pattern, such as 5 and 7, give an empty result rather than an error.
            return new MatchResult<Fixation>[] {};
        }

        private Dictionary<long, PatternPart<Fixation>[]> GetAttentionPatterns() {
            var patterns = new Dictionary<long, PatternPart<Fixation>[]>();
            
            patterns.Add(1, new PatternPart<Fixation>[] {
                    MatchHitType(ScanpathPoint.HitType.outside).SetRepeating(RepeatSumAtLeastDuration(2))
                }
            );
            
            // Word indices here are relative to the first earlier match. If that match is on word
            // 5, the parts accept words 5, 6 and 7, each possibly repeated, and then word 5 again
            // with 10 chances.
            patterns.Add(2, new PatternPart<Fixation>[] {
                    MatchRelWordIndex(0).SetRepeating(),
                    MatchRelWordIndex(1).SetRepeating(),
                    MatchRelWordIndex(2).SetRepeating(),
                    MatchRelWordIndex(0).SetChances(10)
                }
            );
            
            patterns.Add(3, new PatternPart<Fixation>[] {
                    SameWord().SetRepeating(RepeatSumAtLeastDuration(2))
                }
            );
            
            
            // Accepts a fixation two words after the first earlier match only when it is the first
            // word of the next line on the same page. A move to the next page or to the word in
            // between breaks the part.
            patterns.Add(4, new PatternPart<Fixation>[] {
                    MatchRelWordIndex(0),
                    PatternPart<Fixation>.AND(
                        MatchRelWordIndex(2), 
                        MatchNewLine())
                        .SetBreaking(
                            PatternPart<Fixation>.OR(
                                MatchNewPage(),
                                MatchRelWordIndex(1)))
                }
            );

            
            // Repeats on one word while the summed durations stay below 0.020 per letter, for
            // example below 0.1 for a five-letter word. If the first fixation has no word, the
            // comparison with null is false.
            patterns.Add(6, new PatternPart<Fixation>[] {
                    SameWord().SetRepeating(new PatternPart<Fixation>(
                        c => c.CurRepeatingMatches.Sum(f => f.Duration) <
                        c.CurRepeatingMatches.First().Word?.Measure.Word.Length * 0.020f)
                    )
                }
            );

            
            // Repeating on one word goes on until the summed duration reaches 1. The part breaks
            // when the current fixation starts more than 0.5 after the end of the last earlier
            // match.
            var breakingThreshold = 0.5f;
            patterns.Add(8, new PatternPart<Fixation>[] {
                SameWord().SetRepeating(RepeatSumAtLeastDuration(1))
                    .SetChances(PatternPart<Fixation>.INFINITE_CHANCES).SetBreaking(MaxTimeSinceLastMatch(breakingThreshold))
                }
            );
            

            return patterns;
        }
        

        private PatternPart<Fixation> MaxTimeSinceLastMatch(float seconds) {
            return new PatternPart<Fixation>(c =>
                c.CurRepeatingMatches.Count > 0 &&
                c.CurElement.StartTime > c.PrevMatches.Last().EndTime + seconds);
        }

        private PatternPart<Fixation> SameWord() {
            return MatchRelWordIndex(0).SetRepeating();
        }

        private PatternPart<Fixation> MatchNewPage() {
            return new PatternPart<Fixation>(c =>
                c.CurElement.WordIndex >= 0 &&
                c.PrevMatches.Last().WordIndex >= 0 &&
                c.CurElement.Word.PageIndex == c.PrevMatches.Last().Word.PageIndex + 1
            );
        }

        private PatternPart<Fixation> MatchNewLine() {
            return new PatternPart<Fixation>(NewLineCheck);
        }

        private bool NewLineCheck(PatternContext<Fixation> c) {
            // The WordIndex checks come first, so Word is read only for fixations with a word
            // index of zero or more. The remaining checks require the same page, the following
            // line and position 0 on that line.
            return c.CurElement.WordIndex >= 0 &&
                   c.PrevMatches.Last().WordIndex >= 0 &&
                   c.CurElement.Word.PageIndex == c.PrevMatches.Last().Word.PageIndex &&
                   c.CurElement.Word.LineIndex == c.PrevMatches.Last().Word.LineIndex + 1 && // next line
                   c.CurElement.Word.LinePos == 0; // first word in line
        }

        private PatternPart<Fixation> MatchHitType(ScanpathPoint.HitType hitType) {
            return new PatternPart<Fixation>(c => c.CurElement.HitType == hitType);
        }

        private PatternPart<Fixation> RepeatSumAtLeastDuration(float seconds) {
            return new PatternPart<Fixation>(c =>
                c.CurRepeatingMatches.Sum(f => f.Duration) >= seconds);
        }

        private PatternPart<Fixation> MatchRelWordIndex(int relIndex) {
            // With no earlier match, relative index 0 accepts a fixation on the same word as every
            // fixation already gathered by the repeating part, or any stimulus fixation when none
            // has been gathered yet. Any other relative index fails until an earlier match exists.
            var relWordIndexPart = new PatternPart<Fixation>(c =>
                // special 1st word case:
                // start of repeating and no group match yet - any same hit type word (with same Index as itself) is a match
                (relIndex == 0 && c.PrevMatches.Count == 0 &&
                    c.CurRepeatingMatches.All(f => GetWordIndex(f) == GetWordIndex(c.CurElement)))
                // Word Index is previous + relIndex
                || (c.PrevMatches.Count > 0 && GetWordIndex(c.CurElement) ==
                    GetWordIndex(c.PrevMatches.First()) + relIndex));

            return PatternPart<Fixation>.AND(MatchHitType(ScanpathPoint.HitType.stimulus), relWordIndexPart);
        }

        /// <summary>
        /// Takes the most frequent word index among the fixation's members, for example 3 for
        /// members on words 3, 3 and 4. On a tie, the group seen first wins because the ordering is
        /// stable. First throws if no member has a word index.
        /// </summary>
        private int GetWordIndex(Fixation fix) {
            return fix.Members
                .Where(p => p.WordIndex.HasValue)
                .GroupBy(p => p.WordIndex.Value)
                .OrderByDescending(g => g.Count())
                .First()
                .Key;
        }
    }
}

/*
 * Ties one word attention to the session: it is valid only with a word index of zero or more, and
 * it marks that word, always in the blue highlight color, from its start time to its end time.
 */
using SytaRen.TransferModel.Session;
using UnityEngine;

namespace SytaRen.AttentionPatterns
{
    /// <summary>
    /// An attention on one word of the book, from its start to its end time.
    /// </summary>
    public class ResolvedWordAttention : ResolvedAttention
    {
        private readonly WordAttention wordAttention;

        public ResolvedWordAttention(WordAttention att, ISessionData session) : base(att, session)
        {
            wordAttention = att;
        }

        public override bool IsValid()
        {
            return wordAttention.WordIndex >= 0;
        }

        public override float GetStartTime()
        {
            return wordAttention.StartTime;
        }

        public override bool IsTimeWithin(float time)
        {
            // Both ends are included: with a start time of 2 and an end time of 5, the times 2 and
            // 5 are both within.
            return time >= wordAttention.StartTime && time <= wordAttention.EndTime;
        }

        public override int? GetWordIndex(float time)
        {
            return IsTimeWithin(time) ? wordAttention.WordIndex : (int?)null;
        }

        public override int? GetFocusWordIndex()
        {
            // Unlike GetWordIndex, this gives the word whatever the time.
            return wordAttention.WordIndex;
        }

        public override Color GetColor(float time)
        {
            return DRASATORConstants.COLOR_BLUE_HIGHLIGHT;
        }

        public override float GetDuration()
        {
            return wordAttention.EndTime - wordAttention.StartTime;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.Utilities.Fixation;
using UnityEngine;

namespace SytaRen.AttentionPatterns
{
    /// <summary>
    /// An attention made of fixations of the session, named by their indices. It lasts from the
    /// first fixation's start to the last one's end, and its focus word is the word the fixations
    /// rest on longest.
    /// </summary>
    public class ResolvedFixationAttention : ResolvedAttention
    {
        private readonly List<Fixation> fixations;

        public ResolvedFixationAttention(FixationAttention att, ISessionData session) : base(att, session)
        {
            var indices = new HashSet<int>(att.FixationIndices);
            fixations = session.GetFixations().Where(f => indices.Contains(f.Index)).OrderBy(f => f.StartTime).ToList();
        }

        public override bool IsValid()
        {
            return fixations.Count > 0;
        }

        public override float GetStartTime()
        {
            return fixations.First().StartTime;
        }

        public override bool IsTimeWithin(float time)
        {
            return time >= GetStartTime() && time <= fixations.Max(f => f.EndTime);
        }

        public override int? GetWordIndex(float time)
        {
            return fixations.FirstOrDefault(f => time >= f.StartTime && time <= f.EndTime)?.WordIndex;
        }

        public override int? GetFocusWordIndex()
        {
            return fixations
                .Where(f => f.WordIndex.HasValue)
                .GroupBy(f => f.WordIndex.Value)
                .OrderByDescending(g => g.Sum(f => f.Duration))
                .Select(g => (int?)g.Key)
                .FirstOrDefault();
        }

        public override Color GetColor(float time)
        {
            return DRASATORConstants.COLOR_BLUE_HIGHLIGHT;
        }

        public override float GetDuration()
        {
            return fixations.Max(f => f.EndTime) - GetStartTime();
        }
    }
}

/*
 * Picks from the session's scanpath the points whose positions are listed in the attention's links
 * and keeps them sorted by start time; every query below reads that list. Start time, duration and
 * IsTimeWithin need IsValid to be true first, since First and Max throw on an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Session;
using UnityEngine;

namespace SytaRen.AttentionPatterns
{
    /// <summary>
    /// An attention made of scanpath points, named by their place in the scanpath. Its focus word
    /// is the word its points rest on longest.
    /// </summary>
    public class ResolvedScanpathAttention : ResolvedAttention
    {
        private readonly List<SessionData.ScanpathPoint> points;

        public ResolvedScanpathAttention(ScanpathAttention att, ISessionData session) : base(att, session)
        {
            var links = new HashSet<int>(att.Links);
            // The index i is the point's position in the scanpath as returned, before sorting;
            // links past its end simply match nothing.
            points = session.GetScanpath().Where((p, i) => links.Contains(i)).OrderBy(p => p.StartTime).ToList();
        }

        public override bool IsValid()
        {
            return points.Count > 0;
        }

        public override float GetStartTime()
        {
            return points.First().StartTime;
        }

        public override bool IsTimeWithin(float time)
        {
            return time >= GetStartTime() && time <= points.Max(p => p.EndTime);
        }

        public override int? GetWordIndex(float time)
        {
            // With overlapping points the earliest-starting one holding the time wins; a time in a
            // gap gives null.
            return points.FirstOrDefault(p => time >= p.StartTime && time <= p.EndTime)?.WordIndex;
        }

        public override int? GetFocusWordIndex()
        {
            // Negative word indices are skipped too; e.g. word 3 at 0.2+0.3 beats word 5 at 0.4,
            // and ties go to the word seen first.
            return points
                .Where(p => p.WordIndex.HasValue && p.WordIndex >= 0)
                .GroupBy(p => p.WordIndex.Value)
                .OrderByDescending(g => g.Sum(p => p.Duration))
                .Select(g => (int?)g.Key)
                .FirstOrDefault();
        }

        public override Color GetColor(float time)
        {
            return DRASATORConstants.COLOR_BLUE_HIGHLIGHT;
        }

        public override float GetDuration()
        {
            return points.Max(p => p.EndTime) - GetStartTime();
        }
    }
}

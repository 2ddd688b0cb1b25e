/*
 * Wraps the scanpath points of one fixation and derives its timing, position, hit type and
 * dominant word from them. The constructor keeps the given list and reads the shared fixation
 * number as Index. Word depends on WordIndex, which depends on HitType, which comes from
 * GetAvgHitType. The times and the count go through LazyIn with their backing fields.
 */
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Extensions;
using static SytaRen.TransferModel.Session.SessionData;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.Utilities.Fixation
{
    public class Fixation
    {
        private readonly List<ScanpathPoint> points;

        public IEnumerable<ScanpathPoint> Members { get { return this.points; } }
        public int Index { get; private set; }

        private float? startTime;
        public float StartTime { get { return this.startTime.LazyIn(ref this.startTime, () => points.Min(p => p.StartTime)).Value; } }
        private float? endTime;
        public float EndTime { get { return this.endTime.LazyIn(ref this.endTime, () => points.Max(p => p.EndTime)).Value; } }
        private float? duration = null;
        /// <summary>
        /// Duration is the span from the earliest start to the latest end, not a sum: points at
        /// 1.0–1.2 and 1.3–1.5 give 0.5.
        /// </summary>
        public float Duration { get { return this.duration.LazyIn(ref this.duration, () => this.EndTime - this.StartTime).Value; } }
        private int? count;
        public int Count { get { return count.LazyIn(ref count, () => this.points.Count()).Value; } }

        private int? wordIndex = null;
        public int? WordIndex
        {
            get
            {
                if (this.wordIndex != null)
                    return this.wordIndex;
                if (this.HitType != ScanpathPoint.HitType.Word)
                    return null;
                // else:
                var validPoints = points.Where(p => p.WordIndex >= 0);
                // Points with a negative or missing word index are left out, and the word with the
                // largest summed duration wins, so word 4 seen for 120 and 80 beats word 5 seen
                // for 150.
                var dominantWord = validPoints.GroupBy(p => p.WordIndex.Value).OrderByDescending(g => g.Sum(p => p.Duration)).FirstOrDefault();
                return dominantWord?.Key;
            }
        }
        
        private ScanpathPoint.HitType? hit = null;
        public ScanpathPoint.HitType HitType
        {
            get
            {
                if (this.hit != null)
                    return hit.Value;
                // else:
                this.hit = GetAvgHitType();
                return hit.Value;
            }            
        }

        private WordLayout word = null;
        public WordLayout Word
        {
            get
            {
                if (word != null)
                    return word;
                if (WordIndex == null)
                    return null;
                // else:
                word = this.Members.First().Parent.BookLayout.GetWordLayout(WordIndex.Value);
                return word;
            }
        }

        public Fixation(List<ScanpathPoint> points)
        {
            this.points = points;
            // Single throws unless exactly one fixation value is left, so the points passed in
            // must come from a single fixation.
            this.Index = points.Distinct(p => p.Fixation).WithValue().Single();
        }

        public JsonVector2 GetWeightedAverage()
        {
            float x = (float)points.WeightedAverage(f => f.XRaw, f => f.ClusterCount);
            float y = (float)points.WeightedAverage(f => f.YRaw, f => f.ClusterCount);
            return new JsonVector2(x, y);
        }

        private ScanpathPoint.HitType GetAvgHitType()
        {
            var mostCommonHit = points.GroupBy(p => p.Hit).MaxBy(g => g.Sum(p => p.Duration)).Key;
            return mostCommonHit;
        }
    }
}

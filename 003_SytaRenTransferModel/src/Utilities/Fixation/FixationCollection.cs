/*
 * Splits a session's scanpath into Fixation objects, one per cluster of points sharing a fixation
 * number, and lets callers enumerate them in cluster order.
 */
using SytaRen.TransferModel.Session;
using static SytaRen.TransferModel.Session.SessionData;
using SytaRen.Utilities.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.Utilities.Fixation
{
    public class FixationCollection : IEnumerable<Fixation>
    {
        private readonly List<Fixation> fixations;

        public int Count
        {
            get { return fixations.Count; }
        }

        /// <summary>
        /// When no scanpath is given, the session's own GetScanpath result is used.
        /// </summary>
        public FixationCollection(ISessionData data) : this(data, data.GetScanpath()) {}

        public FixationCollection(ISessionData data, IEnumerable<ScanpathPoint> scanpath)
        {
            this.fixations = new List<Fixation>();
            // Clusters whose fixation key is null are dropped before each remaining cluster is
            // wrapped as a Fixation.
            fixations = scanpath.ClusterBy(p => p.Fixation).Where(c => c.Key != null).Select(c => new Fixation(c.ToList())).ToList();
        }

        public IEnumerator<Fixation> GetEnumerator()
        {
            return fixations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fixations.GetEnumerator();
        }
    }
}

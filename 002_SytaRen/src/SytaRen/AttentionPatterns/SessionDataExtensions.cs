using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Session;

namespace SytaRen.AttentionPatterns
{
    public static class SessionDataExtensions
    {
        /// <summary>
        /// The session's attentions tied to its data, in the session's order. Attentions that
        /// cannot be resolved (no fixations, points or word) are left out.
        /// </summary>
        public static List<ResolvedAttention> GetResolvedAttentions(this SessionData data)
        {
            return data.GetAttentions()
                .Select(a => Resolve(a, data))
                .Where(r => r != null && r.IsValid())
                .ToList();
        }

        private static ResolvedAttention Resolve(Attention att, SessionData data)
        {
            if (att is FixationAttention)
            {
                return new ResolvedFixationAttention((FixationAttention)att, data);
            }
            if (att is ScanpathAttention)
            {
                return new ResolvedScanpathAttention((ScanpathAttention)att, data);
            }
            if (att is WordAttention)
            {
                return new ResolvedWordAttention((WordAttention)att, data);
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Utilities
{
    public static class PrimitiveUtils
    {
        /// <summary>
        /// Both ends included: Range(1, 3) gives 1, 2, 3. A "to" below "from" gives nothing.
        /// </summary>
        public static IEnumerable<int> Range(int from, int to)
        {
            return Enumerable.Range(from, Math.Max(0, to - from + 1));
        }

        public static T ParseEnum<T>(int value) where T : struct
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// "1920,1080" with ',' gives { 1920, 1080 }.
        /// </summary>
        public static long[] StringToLongArray(string str, char separator)
        {
            return str.Split(separator).Select(s => long.Parse(s.Trim())).ToArray();
        }

        /// <summary>
        /// Seconds as days, hours, minutes and seconds, with labels in that order, leaving out
        /// units that are zero: 3725 with { "d", "h", "m", "s" } gives "1h 2m 5s", 0 gives "0s".
        /// </summary>
        public static string TimeToText(int secs, string[] labels)
        {
            int[] parts = { secs / 86400, secs % 86400 / 3600, secs % 3600 / 60, secs % 60 };
            var texts = parts.Select((p, i) => p == 0 ? null : p + labels[i]).Where(t => t != null).ToList();
            return texts.Count > 0 ? string.Join(" ", texts) : 0 + labels[3];
        }
    }
}

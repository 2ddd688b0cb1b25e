using System;
using System.Linq;

namespace SytaRen
{
    /// <summary>
    /// A dotted version such as "1.4.2.118", ordered part by part as numbers, so "1.10" is newer
    /// than "1.9". Missing parts count as 0; the digits at the start of a part are its number.
    /// </summary>
    public class VersionNumber : IComparable<VersionNumber>
    {
        private readonly string text;
        private readonly int[] parts;

        public VersionNumber(string version)
        {
            text = version ?? "";
            parts = text.Trim().TrimStart('v', 'V').Split('.').Select(ParsePart).ToArray();
        }

        private static int ParsePart(string part)
        {
            var digits = new string(part.Trim().TakeWhile(char.IsDigit).ToArray());
            int value;
            return int.TryParse(digits, out value) ? value : 0;
        }

        public int CompareTo(VersionNumber other)
        {
            if (other == null)
            {
                return 1;
            }
            for (var i = 0; i < Math.Max(parts.Length, other.parts.Length); i++)
            {
                var compared = (i < parts.Length ? parts[i] : 0).CompareTo(i < other.parts.Length ? other.parts[i] : 0);
                if (compared != 0)
                {
                    return compared;
                }
            }
            return 0;
        }

        public static bool operator >(VersionNumber a, VersionNumber b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <(VersionNumber a, VersionNumber b)
        {
            return a.CompareTo(b) < 0;
        }

        public static implicit operator string(VersionNumber version)
        {
            return version?.ToString();
        }

        public override string ToString()
        {
            return text;
        }

        /// <summary>
        /// With includeBuild false only the first three parts are given, e.g. "1.4.2" for
        /// "1.4.2.118".
        /// </summary>
        public string ToString(bool includeBuild)
        {
            return includeBuild ? text : string.Join(".", text.Split('.').Take(3));
        }
    }
}

/*
 * Wraps a command-line style list of strings so callers can test for flags and read the token
 * after a flag, either raw, as an int, or as a separated list of ints or longs. Every lookup goes
 * through GetAfter, which finds the first exact match and returns the token after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.Extensions;

namespace SytaRen.Utilities
{
    public class Arguments
    {
        private string[] args;

        public Arguments(IEnumerable<string> args)
        {
            // Copied into an array once, so indexing and Count are cheap and later changes to the
            // source sequence do not show here.
            this.args = args.ToArray();
        }

        public string this[int index]
        {
            get
            {
                // An index at or past the end gives null instead of throwing.
                return args.Length > index ? args[index] : null;
            }
        }
        public int Count => args.Length;

        public bool Has(string target)
        {
            return HasAny(target);
        }

        public bool HasAny(params string[] targets)
        {
            // Matching is exact and case-sensitive, and the result is true if any target appears
            // anywhere in the list.
            return targets.Any(t => args.Any(s => s == t));
        }

        public string GetAfter(string target)
        {
            // Only the first occurrence counts, and a target in last place gives null. For
            // example, ["-n","5"] gives "5" for "-n".
            var index = args.IndexOf(s => s.Equals(target));
            if (index >= 0)
            {
                return args.Skip(index + 1).FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        public int? GetIntAfter(string target)
        {
            var next = GetAfter(target);
            if (next != null)
            {
                if (int.TryParse(next, out int value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public int[] GetIntsAfter(string target, char separator = ',')
        {
            var next = GetAfter(target);
            if (next != null)
            {
                // Every piece must parse, so "1,2,3" gives [1,2,3] but "1,,3" throws a
                // FormatException.
                return next.Split(separator).Select(int.Parse).ToArray();
            }
            else
            {
                return new int[0];
            }
        }

        public long[] GetLongsAfter(string target, char separator = ',')
        {
            var next = GetAfter(target);
            if (next != null)
            {
                return next.Split(separator).Select(long.Parse).ToArray();
            }
            else
            {
                return new long[0];
            }
        }
    }
}

using System;

namespace SytaRen.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Splits a trailing number off a name: "notes12" gives ("notes", 12). A name without a
        /// trailing number gives the whole name and null.
        /// </summary>
        public static Tuple<string, int?> SeparateNumber(string name)
        {
            int start = name.Length;
            while (start > 0 && char.IsDigit(name[start - 1]))
            {
                start--;
            }

            if (start == name.Length)
            {
                return new Tuple<string, int?>(name, null);
            }

            return new Tuple<string, int?>(name.Substring(0, start), int.Parse(name.Substring(start)));
        }
    }
}

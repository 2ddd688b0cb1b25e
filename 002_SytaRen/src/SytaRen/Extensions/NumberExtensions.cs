using System.Globalization;

namespace SytaRen.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>
        /// The number rounded to the given decimals in the culture's notation. Without
        /// trailingZeros, zeros at the end of the decimals are left out: 12.50 with 2 decimals
        /// shows as "12,5" in Danish and 12.0 with 1 decimal as "12".
        /// </summary>
        public static string ToLocalString(this float number, int decimals, CultureInfo culture, bool trailingZeros)
        {
            string format = trailingZeros ? "F" + decimals : "0." + new string('#', decimals);
            return number.ToString(format, culture);
        }
    }
}

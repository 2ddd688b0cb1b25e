using System;

namespace SytaRen.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds from the time until now; negative for a time still to come.
        /// </summary>
        public static double SecondsSince(this DateTime time)
        {
            return (DateTime.Now - time).TotalSeconds;
        }
    }
}

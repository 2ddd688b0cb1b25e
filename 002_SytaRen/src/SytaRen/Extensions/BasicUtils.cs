using System;

namespace SytaRen.Extensions
{
    public static class BasicUtils
    {
        /// <summary>
        /// True when a and b are at most tolerance apart.
        /// </summary>
        public static bool Approx(float a, float b, float tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        public static T GetEnumMember<T>(int value) where T : struct
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// The enum value named by the text, in any letter case, or null for a null text or an
        /// unknown name.
        /// </summary>
        public static T? ParseEnum<T>(string text) where T : struct
        {
            T value;
            if (text != null && Enum.TryParse(text, true, out value))
            {
                return value;
            }
            return null;
        }
    }
}

/*
 * Returns the current value, or the generator's result when the current value is null, and writes
 * the chosen value to field so a cache fills on first use.
 */
using System;

namespace SytaRen.Utilities
{
    public static class MetaUtils
    {
        public static T LazyIn<T>(T curValue, out T field, Func<T> generator)
        {
            T value;
            // For non-nullable value types this test is never true, so the generator never runs.
            if (curValue == null)
            {
                value = generator();
            }
            else
            {
                value = curValue;
            }

            field = value;
            return value;
        }
    }
}

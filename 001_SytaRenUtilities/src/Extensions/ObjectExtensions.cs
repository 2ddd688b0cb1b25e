using System;

namespace SytaRen.Utilities.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Lazy field access: returns curValue when it is set, else runs the generator once and
        /// stores its result in field, e.g. <c>x.LazyIn(ref x, () => Compute())</c>.
        /// </summary>
        public static T LazyIn<T>(this T curValue, ref T field, Func<T> generator)
        {
            if (curValue == null)
            {
                field = generator();
                return field;
            }
            return curValue;
        }
    }
}

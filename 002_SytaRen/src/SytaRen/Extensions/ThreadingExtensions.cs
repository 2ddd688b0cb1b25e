using System;
using System.Collections;
using SytaRen.TransferModel.Basic;

namespace SytaRen.Extensions
{
    public static class ThreadingExtensions
    {
        /// <summary>
        /// Coroutine that waits a frame at a time until another thread sets First, then hands
        /// Second to the callback on the main thread. If First never turns true, it waits forever.
        /// </summary>
        public static IEnumerator WaitForAsyncThread<T>(this JsonTuple<bool, T> carry, Action<T> mainCallback)
        {
            while (!carry.First)
            {
                yield return null;
            }
            mainCallback?.Invoke(carry.Second);
        }
    }
}

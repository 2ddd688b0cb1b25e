/*
 * Adds a Foreach extension that runs an action on every element of any ICollection, in enumeration
 * order.
 */
using System;
using System.Collections.Generic;

namespace SytaRen.Extensions
{
    public static class CollectionExtensions
    {
        public static void Foreach<TValue>(this ICollection<TValue> collection, Action<TValue> action)
        {
            foreach (var item in collection)
            {
                action(item);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Utilities.Extensions
{
    /// <summary>
    /// Sequence and collection helpers that System.Linq lacks on netstandard2.1.
    /// </summary>
    public static class LINQExtensions
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Index of the first item that matches, or -1 if none does.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Indexes of every item that matches.
        /// </summary>
        public static IEnumerable<int> IndexesOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Select((item, i) => predicate(item) ? i : -1).Where(i => i >= 0).ToList();
        }

        /// <summary>
        /// Indexes of every item that matches together with the item before it (current, previous).
        /// The first item has no previous one and is never given.
        /// </summary>
        public static IEnumerable<int> IndexesOfByPrev<T>(this IEnumerable<T> source, Func<T, T, bool> predicate)
        {
            var list = source.ToList();
            var result = new List<int>();
            for (int i = 1; i < list.Count; i++)
            {
                if (predicate(list[i], list[i - 1]))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// One result per item from the item and the one before it (current, previous); the first
        /// item is paired with default(T).
        /// </summary>
        public static IEnumerable<R> SelectByPrev<T, R>(this IEnumerable<T> source, Func<T, T, R> selector)
        {
            T prev = default(T);
            var result = new List<R>();
            foreach (T item in source)
            {
                result.Add(selector(item, prev));
                prev = item;
            }
            return result;
        }

        /// <summary>
        /// Joins the items' text with the separator. A null sequence gives an empty string.
        /// </summary>
        public static string BuildString<T>(this IEnumerable<T> source, string separator)
        {
            return BuildString(source, item => item == null ? string.Empty : item.ToString(), separator);
        }

        public static string BuildString<T>(this IEnumerable<T> source, Func<T, string> toString, string separator)
        {
            if (source == null)
            {
                return string.Empty;
            }
            return string.Join(separator, source.Select(toString));
        }

        /// <summary>
        /// Cuts the sequence after each item that matches; the matching item ends its batch.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> BatchAfter<T>(this IEnumerable<T> source, Func<T, bool> isLast)
        {
            var batch = new List<T>();
            foreach (T item in source)
            {
                batch.Add(item);
                if (isLast(item))
                {
                    yield return batch;
                    batch = new List<T>();
                }
            }
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Largest selected value, or defaultValue for an empty sequence.
        /// </summary>
        public static K Max<T, K>(this IEnumerable<T> source, Func<T, K> selector, K defaultValue)
        {
            return source.Any() ? source.Max(selector) : defaultValue;
        }

        /// <summary>
        /// Smallest selected value, or defaultValue for an empty sequence.
        /// </summary>
        public static K Min<T, K>(this IEnumerable<T> source, Func<T, K> selector, K defaultValue)
        {
            return source.Any() ? source.Min(selector) : defaultValue;
        }

        /// <summary>
        /// Groups runs of consecutive items with the same key; a key that comes back later starts
        /// a new group.
        /// </summary>
        public static IEnumerable<IGrouping<K, T>> ClusterBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            var result = new List<IGrouping<K, T>>();
            var run = new List<T>();
            K runKey = default(K);
            foreach (T item in source)
            {
                K key = keySelector(item);
                if (run.Count > 0 && !EqualityComparer<K>.Default.Equals(key, runKey))
                {
                    result.Add(ToGrouping(run, runKey));
                    run = new List<T>();
                }
                runKey = key;
                run.Add(item);
            }
            if (run.Count > 0)
            {
                result.Add(ToGrouping(run, runKey));
            }
            return result;
        }

        private static IGrouping<K, T> ToGrouping<T, K>(List<T> run, K key)
        {
            return run.GroupBy(item => key).First();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Sets the item at index; an index at or past the end grows the list (with default
        /// values in any gap) so the item lands there.
        /// </summary>
        public static void Set<T>(this List<T> list, int index, T value)
        {
            while (list.Count <= index)
            {
                list.Add(default(T));
            }
            list[index] = value;
        }

        /// <summary>
        /// The distinct keys of the sequence, in first-seen order.
        /// </summary>
        public static IEnumerable<K> Distinct<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            return source.Select(keySelector).Distinct();
        }

        /// <summary>
        /// Items of the sequence, first of each key kept.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            var seen = new HashSet<K>();
            return source.Where(item => seen.Add(keySelector(item))).ToList();
        }

        /// <summary>
        /// Drops the nulls and unwraps the rest.
        /// </summary>
        public static IEnumerable<T> WithValue<T>(this IEnumerable<T?> source) where T : struct
        {
            return source.Where(v => v.HasValue).Select(v => v.Value);
        }

        /// <summary>
        /// Sum of value times weight, divided by the sum of the weights.
        /// </summary>
        public static double WeightedAverage<T>(this IEnumerable<T> source, Func<T, float> value, Func<T, int> weight)
        {
            double weighted = source.Sum(item => (double)value(item) * weight(item));
            return weighted / source.Sum(weight);
        }

        /// <summary>
        /// The item with the smallest key; the first one wins a tie. Throws on an empty sequence.
        /// </summary>
        public static T MinBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            return Best(source, keySelector, c => c < 0);
        }

        /// <summary>
        /// The item with the largest key; the first one wins a tie. Throws on an empty sequence.
        /// </summary>
        public static T MaxBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            return Best(source, keySelector, c => c > 0);
        }

        private static T Best<T, K>(IEnumerable<T> source, Func<T, K> keySelector, Func<int, bool> isBetter)
        {
            var comparer = Comparer<K>.Default;
            bool found = false;
            T best = default(T);
            K bestKey = default(K);
            foreach (T item in source)
            {
                K key = keySelector(item);
                if (!found || isBetter(comparer.Compare(key, bestKey)))
                {
                    found = true;
                    best = item;
                    bestKey = key;
                }
            }
            if (!found)
            {
                throw new InvalidOperationException("Sequence contains no elements");
            }
            return best;
        }

        /// <summary>
        /// Value under key, or defaultValue when the key (or the dictionary) is missing.
        /// </summary>
        public static V TryGetWithDefault<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default(V))
        {
            V value;
            if (dictionary != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Adds or replaces every pair.
        /// </summary>
        public static void AddRange<K, V>(this IDictionary<K, V> dictionary, IEnumerable<KeyValuePair<K, V>> pairs)
        {
            foreach (var kv in pairs.ToList())
            {
                dictionary[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// Adds every item; a null sequence adds nothing, as for GuiWizBookSelector.SetBooks
        /// without a selection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items?.ToList() ?? new List<T>())
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// The set union of the sequence and one more item.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> source, T item)
        {
            return source.Union(new[] { item });
        }

        public static void EnqueueAll<T>(this Queue<T> queue, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                queue.Enqueue(item);
            }
        }

        public static void Swap<T>(this IList<T> list, int first, int second)
        {
            T temp = list[first];
            list[first] = list[second];
            list[second] = temp;
        }

        /// <summary>
        /// Item at index, or default(T) when the index is outside the list.
        /// </summary>
        public static T TryGet<T>(this IList<T> list, int index)
        {
            return index >= 0 && index < list.Count ? list[index] : default(T);
        }

        public static T[] SubArray<T>(this T[] data, int start, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// Items in random order.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            var list = source.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                list.Swap(i, random.Next(i + 1));
            }
            return list;
        }

        /// <summary>
        /// Sample standard deviation (divides by n - 1), so a single value gives NaN.
        /// </summary>
        public static double StdDev(this IEnumerable<double> values)
        {
            var list = values.ToList();
            double mean = list.Average();
            return Math.Sqrt(list.Sum(v => (v - mean) * (v - mean)) / (list.Count - 1));
        }

        public static double StdDev<T>(this IEnumerable<T> source, Func<T, double> selector)
        {
            return source.Select(selector).StdDev();
        }
    }
}

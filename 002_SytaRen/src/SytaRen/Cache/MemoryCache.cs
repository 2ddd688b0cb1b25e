/*
 * Keeps cached objects in one inner table per requested type, keyed by string. Every member goes
 * through GetTable, which creates a type's table on first use, so asking for a type never seen
 * before gives an empty table instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Cache
{
    /// <summary>
    /// An IObjectCache held in memory for the life of the instance; nothing is evicted.
    /// </summary>
    public class MemoryCache : IObjectCache
    {
        /// <summary>
        /// The outer key is the type argument T, not the runtime type of the object, so an object
        /// stored as a base type is found only under that base type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> objects = new Dictionary<Type, Dictionary<string, object>>();

        public IEnumerable<T> GetAll<T>()
        {
            return GetTable<T>().Values.Cast<T>();
        }

        public bool HasAll<T>(params string[] keys)
        {
            var table = GetTable<T>();
            return keys.All(table.ContainsKey);
        }

        public IEnumerable<T> GetObjects<T>(string[] keys)
        {
            var table = GetTable<T>();
            // This is lazy: the keys are checked and the objects cast only when the result is
            // enumerated, so changes to the table made before that show in it.
            return keys.Where(table.ContainsKey).Select(k => (T)table[k]);
        }

        public T GetObject<T>(string key, out bool found)
        {
            object obj;
            found = GetTable<T>().TryGetValue(key, out obj);
            return found ? (T)obj : default(T);
        }

        public void CacheObject<T>(string key, T obj)
        {
            GetTable<T>()[key] = obj;
        }

        private Dictionary<string, object> GetTable<T>()
        {
            Dictionary<string, object> table;
            if (!objects.TryGetValue(typeof(T), out table))
            {
                table = new Dictionary<string, object>();
                objects[typeof(T)] = table;
            }
            return table;
        }
    }
}

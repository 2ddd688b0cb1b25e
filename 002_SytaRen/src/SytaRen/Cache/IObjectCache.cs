using System.Collections.Generic;

namespace SytaRen.Cache
{
    /// <summary>
    /// Objects kept by key. Entries are separated by their type as well as their key, so the same
    /// key may hold one object of each type.
    /// </summary>
    public interface IObjectCache
    {
        /// <summary>
        /// Every cached object of type T.
        /// </summary>
        IEnumerable<T> GetAll<T>();

        /// <summary>
        /// True when an object of type T is cached under every key; true for no keys.
        /// </summary>
        bool HasAll<T>(params string[] keys);

        /// <summary>
        /// The cached objects of type T under the keys, in key order; keys not cached are left out.
        /// </summary>
        IEnumerable<T> GetObjects<T>(string[] keys);

        /// <summary>
        /// The object of type T under the key, or default(T) with found set to false.
        /// </summary>
        T GetObject<T>(string key, out bool found);

        /// <summary>
        /// Stores the object under the key, replacing an earlier one of the same type.
        /// </summary>
        void CacheObject<T>(string key, T obj);
    }
}

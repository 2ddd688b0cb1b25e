/*
 * A string-keyed set of values shared across a loading task's steps. Values are read back by a
 * cast to the requested type, with a default when the key is absent.
 */
using System.Collections;
using System.Collections.Generic;

namespace SytaRen.Loading
{
    public class LoadingCarry
    {
        private Dictionary<string, object> dict;

        public LoadingCarry()
        {
            dict = new Dictionary<string, object>();
        }

        public T GetValue<T>(string key)
        {
            return GetValue(key, default(T));
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            if (dict.ContainsKey(key))
            {
                return (T)dict[key];
            }
            return defaultValue;
        }
        public void SetValue<T>(string key, T value)
        {
            dict[key] = value;
        }
        public bool ContainsKey(string key)
        {
            // A key stored with a null value counts as absent.
            return dict.ContainsKey(key) && dict[key] != null;
        }
        public ICollection<string> GetKeys()
        {
            return dict.Keys;
        }
    }
}

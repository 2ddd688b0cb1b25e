using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.Extensions;

namespace SytaRen.Web
{
    /// <summary>
    /// Walks the files present in a RequestFileCacheManager one at a time. It records each one's
    /// result under a caller-chosen key so later entries can look it up, and it remembers which
    /// files succeeded so only those are deleted at the end. The file list is snapshotted once, at
    /// construction.
    /// </summary>
    public class FileCacheIterator
    {
        private RequestFileCacheManager fileCache;
        private int index;
        private List<string> cachedFiles;
        private Dictionary<string, string> results;
        private HashSet<string> completed;
        public int CachedFileCount => cachedFiles.Count;
        public string Current => cachedFiles.Count > index ? cachedFiles[index] : null;

        public FileCacheIterator(RequestFileCacheManager fileCache)
        {
            this.fileCache = fileCache;
            // Starts before the first file, so MoveNext must be called before Current is read.
            this.index = -1;
            this.cachedFiles = fileCache.GetPresentFiles().ToList();
            this.results = new Dictionary<string, string>();
            this.completed = new HashSet<string>();
        }

        public bool MoveNext()
        {
            index++;
            return cachedFiles.Count > index;
        }

        public string GetResult(string key)
        {
            return results.ContainsKey(key) ? results[key] : null;
        }

        public bool AtEnd()
        {
            return index == cachedFiles.Count - 1;
        }

        public void SetResult(string key, string result)
        {
            // The current file path is what DeleteSuccesses removes later, while the result is
            // stored under the given key, which can be a different string.
            this.completed.Add(Current);
            this.results[key] = result;
        }

        public void DeleteSuccesses()
        {
            this.completed.ForEach(p => fileCache.DeleteCache(p));
        }
    }
}

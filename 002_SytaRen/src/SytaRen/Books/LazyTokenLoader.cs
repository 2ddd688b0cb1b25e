/*
 * Builds a book's token stream on demand. The title tokens are loaded first. Whole chapters are
 * then appended, starting from the first real chapter, only when an index past the loaded tokens
 * is requested. Only Dispose releases the loaded list. Scope lookup walks backward through the
 * stream to find which BB tags are open at a position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using UnityEngine;

namespace SytaRen.Books
{
    /// <summary>
    /// Lazily loads the tokens of the book
    /// </summary>
    public class LazyTokenLoader : ITokenLoader
    {
        private Book book;
        private int curIndex;
        private List<string> loadedTokens = null;
        /// <summary>
        /// -1 means only the front page is loaded; otherwise it holds the index of the last chapter
        /// appended.
        /// </summary>
        private int lastLoadedChapter;
        bool isDisposed;

        public LazyTokenLoader(Book book)
        {
            this.book = book;
            Reset();

            Debug.Log("LazyTokenLoader initialized.");
        }

        public string this[int index]
        {
            // Loads chapters until the index is covered or the last real chapter is in. With 40
            // title tokens and chapters of 100, index 150 loads two chapters (40, 140, 240).
            // Negative or out-of-range indexes return null.
            get { CheckDisposed(); while (loadedTokens.Count <= index && !HasLoadedLastChapter()) { LoadNextChapter(); } if (index >= 0 && loadedTokens.Count > index) { return loadedTokens[index]; } return null; }
        }

        public IEnumerable<string> GetRange(int firstIndex, int lastIndex)
        {
            for (int i = firstIndex; i < lastIndex + 1; i++)
            {
                yield return this[i];
            }
        }

        public string Current
        {
            get { return this[curIndex]; }
        }
        object IEnumerator.Current
        {
            get { return Current; }
        }

#region Interfaces
        public void Dispose()
        {
            isDisposed = true;
            book = null;
            loadedTokens = null;
        }

        public bool MoveNext()
        {
            curIndex++;
            // Returns false once every chapter is loaded and the index passes the end.
            return this.Current != null;
        }

        public void Reset()
        {
            isDisposed = false;
            curIndex = -1;

            // Tokens already loaded are kept across Reset together with their chapter counter;
            // only the position restarts.
            if (loadedTokens == null)
            {
                lastLoadedChapter = -1;
                loadedTokens = new List<string>();
                LoadFrontPage();
            }
        }

        public bool SetCurrentIndex(int index)
        {
            curIndex = index;
            return (this[curIndex] != null);
        }

        public int GetCurrentIndex()
        {
            return curIndex;
        }

        public IEnumerable<string> GetOpenScopes(int index)
        {

            // The loop stops early once every known tag name has been seen.
            var startingTags = BBToken.GetAllTokenNames();
            Dictionary<string, bool> dictTags = new Dictionary<string, bool>();
            var iterIndex = index;
            // Walks backward from index. The nearest token of each name decides its state, and it
            // counts as open unless that token IsClosed. For example, [b] … [/b] … index leaves b
            // out of the result.
            while (iterIndex >= 0 && dictTags.Count < startingTags.Length)
            {
                var token = BBToken.Parse(this[iterIndex]);
                if (token != null && !dictTags.ContainsKey(token.Name))
                {
                    dictTags.Add(token.Name, !token.IsClosed);
                }
                iterIndex--;
            }

            var foundTags = dictTags
                .Where(kv => kv.Value)
                .Select(kv => kv.Key);

            return foundTags;
        }

#endregion






        void LoadFrontPage()
        {
            loadedTokens.AddRange(book.GetTitleTokens());
        }

        void CheckDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Tried to access LayoutTokenLoader after being disposed.");
            }
        }


        void LoadNextChapter()
        {
            int nextIndex;
            if (lastLoadedChapter < 0)
            {
                // The first load jumps to the first real chapter, so this loader never loads
                // chapters before it.
                nextIndex = book.GetFirstRealChapter();
            }
            else
            {
                nextIndex = lastLoadedChapter + 1;
            }

            loadedTokens.AddRange(book.GetChapterTokens(nextIndex));
            lastLoadedChapter = nextIndex;
        }

        bool HasLoadedLastChapter()
        {
            // Once this is true, the indexer stops loading and returns null beyond the end.
            var hasLoadedLastChapter = lastLoadedChapter >= book.GetLastRealChapter();
            return hasLoadedLastChapter;
        }
    }
}

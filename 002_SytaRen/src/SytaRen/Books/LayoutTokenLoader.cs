/*
 * Exposes a precomputed BookLayout as a flat, indexable token stream. Each index is resolved by
 * finding the page whose token bounds contain it. Word tokens come from the page's words, and a
 * page's upper bound is a page-break token. On an image page, the first index without a word is
 * that image's token, and any other gap is a line break. Enumeration, SetCurrentIndex and GetRange
 * all go through the indexer, which returns null for an index that no page contains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities.Ejrbook;
using UnityEngine;

namespace SytaRen.Books
{
    /// <summary>
    /// An ITokenLoader wrapper for a BookLayout
    /// </summary>
    public class LayoutTokenLoader : ITokenLoader
    {
        private BookLayout layout;
        private int curIndex;
        bool isDisposed;

        public LayoutTokenLoader(BookLayout bookLayout)
        {
            this.layout = bookLayout;
            Reset();

            Debug.Log("LayoutTokenLoader initialized.");
        }

        public string this[int index]
        {
            get
            {
                CheckDisposed();

                var page = GetPageWithToken(index);
                if (page == null) return null;

                var word = page.Words.FirstOrDefault(w => w.TokenIndex == index);
                if (word != null)
                {
                    if (word.WordRaw != null)
                        return word.WordRaw;
                    else
                        return word.Word;
                }

                // Checked after words, so a word at the upper bound takes precedence over the page
                // token.
                if (page.TokenBounds.Second == index)
                    return DrasatorBookUtils.TOKEN_PAGE;

                if(page.ImageKey != null && index == GetFirstUnknownToken(page))
                    return DrasatorBookUtils.GetImageToken(page.ImageKey).First();

                return DrasatorBookUtils.TOKEN_BREAK;
            }
        }

        /// <summary>
        /// Scans from the page's first bound for an index that no word claims; First throws if none
        /// is found.
        /// </summary>
        int GetFirstUnknownToken(PageLayout page)
        {
            return PrimitiveUtils.Range(page.TokenBounds.First, page.TokenBounds.Second)
                .First(i => !page.Words.Any(w => w.TokenIndex == i));
        }

        public IEnumerable<string> GetRange(int firstIndex, int lastIndex)
        {
            // Both bounds are inclusive: GetRange(3, 5) yields tokens 3, 4 and 5.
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

        public void Dispose()
        {
            isDisposed = true;
            layout = null;
            curIndex = -1;
        }

        public bool MoveNext()
        {
            curIndex++;
            // Enumeration stops at the first index that no page contains.
            return this.Current != null;
        }

        public void Reset()
        {
            isDisposed = false;
            curIndex = -1;
        }

        /// <summary>
        /// Returns false if no page holds the index, but the position moves anyway.
        /// </summary>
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
            // Only bold and italic are reported, taken from the word at this index alone.
            var page = GetPageWithToken(index);
            var tags = new HashSet<string>();
            var word = page.Words.FirstOrDefault(w => w.TokenIndex == index);
            if (word != null)
            {
                if (word.IsBold)
                {
                    tags.Add("b");
                }
                if (word.IsItalic)
                {
                    tags.Add("i");
                }
            }
            
            return tags;
        }

        void CheckDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Tried to access LayoutTokenLoader after being disposed.");
            }
        }

        PageLayout GetPageWithToken(int tokenIndex)
        {
            // Linear search over all pages on every lookup.
            return layout.data.Values.FirstOrDefault(p => p.ContainsToken(tokenIndex));
        }
    }
}

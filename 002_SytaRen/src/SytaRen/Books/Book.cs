using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using SytaRen.Utilities.Extensions;
using PridaVia.Enum;
using JetBrains.Annotations;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// The callback receives the key it was asked for together with the resolved sprite, and that
/// sprite may be null.
/// </summary>
public delegate void SpriteDelegate(string key, Sprite sprite);

namespace SytaRen.Books
{
    public abstract class Book : IImageResolver
    {
        /// <summary>
        /// This caches the filtered query only. Because Where is deferred, each enumeration runs
        /// the filter over the subclass tokens again.
        /// </summary>
        private IEnumerable<string> allWords = null;

        public readonly BookLoadOptions LoadOptions;

        private SytaRen.TransferModel.Book.BookInfo _info = null;

        public BookInfo Info
        {
            // When no BookInfo was supplied, every read builds a new object from the abstract
            // properties. Changes made to the returned object are therefore lost, and BookId and
            // Version read that fresh copy.
            get => _info ?? new BookInfo()
            {
                Metadata = new ZipBookMeta()
                {
                    CoverRef = CoverId,
                    Creator = Creator,
                    Description = Description,
                    Lix = Lix,
                    Publisher = Publisher,
                    Title = Title,
                    WordCount = WordCount
                },
                IsDeleted = false
            };
            private set
            {
                _info = value;
            }
        }

        public long BookId => Info.Id;
        public int Version => Info.FileVersion;
        public bool ShowPage { get; protected set; } = true;
        public abstract String Title { get; }
        public abstract String Creator { get; }
        public abstract String Year { get; }
        public abstract String Publisher { get; }
        public abstract String Description { get; }
        public abstract String Subject { get; }
        public abstract Single Lix { get; }
        public abstract Int32 WordCount { get; }
        public abstract BookReadingFormat ReadingFormat { get; }

        public abstract String CoverId { get; }

        public abstract int GetChapterCount();

        public abstract IEnumerable<string> GetChapterTokens(Int32 fromIndex, Int32 toIndex);

        /// <summary>
        /// Может вернуть null, так использовать нельзя
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract Sprite GetImage(String id);

        public abstract IEnumerable<string> GetImageIds();

        /// <summary>
        /// Может вернуть null
        /// </summary>
        /// <returns></returns>
        public abstract Byte[] GetBytes();

        public abstract Int32 GetFirstRealChapter();
        public abstract Int32 GetLastRealChapter();

        public Book(BookInfo bookInfo)
        {
            Info = bookInfo;
            // Passing the IsEnd method group means an override decides the end at call time.
            // Subclasses may adjust the settable fields after this constructor runs.
            LoadOptions = new BookLoadOptions(
               preloadNextPage: true, 
              endCondition: BookEndCondition.NextPagePresent, 
              isEnd: IsEnd);
        }
        [CanBeNull]
        public virtual IChoiceResolver GetChoiceResolver()
        {
            return default;
        }
        public virtual IEnumerable<String> GetTitleTokens()
        {
            // Union also removes duplicates, so a token found in both sequences is yielded once.
            var title = DrasatorBookUtils.GetImageToken(CoverId).Union(DrasatorBookUtils.TOKEN_PAGE);
            return title;
        }

        
        public virtual string GetWord(int index)
        {
            // The index counts across the filtered title tokens first and then the chapter tokens.
            // Every call enumerates again from the start. First throws InvalidOperationException
            // when the index is at or past the end, and Skip treats a negative index as 0.
            return GetAllWords().Skip(index).First();
        }

        public IEnumerable<string> GetChapterTokens(Int32 index)
        {
            return GetChapterTokens(index, index);
        }
        public IEnumerable<string> GetChapterTokens()
        {
            // This requests the range 0 to count-1. A count of 0 gives the range (0, -1).
            return GetChapterTokens(0, GetChapterCount() - 1);
        }

        public abstract void Load();

        public virtual void GetImageAsync(string id, SpriteDelegate onResponse)
        {
            // The callback runs before this method returns, on the caller's thread.
            onResponse(id, GetImage(id));
        }

        private IEnumerable<String> GetAllWords()
        {
            if (allWords == null)
            {
                // Only the first call asks the subclass for the range from the first to the last
                // real chapter. Later calls reuse the same query.
                allWords = GetChapterTokens(GetFirstRealChapter(), GetLastRealChapter()).Where(s => !s.Contains("["));
            }

            return GetTitleTokens().Where(s => !s.Contains("[")).Concat(allWords);
        }

        public virtual bool IsEnd()
        {
            return false;
        }
    }
}

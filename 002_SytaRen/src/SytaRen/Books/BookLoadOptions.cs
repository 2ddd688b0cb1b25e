/*
 * Holds a reader's paging settings: whether the next page is preloaded, which condition ends the
 * book, and a callback used for the custom end check. GetDefault turns off preloading and supplies
 * a callback that never reports an end.
 */
using System;

namespace SytaRen.Books
{
    public class BookLoadOptions
    {
        /// <summary>
        /// Если false каждый раз только одну страницу
        /// </summary>
        public bool PreloadNextPage
        {
            get; set;
        }

        public BookEndCondition EndCondition
        {
            get; set;
        }

        public Func<Boolean> IsEnd
        {
            // The callback can only be set through the constructor, while the other two settings
            // stay mutable.
            get; private set;
        }

        public BookLoadOptions(bool preloadNextPage, BookEndCondition endCondition, Func<Boolean> isEnd)
        {
            PreloadNextPage = preloadNextPage;
            EndCondition = endCondition;
            IsEnd = isEnd;
        }

        public static BookLoadOptions GetDefault()
        {
            return new BookLoadOptions(false, BookEndCondition.NextPagePresent, () => false);
        }
    }
}

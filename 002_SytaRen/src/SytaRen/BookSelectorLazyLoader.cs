/*
 * Pages a book collection for a selector list, applying an optional filter, a primary and optional
 * secondary column sort, and fixed pages of 15. Call Initialize first; the filter and sorting can
 * then change at any time. Each GetBooks or GetBookCount call builds a new LINQ query from the
 * current state. The query is deferred, so the filter is read when the result is enumerated, not
 * when it is requested. BoolNullableComparer orders IComparable values with nulls first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static SytaRen.Screen.Wizard.GuiWizBookSelector;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;


namespace SytaRen
{
    public class BookSelectorLazyLoader
    {
        const int BATCH_SIZE = 15;

        IEnumerable<BookInfo> books;
        ColumnSelector<BookInfo>[] columns;
        /// <summary>
        /// Item1 is an index into columns and Item2 is true for ascending; thenOrderBy is null when
        /// there is no secondary sort.
        /// </summary>
        Tuple<int, bool> orderBy;
        Tuple<int, bool> thenOrderBy;
        IBookFilter filter;

        public void Initialize(IEnumerable<BookInfo> books, params ColumnSelector<BookInfo>[] columns)
        {
            this.books = books;
            this.columns = columns;
            // Sorting defaults to the first column, ascending, with no secondary key.
            this.orderBy = new Tuple<int, bool>(0, true);
            this.thenOrderBy = null;
        }

        public void AddFilter(IBookFilter filter)
        {
			// Only one filter is held; a later call replaces the earlier one, and null removes
			// filtering.
			this.filter = filter;
        }

        public void SetSorting(Tuple<int, bool> primaryOrdering, Tuple<int, bool> secondaryOrdering)
        {
            orderBy = primaryOrdering;
            thenOrderBy = secondaryOrdering;
        }

        public void SetSorting(int firstCol, bool firstAsc, int secondCol, bool secondAsc)
        {
            orderBy = new Tuple<int, bool>(firstCol, firstAsc);
            // A negative secondCol, such as -1, turns the secondary sort off.
            thenOrderBy = secondCol < 0 ? null : new Tuple<int, bool>(secondCol, secondAsc);
        }

        public IEnumerable<BookInfo> GetBooks()
        {
            // Filtered but neither sorted nor paged.
            return GetFilteredBooks();
        }

        public IEnumerable<BookInfo> GetBooks(int page)
        {
            if (books != null)
            {
                var temp = GetFilteredBooks();
                
                IOrderedEnumerable<BookInfo> list;
                if (orderBy.Item2)
                {
                    list = temp.OrderBy(b => columns[orderBy.Item1].Comparrison(b), columns[orderBy.Item1].Comparer);
                }
                else
                {
                    list = temp.OrderByDescending(b => columns[orderBy.Item1].Comparrison(b), columns[orderBy.Item1].Comparer);
                }

                if (thenOrderBy != null)
                {
                    if (thenOrderBy.Item2)
                    {
                        list = list.ThenBy(b => columns[thenOrderBy.Item1].Comparrison(b), columns[thenOrderBy.Item1].Comparer);
                    }
                    else
                    {
                        list = list.ThenByDescending(b => columns[thenOrderBy.Item1].Comparrison(b), columns[thenOrderBy.Item1].Comparer);
                    }
                }

                // Pages are zero-based: page 2 skips 30 books and returns up to the next 15, and a
                // page past the end yields an empty sequence.
                return list.Skip(page * BATCH_SIZE).Take(BATCH_SIZE);
            }

            // Before Initialize supplies a collection, every page is empty.
            return new BookInfo[0];
        }

        IEnumerable<BookInfo> GetFilteredBooks()
        {
            return books.Where(b => filter == null || filter.Evaluate(b));
        }

        public int GetPageSize()
        {
            return BATCH_SIZE;
        }
        public int GetBookCount()
        {

            // Enumerates the whole filtered collection, running the filter on every book, each
            // time it is called.
            var count = GetFilteredBooks().Count();


            return count;
        }


    }

    public class BoolNullableComparer : IComparer<IComparable>
    {
        public int Compare(IComparable first, IComparable second)
        {
            if (first == null && second == null)
            {
                return 0;
            }
            else if (first == null)
            {
                // Null sorts before any non-null value, and two nulls are equal.
                return -1;
            }
            else if (second == null)
            {
                return 1;
            }
            else
            {
                return first.CompareTo(second);
            }
        }
    }
}

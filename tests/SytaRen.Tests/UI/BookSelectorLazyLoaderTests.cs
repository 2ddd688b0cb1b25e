/*
 * Checks that the book selector's lazy loader keeps only the books that pass its filters, orders
 * them on a primary column and an optional secondary column, and hands them out in pages of
 * fifteen. It also checks that a nullable column sorts nulls ahead of false and true. The books
 * are built in code with lix values cycling from 0 to 3, so each expected page can be worked out
 * by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using UnityEngine.Events;
using Xunit;
using static SytaRen.Screen.Wizard.GuiWizBookSelector;

namespace SytaRen.Tests.UI
{
    public class BookSelectorLazyLoaderTests
    {
        /// <summary>
        /// Filter that never reports itself clear and keeps books whose lix is strictly below the
        /// limit. Clear does nothing, and the change event is never raised.
        /// </summary>
        private class LixBelow : IBookFilter
        {
            private readonly float limit;

            public LixBelow(float limit)
            {
                this.limit = limit;
            }

            public UnityEvent OnFilterChanged { get; } = new UnityEvent();

            public bool IsClear => false;

            public bool Evaluate(BookInfo book) => book.Metadata.Lix < limit;

            public void Clear()
            {
            }
        }

        private static List<BookInfo> Books(int count)
        {
            // Book i gets the title "Bog ii" with two digits, so title order matches id order, and
            // lix i % 4. Books(40) therefore holds ten books for each lix from 0 to 3.
            return Enumerable.Range(0, count)
                .Select(i => new BookInfo { Id = i, Metadata = new ZipBookMeta { Title = $"Bog {i:00}", Lix = i % 4 } })
                .ToList();
        }

        private static readonly ColumnSelector<BookInfo> TitleColumn =
            new ColumnSelector<BookInfo>(b => b.Metadata.Title, b => b.Metadata.Title, null);

        private static readonly ColumnSelector<BookInfo> LixColumn =
            new ColumnSelector<BookInfo>(b => b.Metadata.Lix.ToString(), b => b.Metadata.Lix, null);

        private static IEnumerable<string> Titles(IEnumerable<BookInfo> books) => books.Select(b => b.Metadata.Title).ToList();

        [Fact]
        public void BooksAreFilteredSortedOnTwoColumnsAndPagedByFifteen()
        {
            var loader = new BookSelectorLazyLoader();
            loader.Initialize(Books(40), TitleColumn, LixColumn);
            // Lix below 3 drops the ten books with lix 3, which leaves 30.
            loader.AddFilter(new LixBelow(3));
            // Lix descending, then title ascending.
            loader.SetSorting(1, false, 0, true);

            Assert.Equal(30, loader.GetBookCount());
            // Page 0 holds the ten lix-2 books (2, 6, ..., 38), then the first five lix-1 books
            // (1, 5, 9, 13, 17). Page 1 holds the other five lix-1 books and all ten lix-0 books,
            // ending at Bog 36.
            var first = loader.GetBooks(0).ToList();
            Assert.Equal(15, first.Count);
            Assert.Equal(new[] { "Bog 02", "Bog 06", "Bog 10" }, Titles(first.Take(3)));
            Assert.Equal(new[] { "Bog 38", "Bog 01" }, Titles(first.Skip(9).Take(2)));
            var second = loader.GetBooks(1).ToList();
            Assert.Equal(new[] { "Bog 21", "Bog 25" }, Titles(second.Take(2)));
            Assert.Equal("Bog 36", second.Last().Metadata.Title);
            Assert.Empty(loader.GetBooks(2));

            // Without a secondary column, a negative index, the list keeps only the first order.
            loader.SetSorting(0, false, -1, true);
            // The sort is now title descending. Bog 39 has lix 3 and stays filtered out, so Bog 38
            // leads.
            Assert.Equal("Bog 38", loader.GetBooks(0).First().Metadata.Title);
        }

        [Fact]
        public void NullableColumnsSortNullsFirst()
        {
            // Ids divisible by 3 give null, other even ids give true and odd ids give false: 0 and
            // 3 are null, 1 and 5 false, 2 and 4 true. The title column then breaks each tie.
            var flagColumn = new ColumnSelector<BookInfo>(b => "", b => b.Id % 3 == 0 ? null : (IComparable)(b.Id % 2 == 0), new BoolNullableComparer());
            var loader = new BookSelectorLazyLoader();
            loader.Initialize(Books(6), flagColumn, TitleColumn);
            loader.SetSorting(new Tuple<int, bool>(0, true), new Tuple<int, bool>(1, true));

            Assert.Equal(new[] { "Bog 00", "Bog 03", "Bog 01", "Bog 05", "Bog 02", "Bog 04" }, Titles(loader.GetBooks(0)));
        }
    }
}

/*
 * Tests the book list's sorting comparers, the wizard filters placed in a GuiWizSimpleSelector,
 * and the search filter, all on four books. Each filter fills a dropdown in its own row of the
 * selector, with an all option first and then its values. A BookFilterComposite holds the filters,
 * requires every one of them to pass, and raises one change per selection. The tests set dropdown
 * values directly, then check which book ids pass Evaluate and that Clear resets both the filters
 * and the dropdowns.
 */
using System.Collections.Generic;
using System.Linq;
using GuiWizard;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using TMPro;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The book list's filters as the reading settings wizard places them in its filter
    /// selector, and the sorting of book selection, on a small list of books.
    /// </summary>
    [Collection("EngineLoop")]
    public class BookFilterTests
    {
        /// <summary>
        /// Bundle ids come from each bundle's position in the argument list. The same name can
        /// therefore have different ids in different books: Dyr is 1 in book 2 and 0 in book 3.
        /// </summary>
        private static BookInfo Book(long id, string title, string publisher, float lix, float let, params string[] bundles)
        {
            return new BookInfo
            {
                Id = id,
                Metadata = new ZipBookMeta { Title = title, Creator = "Ida Holm", Publisher = publisher, Lix = lix, Lettal = let },
                BookBundles = bundles.Select((b, i) => new BookBundle { Id = i, Name = b }).ToList()
            };
        }

        /// <summary>
        /// Book 4 has no publisher and no bundles, and book 2 has a let of 0, so together they
        /// supply the null and zero cases.
        /// </summary>
        private readonly List<BookInfo> books = new List<BookInfo>
        {
            Book(1, "ræven i skoven", "Alfa", 12.4f, 3f, "Start"),
            Book(2, "Bamsen", "Beta", 19.6f, 0f, "Start", "Dyr"),
            Book(3, "Abekatten", "Alfa", 12.6f, 5f, "Dyr"),
            Book(4, "Cirkus", null, 12.6f, 3f),
        };

        /// <summary>
        /// The filter selector of the wizard with its prefab parts: a label and a dropdown.
        /// </summary>
        private static GuiWizSimpleSelector NewSelector()
        {
            UnityEngine.EngineLoop.Reset();
            var selector = new GameObject("bookFilter").AddComponent<GuiWizSimpleSelector>();
            selector.gameObject.AddComponent<TableLayoutGroup>();
            // The selector gets its label and dropdown prefabs from private serialized fields,
            // which Fields.Set fills as the editor would.
            Fields.Set(selector, "labelPrefab", new GameObject("Label").AddComponent<TextMeshProUGUI>());
            Fields.Set(selector, "dropdownPrefab", new GameObject("Dropdown").AddComponent<TMP_Dropdown>());
            return selector;
        }

        private static TMP_Dropdown DropdownInRow(GuiWizSimpleSelector selector, int row)
        {
            // Each dropdown is found through its TableLayoutElement at column 1 of the given row.
            // Single requires exactly one such element per row.
            return selector.GetComponentsInChildren<TableLayoutElement>(true)
                .Single(c => c.row == row && c.column == 1).GetComponent<TMP_Dropdown>();
        }

        private static string[] Options(TMP_Dropdown dropdown)
        {
            return dropdown.options.Select(o => o.text).ToArray();
        }

        [Fact]
        public void Comparers_SortByTitleIgnoringCase_AndByLixThenTitle()
        {
            var byTitle = books.ToList();
            byTitle.Sort(new BookInfoTitleComparer());
            // The titles in order Abekatten, Bamsen, Cirkus, ræven give ids 3, 2, 4, 1.
            Assert.Equal(new long[] { 3, 2, 4, 1 }, byTitle.Select(b => b.Id));

            var byLix = books.ToList();
            byLix.Sort(new BookInfoLixComparer());
            // Lix 12.4 (book 1) comes first. The tie at 12.6 is broken by title, Abekatten (3)
            // before Cirkus (4), and 19.6 (book 2) comes last.
            Assert.Equal(new long[] { 1, 3, 4, 2 }, byLix.Select(b => b.Id));
        }

        [Fact]
        public void FiltersInTheSelector_OfferTheBooksValues_CombineAndClear()
        {
            var selector = NewSelector();
            var filters = new BookFilterComposite(books);
            var publisher = new BookFilterString("book.publisher", b => b.Metadata.Publisher);
            publisher.PlaceIn(selector, 0, books);
            filters.AddBookFilter(publisher);
            var lix = new BookFilterFloat("book.lix", b => b.Metadata.Lix, "", true);
            lix.PlaceIn(selector, 1, books);
            filters.AddBookFilter(lix);
            var let = new BookFilterFloat("book.let", b => b.Metadata.Lettal, "", useZero: true, zeroString: "?");
            let.PlaceIn(selector, 2, books);
            filters.AddBookFilter(let);
            var bundle = new BookFilterBookBundle("book.bundle");
            bundle.PlaceIn(selector, 4, books);
            filters.AddBookFilter(bundle);
            int changes = 0;
            filters.OnFilterChanged.AddListener(() => changes++);

            // The first option lets every book pass; the values follow in order, once each.
            Assert.Equal(new[] { "main.all", "Alfa", "Beta" }, Options(DropdownInRow(selector, 0)));
            // Lix options appear rounded: 12.4 becomes 12, 12.6 becomes 13, and 19.6 becomes 20.
            Assert.Equal(new[] { "main.all", "12", "13", "20" }, Options(DropdownInRow(selector, 1)));
            // Let values 3 and 5 are listed as numbers, and book 2's 0 comes last as the zero
            // string "?".
            Assert.Equal(new[] { "main.all", "3", "5", "?" }, Options(DropdownInRow(selector, 2)));
            // Bundle names are sorted and listed once each, even though Dyr and Start each occur
            // in two books.
            Assert.Equal(new[] { "main.all", "Dyr", "Start" }, Options(DropdownInRow(selector, 4)));
            Assert.True(filters.IsClear);

            // Option 2 of the bundle row is Start, which books 1 and 2 carry.
            DropdownInRow(selector, 4).value = 2;
            Assert.Equal(new long[] { 1, 2 }, books.Where(filters.Evaluate).Select(b => b.Id));
            // Option 1 of the publisher row is Alfa. Book 3 is also Alfa but not in Start, so only
            // book 1 passes both filters.
            DropdownInRow(selector, 0).value = 1;
            Assert.Equal(new long[] { 1 }, books.Where(filters.Evaluate).Select(b => b.Id));
            Assert.False(filters.IsClear);
            // Each dropdown assignment above raised one change.
            Assert.Equal(2, changes);

            filters.Clear();
            Assert.True(filters.IsClear);
            // Clear also sets the dropdowns back to the all option.
            Assert.Equal(0, DropdownInRow(selector, 0).value);
            Assert.Equal(books.Count, books.Count(filters.Evaluate));

            // A rounded value groups 12.6 with 13, and a zero let is its own group.
            DropdownInRow(selector, 1).value = 2;
            // Option 2 is 13, and books 3 and 4 have lix 12.6, which rounds to it.
            Assert.Equal(new long[] { 3, 4 }, books.Where(filters.Evaluate).Select(b => b.Id));
            filters.Clear();
            // Option 3 is "?", which only book 2, with let 0, matches.
            DropdownInRow(selector, 2).value = 3;
            Assert.Equal(new long[] { 2 }, books.Where(filters.Evaluate).Select(b => b.Id));
        }

        [Fact]
        public void SearchFilter_NeedsEveryWordInTitleCreatorOrPublisher()
        {
            UnityEngine.EngineLoop.Reset();
            var field = new GameObject("bookSearch").AddComponent<SearchField>();
            var input = new GameObject("Input").AddComponent<TMP_InputField>();
            // The search filter reads the text of the field's private input, which is set here as
            // the editor would.
            Fields.Set(field, "input", input);
            var search = new BookFilterSearch(field);
            int changes = 0;
            search.OnFilterChanged.AddListener(() => changes++);

            Assert.True(search.IsClear);
            // Surrounding spaces and case are ignored. alfa matches book 1's publisher and SKOV
            // its title, while book 3 has Alfa but no skov, so only book 1 has both words.
            input.text = "  alfa SKOV ";
            Assert.False(search.IsClear);
            Assert.Equal(new long[] { 1 }, books.Where(search.Evaluate).Select(b => b.Id));
            input.text = "holm";
            // holm is part of every book's creator, Ida Holm, so every book passes.
            Assert.Equal(books.Count, books.Count(search.Evaluate));
            // Each of the two text assignments raised one change.
            Assert.Equal(2, changes);
        }
    }
}

/*
 * Checks the student, session and book table data mappers through TableViewData. It covers the
 * text each cell shows in Danish format, sorting both ways, named filters that add up, and the
 * exception thrown for an unknown column. The last test covers TableViewData itself: keeping a
 * chosen sort across ReplaceData, running filters again after ChangeRow, and the flags its change
 * event carries. Columns are built by hand. Student columns are told apart by index alone, while
 * session and book columns also carry an id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using TMPro;
using Xunit;

namespace SytaRen.Tests.UI
{
    /// <summary>
    /// The table data mappers fed as the student list, the student's sessions and the book wizard
    /// feed them, read through TableViewData as the table views read it.
    /// </summary>
    public class TableDataTests
    {
        /// <summary>
        /// Danish formatting uses a comma as the decimal separator, as in "120,5".
        /// </summary>
        private static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK");

        private class DanishConfiguration : Configuration
        {
            /// <summary>
            /// Only the language culture is overridden; the session mapper is given this
            /// configuration.
            /// </summary>
            public override CultureInfo LANGUAGE_CULTURE => Danish;
        }

        /// <summary>
        /// Columns get their index from the table view that shows them.
        /// </summary>
        private static TableViewColumn Column(int index, string id = null)
        {
            var column = new TableViewColumn { Id = id };
            // Index is a non-public property, so it is set through reflection.
            typeof(TableViewColumn).GetProperty("Index", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(column, index);
            return column;
        }

        private static UserStats Student(string name, float seenWpm, bool visible = true, string group = null)
        {
            var user = new User { FullName = name };
            if (group != null)
            {
                user.InstitutionGroups = new List<InstitutionGroup> { new InstitutionGroup { Name = group } };
            }
            // PresentedWPM is always twice SeenWPM, and InstitutionGroups is set only when a group
            // is given.
            return new UserStats { User = user, SeenWPM = seenWpm, PresentedWPM = seenWpm * 2, IsVisible = visible };
        }

        private static IEnumerable<string> Texts<T>(TableViewData<T> data, TableViewColumn column)
        {
            return Enumerable.Range(0, data.Count).Select(i => data.GetContents(i, column).Text).ToList();
        }

        [Fact]
        public void StudentListShowsVisibleStudentsSortedBySpeedAndFilteredByName()
        {
            var mapper = new StudentsTableDataMapper { Culture = Danish };
            // The Hidden filter keeps only visible students, so Hanne drops out.
            mapper.ApplyFilter("Hidden", (us, m) => us.IsVisible, false);
            var data = new TableViewData<UserStats>(new[]
            {
                Student("Bo", 120.5f, group: "3.a"),
                Student("Anna", 80f),
                Student("Hanne", 200f, visible: false),
                Student("Dan", -1f)
            }, mapper);

            // The speed column sorted descending gives Bo 120.5, Anna 80, Dan -1. A negative speed
            // shows as "-", and a student with no group gets an empty group cell.
            data.Sort(Column(2), Sorting.Descending);
            Assert.Equal(new[] { "Bo", "Anna", "Dan" }, Texts(data, Column(0)));
            Assert.Equal(new[] { "120,5", "80", "-" }, Texts(data, Column(2)));
            Assert.Equal(new[] { "3.a", "", "" }, Texts(data, Column(1)));

            // Ascending reverses the order, with -1 first.
            data.Sort(Column(2), Sorting.Ascending);
            Assert.Equal(new[] { "Dan", "Anna", "Bo" }, Texts(data, Column(0)));

            // Named filters add up; removing one by its name brings its rows back.
            mapper.ApplyFilter("Name", (us, m) => m.GetCellContents(us, Column(0)).Text.ToLower().Contains("an"), false);
            // The name filter keeps names containing "an" in lower case, which are Dan and Anna,
            // in the ascending order already set.
            Assert.Equal(new[] { "Dan", "Anna" }, Texts(data, Column(0)));
            mapper.RemoveFilter("Hidden", false);
            // With Hidden removed, Hanne (speed 200, and matching "an") comes back at the end of
            // the ascending order.
            Assert.Equal(new[] { "Dan", "Anna", "Hanne" }, Texts(data, Column(0)));
            // Column index 6 has no meaning for students, and asking for it throws a plain
            // Exception.
            Assert.Throws<Exception>(() => mapper.GetCellContents(data[0], Column(6)));
        }

        [Fact]
        public void SessionListMarksUnseenSessionsAndSortsByLixBothWays()
        {
            var mapper = new SessionsTableDataMapper
            {
                Configuration = new DanishConfiguration(),
                Culture = Danish,
                TimeLabels = new[] { "d", "t", "m", "s" }
            };
            // Both sessions share a length of 125.6 s and a seen speed of 97.25. Only the title,
            // lix, seen flag and eye-tracked flag differ.
            SessionInfo Session(string title, float lix, bool seen, bool eyeTracked) => new SessionInfo
            {
                Book = new BookInfo { Metadata = new ZipBookMeta { Title = title, Lix = lix } },
                LengthSeconds = 125.6f,
                SeenWPM = 97.25f,
                IsEyeTracked = eyeTracked,
                IsSeen = seen,
                IsProcessed = SessionProcessed.Processing
            };
            var data = new TableViewData<SessionInfo>(new[]
            {
                Session("Hunden", 12.4f, seen: true, eyeTracked: true),
                Session("Katten", 30.6f, seen: false, eyeTracked: false)
            }, mapper);

            // Lix descending puts Katten (30.6) above Hunden (12.4). Lix is shown rounded to a
            // whole number.
            data.Sort(Column(4, "lix"), Sorting.Descending);
            Assert.Equal(new[] { "Katten", "Hunden" }, Texts(data, Column(3, "text")));
            Assert.Equal(new[] { "31", "12" }, Texts(data, Column(4, "lix")));
            // Katten, which is neither seen nor eye-tracked, shows "-" for speed. Hunden's 97.25
            // shows with one decimal as "97,3".
            Assert.Equal(new[] { "-", "97,3" }, Texts(data, Column(5, "wpm")));
            // 125.6 s is 2 minutes and 5.6 seconds, shown as "2m 6s" with the given minute and
            // second labels.
            Assert.Equal("2m 6s", data.GetContents(0, Column(2, "time")).Text);
            // Row 0 is the unseen Katten, shown in bold; the seen Hunden is shown normal.
            Assert.Equal(FontStyles.Bold, data.GetContents(0, Column(3, "text")).FontStyle);
            Assert.Equal(FontStyles.Normal, data.GetContents(1, Column(3, "text")).FontStyle);

            data.Sort(Column(4, "lix"), Sorting.Ascending);
            Assert.Equal(new[] { "Hunden", "Katten" }, Texts(data, Column(3, "text")));
            // An unknown column id throws.
            Assert.Throws<Exception>(() => data.GetContents(0, Column(9, "unknown")));
        }

        [Fact]
        public void SessionOfABookWithoutMetadataShowsAnEmptyTitleAndLixZero()
        {
            var mapper = new SessionsTableDataMapper { Configuration = new DanishConfiguration(), Culture = Danish, TimeLabels = new[] { "d", "t", "m", "s" } };
            var data = new TableViewData<SessionInfo>(new[]
            {
                new SessionInfo { Book = new BookInfo() },
                new SessionInfo { Book = new BookInfo { Metadata = new ZipBookMeta { Title = "Hunden", Lix = 12.4f } } }
            }, mapper);

            // The session with no metadata has lix 0 and sorts below 12.4, and its title cell is
            // empty.
            data.Sort(Column(4, "lix"), Sorting.Descending);
            Assert.Equal(new[] { "Hunden", "" }, Texts(data, Column(3, "text")));
            Assert.Equal(new[] { "12", "0" }, Texts(data, Column(4, "lix")));
        }

        [Fact]
        public void BookWizardTableShowsChoicesOnlyForAllowedBooks()
        {
            BookInfo Book(long id, string title, int words, int sounds) => new BookInfo
            {
                Id = id,
                Metadata = new ZipBookMeta { Title = title, WordCount = words, WordTypeCounts = new Dictionary<string, int> { { "wordtype.defaultsound", sounds } } }
            };
            // Book 2 is selected, and book 3 is refused by the access filter.
            var mapper = new BookTableDataMapper
            {
                SelectedBooks = new HashSet<long> { 2 },
                BookAccessFilter = b => b.Id != 3
            };
            // Dyret has only 5 words, so it fails this filter and never shows.
            mapper.ApplyFilter("Filter", (b, m) => b.Metadata.WordCount > 10, false);
            var data = new TableViewData<BookInfo>(new[] { Book(1, "Aben", 200, 50), Book(2, "Bien", 400, 300), Book(3, "Ceder", 100, 0), Book(4, "Dyret", 5, 1) }, mapper);

            // Word count descending gives Bien 400, Aben 200, Ceder 100.
            data.Sort(Column(0, "ord"), Sorting.Descending);
            Assert.Equal(new[] { "Bien", "Aben", "Ceder" }, Texts(data, Column(1, "title")));
            // The sound share is the "wordtype.defaultsound" count over the word count: 300/400 =
            // 75%, 50/200 = 25%, 0/100 = 0%.
            Assert.Equal(new[] { "75%", "25%", "0%" }, Texts(data, Column(2, "lydrethed")));
            // Bien is selected and allowed, so it gets a choice image. Ceder is refused by the
            // access filter, so it gets none.
            Assert.NotNull(data.GetContents(0, Column(3, "valg")).Image);
            Assert.Null(data.GetContents(2, Column(3, "valg")).Image);

            // Ascending puts the unselected books first.
            data.Sort(Column(3, "valg"), Sorting.Ascending);
            // Of the three books shown, only Bien is selected. It ends at index 2 here and at
            // index 0 after the descending sort.
            Assert.Equal("Bien", data[2].Metadata.Title);
            data.Sort(Column(3, "valg"), Sorting.Descending);
            Assert.Equal("Bien", data[0].Metadata.Title);
        }

        [Fact]
        public void TableViewDataKeepsItsOrderThroughChangeRowAndReplaceData()
        {
            var mapper = new StudentsTableDataMapper { Culture = Danish };
            var data = new TableViewData<UserStats>(new[] { Student("Carl", 1), Student("Anna", 2) }, mapper);
            var changes = new List<bool>();
            // Each OnDataChanged call passes one bool, and the listener records them in order.
            data.OnDataChanged.AddListener(changes.Add);

            // Without any sort the new rows come in their own order.
            data.ReplaceData(new[] { Student("Erik", 1), Student("Bo", 2), Student("Dan", 3) });
            Assert.Equal(new[] { "Erik", "Bo", "Dan" }, Texts(data, Column(0)));

            // A set sort is kept for the next data.
            data.Sort(Column(0), Sorting.Ascending);
            // Gorm is hidden, but no filter is set yet, so it still shows.
            data.ReplaceData(new[] { Student("Ole", 1), Student("Finn", 2), Student("Gorm", 3, visible: false) });
            Assert.Equal(new[] { "Finn", "Gorm", "Ole" }, Texts(data, Column(0)));

            // A change to a filtered row runs the filters again and keeps the scroll.
            mapper.ApplyFilter("Hidden", (us, m) => us.IsVisible, false);
            // A filter applied on the mapper takes effect on this data at once.
            Assert.Equal(new[] { "Finn", "Ole" }, Texts(data, Column(0)));
            // Row 1 is Ole. Hiding it through ChangeRow makes the filters run again, which leaves
            // only Finn.
            data.ChangeRow(1, us => us.IsVisible = false);
            Assert.Equal(new[] { "Finn" }, Texts(data, Column(0)));
            Assert.Equal(new[] { false, false, false, true, true }, changes);
        }
    }
}

/*
 * Runs the program in a ProgramScene whose server answers the next planned reading request with a
 * set bundle. Each test logs a student in, raises the student login event, and steps frames until
 * the book selection screen is on top. The tests check that the offered books are listed sorted by
 * title, and that the list still appears when the reply's user settings have no default reading.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Screen;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.User;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// A logged in student is sent to book selection with the books of the next planned reading.
    /// </summary>
    [Collection("EngineLoop")]
    public class BookSelectionTests
    {
        [Fact]
        public void StudentWithThreeBooks_LandsOnBookSelection()
        {
            using (var scene = new ProgramScene())
            {
                var titles = new[] { "Ræven", "Bamsen", "Cirkus" };
                // The books get ids 1 to 3 in the order Ræven, Bamsen, Cirkus.
                scene.Server.On("api/v1/plannedreading/next", _ => new NextReadingBundle
                {
                    BookOptions = titles.Select((t, i) => new BookInfo { Id = i + 1, Metadata = new ZipBookMeta { Title = t } }).ToList(),
                    BookProgress = new Dictionary<long, int>()
                });
                scene.LoggedIn(new User { Id = 5, FullName = "Ida", Institutions = { new Institution { Id = 2, Name = "Nord" } } });

                // As the student's login, the menu's Read and "read on" raise it.
                scene.Events.TriggerEvent(EventManager.Event.OnStudentLoggedIn);

                // StepUntil's result is asserted, so a screen that never opens fails the test at
                // this point.
                Assert.True(scene.StepUntil(() => scene.Top<GuiBookSelection>() != null));
                var selection = scene.Top<GuiBookSelection>();
                // The books appear sorted by title, not in the order the server sent them.
                Assert.Equal(new[] { "Bamsen", "Cirkus", "Ræven" }, selection.GetComponentsInChildren<BookItem>().Select(b => b.GetBookInfo().Metadata.Title));
            }
        }

        [Fact]
        public void StudentWithoutDefaultReadingOrPlan_StillGetsTheBookList()
        {
            using (var scene = new ProgramScene())
            {
                // The user settings in the reply carry a null default reading, and that must still
                // lead to the book list.
                scene.Server.On("api/v1/plannedreading/next", _ => new NextReadingBundle
                {
                    UserSettings = new UserSettings { DefaultReading = null },
                    BookOptions = new List<BookInfo> { new BookInfo { Id = 1, Metadata = new ZipBookMeta { Title = "Ræven" } } },
                    BookProgress = new Dictionary<long, int>()
                });
                scene.LoggedIn(new User { Id = 5, FullName = "Ida", Institutions = { new Institution { Id = 2, Name = "Nord" } } });

                scene.Events.TriggerEvent(EventManager.Event.OnStudentLoggedIn);

                // The condition checks for exactly one listed book, and ?. keeps it false while no
                // selection screen is on top.
                Assert.True(scene.StepUntil(() => scene.Top<GuiBookSelection>()?.GetComponentsInChildren<BookItem>().Length == 1), "the book is listed");
            }
        }
    }
}

/*
 * Checks that DRASATORServerMocked saves a session for the fake book to the save file and that
 * GetSessionData returns it with its book id and both events intact. The save file is deleted
 * before and after the round trip, so nothing from an earlier run can be read back. The asserts
 * come after the cleanup, so a failing assert still leaves no file behind.
 */
using System.IO;
using System.Net;
using Books;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using SytaRen.Web;
using Xunit;

namespace SytaRen.Tests.Web
{
    /// <summary>
    /// The bound (mocked) server keeps the local fake book's sessions in save.json and reads them back.
    /// In the EngineLoop collection, as the book tests read the same save file.
    /// </summary>
    [Collection("EngineLoop")]
    public class MockedServerTests
    {
        [Fact]
        public void FakeBookSessionIsSavedAndReadBackWhole()
        {
            var folder = Fakes.GetFolderData().FolderPath;
            // Makes sure the fake book's folder exists before anything is saved into it.
            Directory.CreateDirectory(folder);
            var saveFile = Path.Combine(folder, Fakes.SaveFile);
            File.Delete(saveFile);
            var server = new DRASATORServerMocked(null, new Configuration());
            var data = new SessionData { Info = new SessionInfo(), BookLayout = new BookLayout { BookId = Fakes.FakeBook.Id } };
            data.Events.Add(new SessionData.SessionEvent(SessionData.SessionEventType.MakeChoice, new MakeChoiceEventValue("door", "1"), 2.5f));
            // A page change carries a plain int, 3, which GetValueInt must give back after
            // loading. The float times are not checked.
            data.Events.Add(new SessionData.SessionEvent(SessionData.SessionEventType.PageChange, 3, 4f));

            // Starts at 0, which is not a real status, so the assert below fails if the save
            // callback never ran.
            HttpStatusCode saved = 0;
            server.SaveSessionData(data, (d, s) => saved = s);
            SessionData loaded = null;
            // The asserts read saved and loaded right after these calls, so the test relies on
            // both callbacks running before the calls return.
            server.GetSessionData(Fakes.FakeBook.Id, false, (d, s) => loaded = d, null);
            File.Delete(saveFile);

            Assert.Equal(HttpStatusCode.OK, saved);
            Assert.Equal(Fakes.FakeBook.Id, loaded.BookLayout.BookId);
            Assert.Equal(2, loaded.Events.Count);
            // Assert.IsType checks the type and returns the cast value, so the choice id can be
            // read from it.
            var choice = Assert.IsType<MakeChoiceEventValue>(loaded.Events[0].Value);
            Assert.Equal("door", choice.ChoiceId);
            Assert.Equal(3, loaded.Events[1].GetValueInt());
        }
    }
}

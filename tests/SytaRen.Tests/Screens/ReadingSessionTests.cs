/*
 * Runs the reading scene through whole sessions and checks what it saves: the calibration result
 * and audio format, how far a branching book gets laid out, and that a replay reuses a recorded
 * layout. Each test starts a book through Read, ends it by raising the session-terminated event,
 * and reads back the one session in scene.Saved.
 */
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.Screen;
using SytaRen.Tests.Books;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReadingSessionTests
    {
        private readonly ReadingScene scene = new ReadingScene();

        /// <summary>
        /// Passing a recorded layout switches to replay: the book is left out and only the layout
        /// is shown, though the book still resolves images in both modes. Sessions end by
        /// selection, with no reading help allowed.
        /// </summary>
        private GuiBook Read(Book book, BookInfo info, IChoiceResolver choices = null, BookLayout replayed = null)
        {
            return scene.Read(new GuiBook.BookStartArgs
            {
                BookInfo = info,
                Book = replayed == null ? book : null,
                BookLayout = replayed,
                ImageResolver = book,
                ChoiceResolver = choices,
                DisplayMode = replayed == null ? GuiBook.DisplayMode.Read : GuiBook.DisplayMode.Replay,
                ReadingSettings = new ReadingSettings { EndRule = ReadingSettings.TerminationRule.BySelection, AllowedHelp = new List<ReadingHelpType>() }
            });
        }

        [Fact]
        public void ASessionCarriesTheLastCalibrationResult_AndItsAudioAsWav()
        {
            var result = new CalibrationResult { WasSuccess = true, Score = 1, Stars = 3, PointAccuracies = new CalibrationResult.Point[0] };
            // The result enters through the calibration screen bound to the scene's gaze handler
            // before reading starts, and the saved session has to pick it up from there.
            CalibrationTests.CalibrationScreen(scene.GazeHandler).OnCalibrationResult(result);
            var book = new DrasatorThinBook("One two three.", BookFiles.Info(BookReadingFormat.Drasator), null);

            Read(book, book.Info);
            scene.Events.TriggerEvent(EventManager.Event.OnSessionTerminated);

            var session = scene.Saved.Single();
            Assert.Same(result, session.CalibrationResult);
            Assert.Equal(".wav", session.Info.AudioFormat);
        }

        [Fact]
        public void ABranchingBookReadUpToAnUnansweredChoice_HasNoPagesLaidOutAfterIt()
        {
            var book = new DrasatorThinBook("Where does the fox go? [choice=\"0\"]", BookFiles.Info(BookReadingFormat.Drasator), null);
            // As an interactive book has them: the text after a choice exists once it is made.
            book.LoadOptions.EndCondition = BookEndCondition.CustomCondition;
            book.LoadOptions.PreloadNextPage = false;
            var choices = new FixedChoices(new Dictionary<string, string[]> { ["0"] = new[] { "Home", "To the forest" } });

            // The screen gets the Branching format info rather than the book's own, so the choice
            // page behaves as in a branching book.
            var screen = Read(book, BookFiles.Info(BookReadingFormat.Branching), choices);
            screen.NextPage();
            scene.Events.TriggerEvent(EventManager.Event.OnSessionTerminated);

            Assert.Equal(1, screen.GetPage());
            // The unanswered choice on page 1 stops the layout there, so only pages 0 and 1 are
            // saved.
            Assert.Equal(new[] { 0, 1 }, scene.Saved.Single().BookLayout.data.Keys.OrderBy(k => k));
        }

        [Fact]
        public void ReplayingASession_KeepsItsLayoutAsRecorded()
        {
            var book = new DrasatorThinBook("One two. [page] Three four.", BookFiles.Info(BookReadingFormat.Drasator), null);
            var reading = Read(book, book.Info);
            reading.NextPage();
            reading.NextPage();
            scene.Events.TriggerEvent(EventManager.Event.OnSessionTerminated);
            var layout = scene.Saved.Single().BookLayout;

            // The replay is built from the saved layout alone, and paging through it must neither
            // add nor drop layout pages.
            var replay = Read(book, book.Info, replayed: layout);
            replay.SetPage(1);
            replay.SetPage(2);

            Assert.Equal(2, replay.GetPage());
            Assert.Equal(new[] { 0, 1, 2 }, layout.data.Keys.OrderBy(k => k));
        }
    }
}

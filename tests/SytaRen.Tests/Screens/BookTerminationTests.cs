/*
 * Drives one reading session per test through ReadingScene and checks which SessionTermination the
 * end-of-book event carries and on which page it comes. The constructor subscribes before any book
 * exists, so every reason raised lands in ends. Read starts GuiBook on Content with the rule under
 * test, and TurnToEnd then presses next page and records pages until the first reason arrives.
 * Dispose resets EngineLoop, because the time test advances its clock and the tests in the
 * "EngineLoop" collection share it.
 */
using System;
using System.Collections.Generic;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.Screen;
using SytaRen.Tests.Books;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Planning;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// When the reading screen ends a reading, and why: GuiBook with a linear book laid out as
    /// the program lays it out (ReadingScene), turned page by page as the next-page button does.
    /// </summary>
    [Collection("EngineLoop")]
    public class BookTerminationTests : IDisposable
    {
        /// <summary>
        /// Three [page] markers split the text into four pieces, yet the first test expects pages 0
        /// to 4 to be shown. Word indices count "Four" as word 4.
        /// </summary>
        private const string Content = "[h1]Foxes[/h1] One two three. [page] Four five six. [page] Seven eight nine. [page] Ten eleven twelve.";

        private readonly ReadingScene scene = new ReadingScene();
        /// <summary>
        /// Every termination reason in the order it was raised. Tests compare it to a one-element
        /// array, so a second event for the same reading fails them.
        /// </summary>
        private readonly List<SessionTermination> ends = new List<SessionTermination>();

        public BookTerminationTests()
        {
            // Subscribed in the constructor rather than in Read, so an end raised on the very
            // first press is still caught. The sender is ignored.
            scene.Events.SubscribeTo<SessionTermination>(EventManager.Event.OnSessionEndOfBook, (s, why) => ends.Add(why));
        }

        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so every test
            // starts with a fresh engine clock.
            EngineLoop.Reset();
        }

        private GuiBook Read(ReadingSettings.TerminationRule rule, int? value, int startPage = 0)
        {
            // The same DrasatorThinBook object serves as both Book and ImageResolver. AllowedHelp
            // is an empty list rather than null.
            var info = BookFiles.Info(BookReadingFormat.Drasator);
            var content = new DrasatorThinBook(Content, info, null);
            return scene.Read(new GuiBook.BookStartArgs
            {
                BookInfo = info,
                Book = content,
                ImageResolver = content,
                DisplayMode = GuiBook.DisplayMode.Read,
                ReadingSettings = new ReadingSettings { EndRule = rule, EndValue = value, AllowedHelp = new List<ReadingHelpType>() },
                StartPage = startPage
            });
        }

        /// <summary>
        /// Presses next page until the reading ends; the pages shown before it ended.
        /// </summary>
        private List<int> TurnToEnd(GuiBook book)
        {
            // A page is recorded only while no end has been raised, so the last entry is the page
            // the reading ended on. Example: with PageReached 2 the recorded pages are 0, 1, 2,
            // the third press raises the end, and nothing more is added. The cap of ten presses
            // stops the loop if no rule fires.
            var shown = new List<int> { book.GetPage() };
            for (int i = 0; i < 10 && ends.Count == 0; i++)
            {
                book.NextPage();
                if (ends.Count == 0)
                {
                    shown.Add(book.GetPage());
                }
            }
            return shown;
        }

        [Fact]
        public void ReadingToTheLastPage_EndsAsEndOfBook()
        {
            // BySelection with no value sets no limit, so only the press past the last page, page
            // 4, ends the reading.
            var book = Read(ReadingSettings.TerminationRule.BySelection, null);

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.EndOfBook }, ends);
        }

        [Fact]
        public void PageLimit_EndsAtThatPage_AsMaximumNumberOfPages()
        {
            // With the limit 2, the press that would leave page 2 ends the reading instead, so
            // page 3 is never recorded.
            var book = Read(ReadingSettings.TerminationRule.PageReached, 2);

            Assert.Equal(new[] { 0, 1, 2 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.ReadMaximumNumberOfPages }, ends);
        }

        [Fact]
        public void WordLimit_CountsFromTheStartPage_AndEndsOnThePageWithTheLastWord()
        {
            // Page 2 starts with word 4 ("Four"); five words from there end with "eight" on page 3.
            var book = Read(ReadingSettings.TerminationRule.WordIndexReached, 5, startPage: 2);

            // Page 2 is shown first, and the press that leaves page 3, the page holding the fifth
            // counted word, raises the end.
            Assert.Equal(new[] { 2, 3 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.ReadMaximumNumberOfWords }, ends);
        }

        [Fact]
        public void TimeLimit_EndsAtTheNextTurnOnceTheAlarmHasRunOut()
        {
            // No engine time has passed yet, so the first press turns to page 1 and raises
            // nothing.
            var book = Read(ReadingSettings.TerminationRule.TimeReached, 1);
            book.NextPage();
            Assert.Empty(ends);

            // Sixty-one one-second frames move the engine clock just past 60 seconds with the
            // limit set to 1.
            for (int i = 0; i < 61; i++)
            {
                EngineLoop.Step(1f);
            }
            book.NextPage();

            // The press after the time has run out ends the reading instead of turning, so the
            // book stays on page 1.
            Assert.Equal(1, book.GetPage());
            Assert.Equal(new[] { SessionTermination.RunOutOfTime }, ends);
        }
    }
}

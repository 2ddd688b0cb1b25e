/*
 * Opens a prepared session in the running program and checks replay from two entry points: the
 * session row's Replay button and the transition a focus word's attention icon uses. Session
 * builds the recorded data in memory. The stub server returns that data and the cover bytes,
 * records which endpoints were asked, and collects the bodies of posted attention updates. The
 * tests step the engine loop until the replay screen and its book are up. They then exercise
 * paging, the recorded choice, and hiding and undoing an attention.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Screen;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SytaRen.TransferModel.Session.SessionData;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// A recorded reading replayed from the student's session row.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReplayTests
    {
        /// <summary>
        /// A branching book of two pages, the cover and a question with two answers, read for ten
        /// seconds: the question from second 2, answered "Blå" at second 4.
        /// </summary>
        private static SessionData Session(int attentions = 1)
        {
            var book = new BookInfo { Id = 4, Metadata = new ZipBookMeta { Title = "Døren", ReadingFormat = BookReadingFormat.Branching, Language = "da" } };
            var layout = new BookLayout { BookId = 4, Font = "Quicksand", Resoultion = new short[] { 1366, 768 }, LayoutVersion = 11 };
            layout.AddPageMeasures(0, new PageLayout { ContentType = SlotContentType.Image, ImageKey = "[cover]", TokenBounds = new JsonTuple<int, int>(0, 0) });
            // The question page spans tokens 1 to 4: question words at tokens 1 and 2, and one
            // button word each at tokens 3 and 4 with word index -1. Button i sits at x 100 +
            // 200·i, so the answers start at 100 and 300.
            var question = new PageLayout
            {
                ContentType = SlotContentType.ChoiceButtons, ContentKey = "dør", TokenBounds = new JsonTuple<int, int>(1, 4), IsLastPage = true,
                Words = new List<WordMeasure> { Measure("Hvilken", 0, 1, 100), Measure("dør?", 1, 2, 220) },
                Buttons = new[] { "Rød", "Blå" }.Select((w, i) => new ButtonMeasure
                {
                    ContentId = "dør", ContentValue = i.ToString(), Rect = new JsonRect(100 + 200 * i, 300, 180, 40),
                    Words = { Measure(w, -1, 3 + i, 110 + 200 * i) }
                }).ToList()
            };
            layout.AddPageMeasures(1, question);
            var data = new SessionData { Info = new SessionInfo { Id = 9, Book = book, LengthSeconds = 10, User = new User { FullName = "Ida" } }, BookLayout = layout };
            // The one scanpath point lies on question word 0 from 2.5 to 3 s, within the time page
            // 1 is showing.
            data.Events.Add(new SessionEvent(SessionEventType.PageChange, 0, 0f));
            data.Events.Add(new SessionEvent(SessionEventType.PageChange, 1, 2f));
            data.Events.Add(new SessionEvent(SessionEventType.MakeChoice, new MakeChoiceEventValue("dør", "1"), 4f));
            data.CleanedScanpath.AddLast(new ScanpathPoint { Parent = data, Fixation = 0, WordIndex = 0, Hit = ScanpathPoint.HitType.Word, StartTime = 2.5f, EndTime = 3f });
            for (int i = 1; i <= attentions; i++)
            {
                // Every attention has type 3 and points at fixation 0, so with attentions: 2 both
                // share the one fixation.
                data.AddAttention(new FixationAttention { Id = i, TypeId = 3, FixationIndices = new List<int> { 0 } });
            }
            return data;
        }

        private static WordMeasure Measure(string word, int wordIndex, int tokenIndex, float x)
        {
            // Each word gets a 110×30 box at y 100 starting at x, and no per-character widths.
            return new WordMeasure(word, word, wordIndex, tokenIndex, 24, false, false, new JsonRect(x, 100, 110, 30), null);
        }

        private static byte[] Png()
        {
            // Encodes a 2×2 texture as JPEG at quality 90, giving the cover endpoint real image
            // bytes to turn into a sprite.
            var texture = new Texture2D(2, 2);
            return texture.EncodeToJPG(90);
        }

        [Fact]
        public void SessionRowsReplayButton_PlaysTheBookWithItsCoverAndChoice()
        {
            using (var scene = new ProgramScene())
            {
                var data = Session();
                scene.Server.On("api/v1/session/data", _ => data);
                scene.Server.On("api/v1/file/book/cover", _ => Png());
                scene.StartAtLogin();
                // The row is built straight from the session info with an empty list of other
                // sessions, then its Replay button is clicked as a user would.
                var row = scene.Container.Resolve<GuiSessionDetailsRow.Factory>().Create(data.Info, new SessionInfo[0]);

                row.GetComponentsInChildren<Button>().Single(b => b.name == "Replay").onClick.Invoke();

                Assert.True(scene.StepUntil(() => scene.Top<GuiReplay>() != null));
                var replay = scene.Top<GuiReplay>();
                var book = scene.Screens.GetTopScreen<GuiBook>();
                // The cover comes from the stubbed file endpoint, so the test steps until the
                // ReplayImage carries a sprite.
                Assert.True(scene.StepUntil(() => book.GetComponentsInChildren<Image>().Any(i => i.name == "ReplayImage" && i.sprite != null)));
                Assert.Single(replay.GetComponentInChildren<AttentionIconHandler>().GetAttentions());
                Assert.Contains("api/v1/analytics", scene.Server.Asked);

                replay.GetComponentsInChildren<Button>().Single(b => b.name == "buttonForward").onClick.Invoke();
                Assert.Equal(1, book.GetPage());
                var answers = book.GetComponentsInChildren<ChoiceButton>();
                // Answer 1 is the one chosen at 4 s and is expected red, while the other stays
                // gray.
                Assert.Equal(new[] { Color.gray, Color.red }, answers.Select(a => a.targetGraphic.color));
                answers[0].onClick.Invoke();
                // Clicking an answer during replay is expected to leave the page unchanged.
                Assert.Equal(1, book.GetPage());
            }
        }

        [Fact]
        public void HiddenAttention_IsSavedAndLeavesTheBar_AndUndoBringsItBack()
        {
            using (var scene = new ProgramScene())
            {
                var data = Session(attentions: 2);
                var saved = new List<string>();
                scene.Server.On("api/v1/session/data/attention", body => { lock (saved) saved.Add(body); return "1"; });
                scene.StartAtLogin();
                // The data is handed in with the arguments, and type 3, the type of both
                // attentions, is marked as toggled.
                var args = new GuiReplay.ReplayArguments(9) { Data = data };
                args.ToggledAttentions.Add(3);
                // As a focus word's attention icon opens the replay.
                scene.Transit(GuiSessionFocusWords.TransitionShowReplay(args));
                EngineLoop.Step();
                var bar = scene.Top<GuiReplay>().GetComponentInChildren<AttentionIconHandler>();
                var first = bar.GetAttentions().First();
                // Two type-3 attentions on the same fixation are expected to show as a group in
                // the bar.
                Assert.NotNull(bar.GetComponentInChildren<GuiAttentionGroup>());

                // As the icon's hide button raises it.
                scene.Events.TriggerEvent(EventManager.Event.OnAttentionHide, bar.GetAttentionIcon(first), first);
                Assert.True(first.Attention.Hidden);
                // Once one is hidden, the remaining attention's icon sits directly under the bar
                // instead of inside a group.
                Assert.Same(bar.transform, bar.GetAttentionIcons(bar.GetAttentions().Single()).Single().transform.parent);
                // The hide is posted to the attention endpoint, and the test waits for the first
                // body and checks that it carries "hidden":true.
                Assert.True(scene.StepUntil(() => saved.Count == 1) && saved[0].Contains("\"hidden\":true"));

                // The hidden attention goes onto the undo stack. Clicking its entry there restores
                // it, brings the bar back to two attentions and posts "hidden":false.
                scene.Top<GuiReplay>().GetComponentInChildren<AttentionUndoStack>().GetComponentInChildren<GuiAttention>().onClick.Invoke();
                Assert.False(first.Attention.Hidden);
                Assert.Equal(2, bar.GetAttentions().Count());
                Assert.True(scene.StepUntil(() => saved.Count == 2) && saved[1].Contains("\"hidden\":false"));
            }
        }
    }
}

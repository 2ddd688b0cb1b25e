/*
 * Checks queries over a recorded session's events and scanpath, and how SessionSnippets cuts
 * intervals from several sessions and lays them end to end on one timeline. Session makes ten
 * one-second cleaned points from 0 to 10 s, with first page 3. ReadingSession passes a session
 * through JSON first, so event values come back in the shape the server delivers. The snippet
 * tests convert between timeline time and session time, and route attentions and misread words to
 * the session they belong to.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using Xunit;
using User = SytaRen.TransferModel.User.User;
using static SytaRen.TransferModel.Session.SessionData;

namespace SytaRen.Tests.TransferModel
{
    public class SessionTests
    {
        /// <summary>
        /// XRaw = start · 100 while y stays 50, each point has cluster count 1, and the eye vectors
        /// carry the start time so shifted points can still be told apart.
        /// </summary>
        internal static ScanpathPoint Point(float start, float end, int? fixation = null, int? word = null, ScanpathPoint.HitType hit = ScanpathPoint.HitType.Word)
        {
            return new ScanpathPoint
            {
                StartTime = start, EndTime = end, Fixation = fixation, WordIndex = word, Hit = hit,
                XRaw = start * 100, YRaw = 50, ClusterCount = 1, LeftEye = new JsonVector2(start, 1), RightEye = new JsonVector2(start, 2)
            };
        }

        internal static SessionData Session(long id, params SessionEvent[] events)
        {
            var data = new SessionData { Info = new SessionInfo { Id = id, LengthSeconds = 10, FirstPage = 3 } };
            data.Events.AddRange(events);
            for (int i = 0; i < 10; i++)
            {
                data.CleanedScanpath.AddLast(Point(i, i + 1));
            }
            return data;
        }

        /// <summary>
        /// Sent through JSON as the server does, so event values come back as JSON objects and
        /// integers as long.
        /// </summary>
        private static SessionData ThroughJson(SessionData data)
        {
            return JsonConvert.DeserializeObject<SessionData>(JsonConvert.SerializeObject(data));
        }

        private static SessionData ReadingSession()
        {
            return ThroughJson(Session(7,
                new SessionEvent(SessionEventType.PageChange, 0, 0),
                new SessionEvent(SessionEventType.HelpSelected, new HelpSelectedEventValue(4, ReadingHelpType.Syllables), 1),
                new SessionEvent(SessionEventType.AudioFilePlayed, "a.ogg", 2),
                new SessionEvent(SessionEventType.HelpSelected, new HelpSelectedEventValue(4, ReadingHelpType.Audio), 2.5f),
                new SessionEvent(SessionEventType.HelpSelected, new HelpSelectedEventValue(null, ReadingHelpType.None), 3),
                new SessionEvent(SessionEventType.PageChange, 1, 5),
                new SessionEvent(SessionEventType.PageChange, 0, 8)));
        }

        [Fact]
        public void EventQueriesOnARecordedSession()
        {
            var data = ReadingSession();

            Assert.Equal(3, data.GetEvents(SessionEventType.PageChange).Count);
            Assert.Single(data.GetAudioEvents());
            // Both ends are inclusive, so events at exactly 1 s and 3 s are returned.
            Assert.Equal(new[] { 1f, 2f, 2.5f, 3f }, data.GetEventsBetween(1, 3).Select(e => e.Time));
            Assert.Equal(new[] { 1f, 2.5f, 3f }, data.GetEventsBetween(1, 3, SessionEventType.HelpSelected).Select(e => e.Time));
            // At 2.7 s the syllable help chosen at 1 s is still the one showing; the audio help
            // chosen at 2.5 s does not replace it.
            Assert.Equal(ReadingHelpType.Syllables, data.GetReadingHelpShowing(2.7f).GetValue<HelpSelectedEventValue>().HelpMode);
            Assert.False(data.IsReadingHelpShowing(0.5f));
            // The help selected with type None at 3 s ends the showing help, so nothing shows at 4
            // s.
            Assert.False(data.IsReadingHelpShowing(4));
            Assert.Equal(0f, data.GetPreviousPageChange(5).Time);
            // The previous page change lies strictly before 5 s, while the next one may fall
            // exactly at 5 s.
            Assert.Equal(5f, data.GetNextPageChange(5).Time);
            Assert.Equal(0f, data.GetFirstPageChange(0).Time);
            // The argument is a page: page 0 was first shown at 0 s, and page 2 never was.
            Assert.Null(data.GetFirstPageChange(2));
            Assert.Equal(SessionEventType.AudioFilePlayed, data.GetEventBefore(data.Events[3]).EventType);
            // Events[3] is the audio help at 2.5 s. The event just before it is the audio file at
            // 2 s, and the help event before it is the one at 1 s.
            Assert.Equal(1f, data.GetEventBefore(data.Events[3], SessionEventType.HelpSelected).Time);
        }

        [Fact]
        public void EventValueFromJsonConvertsToTheAskedType()
        {
            var data = ReadingSession();

            // After JSON the page number comes back as a long; GetValueInt and GetValue<long> both
            // still give 1, and the help value is rebuilt from its JSON object.
            Assert.Equal(1, data.Events[5].GetValueInt());
            Assert.Equal(1L, data.Events[5].GetValue<long>());
            Assert.Equal("a.ogg", data.Events[2].GetValue<string>());
            Assert.Equal(4, data.Events[1].GetValue<HelpSelectedEventValue>().WordIndex);
            // A string value cannot be read as an int and throws InvalidCastException.
            Assert.Throws<System.InvalidCastException>(() => data.Events[2].GetValueInt());
        }

        [Fact]
        public void SnippetsJoinIntervalsOfTwoSessionsIntoOneTimeline()
        {
            var first = Session(1, new SessionEvent(SessionEventType.PageChange, 2, 1), new SessionEvent(SessionEventType.AudioFilePlayed, "x", 3));
            var second = Session(2, new SessionEvent(SessionEventType.HelpSelected, new HelpSelectedEventValue(1, ReadingHelpType.Word), 2));
            var snippets = new SessionSnippets();
            snippets.Data.Add(first);
            snippets.Data.Add(second);
            snippets.Intervals.Add(new SessionSnippets.Interval { SessionId = 1, StartTime = 2, EndTime = 6 });
            snippets.Intervals.Add(new SessionSnippets.Interval { SessionId = 2, StartTime = 1, EndTime = 4 });

            var events = snippets.GetEvents().Select(e => (e.Time, e.EventType, e.Value.ToString())).ToList();

            // The intervals last 6 − 2 = 4 s and 4 − 1 = 3 s, so the timeline is 7 s long.
            Assert.Equal(7f, snippets.LengthSeconds);
            // Each interval opens with a SessionChange and the page current at its start. Session
            // 1's change to page 2 at 1 s falls before its interval, so it shows at 0. Session 2
            // has no page change and starts on its first page, 3. Other events move by their
            // interval's offset: audio at 3 s becomes 3 − 2 = 1, and help at 2 s becomes 4 + 2 − 1
            // = 5.
            Assert.Equal(new[]
            {
                (0f, SessionEventType.SessionChange, "1"),
                (0f, SessionEventType.PageChange, "2"),
                (1f, SessionEventType.AudioFilePlayed, "x"),
                (4f, SessionEventType.SessionChange, "2"),
                (4f, SessionEventType.PageChange, "3"),
                (5f, SessionEventType.HelpSelected, new HelpSelectedEventValue(1, ReadingHelpType.Word).ToString()),
            }, events);
            Assert.Equal(2, snippets.GetInfo(5).Id);
            Assert.Equal(2f, snippets.GetSessionTime(5));
            Assert.Equal(1, snippets.GetInfo(3.5f).Id);
            // Timeline 5 is 1 s into session 2's interval, giving session time 1 + 1 = 2. Timeline
            // 3.5 is in session 1's interval, giving 2 + 3.5 = 5.5.
            Assert.Equal(5.5f, snippets.GetSessionTime(3.5f));
            Assert.Equal(new[] { 1L, 2L }, snippets.GetSessionInfos().Select(i => i.Id));
        }

        [Fact]
        public void SnippetScanpathIsShiftedAndKeepsTheEyeData()
        {
            var snippets = new SessionSnippets();
            snippets.Data.Add(Session(1));
            snippets.Data.Add(Session(2));
            snippets.Intervals.Add(new SessionSnippets.Interval { SessionId = 1, StartTime = 2, EndTime = 4 });
            snippets.Intervals.Add(new SessionSnippets.Interval { SessionId = 2, StartTime = 5.5f, EndTime = 6 });

            var path = snippets.GetScanpath().ToList();

            // Session 1's points starting at 2 and 3 s map to 0 and 1, and points that only touch
            // the interval ends at 2 or 4 s are left out. Session 2's point from 5 to 6 s overlaps
            // 5.5 to 6 and moves by 2 − 5.5, so it starts at 1.5.
            Assert.Equal(new[] { 0f, 1f, 1.5f }, path.Select(p => p.StartTime));
            Assert.Equal(new JsonVector2(5, 1), path[2].LeftEye);
            Assert.Equal(new JsonVector2(5, 2), path[2].RightEye);
            // Timeline 2.2 to 2.4 overlaps only the point spanning 1.5 to 2.5, while 1.2 to 2.2
            // also takes the point spanning 1 to 2 but not the one ending at 1.
            Assert.Equal(new[] { 1.5f }, snippets.GetScanpathBetween(2.2f, 2.4f).Select(p => p.StartTime));
            // From inside the first interval to inside the second.
            Assert.Equal(new[] { 1f, 1.5f }, snippets.GetScanpathBetween(1.2f, 2.2f).Select(p => p.StartTime));
        }

        [Fact]
        public void ModelsWithAnIdAboveTheIntRangeGoIntoAHashSet()
        {
            long id = 1L << 40;
            var models = new HashSet<object> { new BookInfo { Id = id }, new SessionInfo { Id = id }, new WordAttention { Id = id }, new User { Id = id } };

            // Equality and hashing hold for an id of 2^40, beyond the int range.
            Assert.Contains(new SessionInfo { Id = id }, models);
        }

        [Fact]
        public void AttentionsAndMisreadWordsGoToTheirSession()
        {
            var data = Session(4);
            data.BookLayout = BookLayoutTests.MakeLayout();
            var snippets = new SessionSnippets();
            snippets.Data.Add(data);
            snippets.Intervals.Add(new SessionSnippets.Interval { SessionId = 4, StartTime = 0, EndTime = 10 });

            // The attention for session 4 reaches that session's data under type 3. The one for
            // session 5, which the snippets do not hold, is expected to leave the data with its
            // single attention.
            snippets.AddAttention(new WordAttention { TypeId = 3, SessionId = 4, WordIndex = 1 });
            snippets.AddAttention(new WordAttention { TypeId = 3, SessionId = 5 });
            snippets.SetMisread(1, 2, true);

            Assert.Single(data.GetAttentions());
            Assert.Equal(4, data.Attentions[3].Single().SessionId);
            Assert.Empty(snippets.GetAttentions());
            // The misread word shows on page 0 of the snippets and, once cleared, is also gone
            // from the session's own data.
            Assert.Equal(new[] { 2 }, snippets.GetMisread(0));
            snippets.SetMisread(1, 2, false);
            Assert.Empty(data.GetMisread(0));
        }
    }
}

/*
 * Replays recorded MakeChoice events through ReplayChoiceResolver and checks which choice each
 * choice point shows as playback time moves.
 */
using System.Linq;
using Books;
using SytaRen.Books;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using Xunit;
using static SytaRen.TransferModel.Session.SessionData;

namespace SytaRen.Tests.Books
{
    public class ChoiceReplayTests
    {
        [Fact]
        public void ReplayChoiceResolver_ShowsTheChoicesMadeUpToThePlaybackTime()
        {
            var events = new[]
            {
                new SessionEvent(SessionEventType.PageChange, 1, 2f),
                new SessionEvent(SessionEventType.MakeChoice, new MakeChoiceEventValue("0", "1"), 10f),
                new SessionEvent(SessionEventType.MakeChoice, new MakeChoiceEventValue("1", "0"), 20f)
            };
            // The PageChange event yields no replay event and is filtered out, leaving the two
            // choices at 10 and 20.
            var replayEvents = events.Select(MakeChoiceReplayEvent.Create).Where(e => e != null).ToList();
            var resolver = new ReplayChoiceResolver(replayEvents);
            // Point 1 starts on option 2 and keeps it until the recorded choice at 20 replaces it.
            resolver.SetInitialChoices(new[] { new MakeChoiceEventValue("1", "2") });

            Assert.Equal(2, replayEvents.Count);
            Assert.False(resolver.IsInteractable);

            resolver.SetRelativeTime(5f);
            Assert.Null(resolver.GetChoices("0").SelectedIndex);
            Assert.Equal("2", resolver.GetChoices("1").SelectedIndex);

            resolver.SetRelativeTime(15f);
            Assert.Equal("1", resolver.GetChoices("0").SelectedIndex);
            Assert.Equal("2", resolver.GetChoices("1").SelectedIndex);

            // A choice made during replay does not win over the recording: at 20 point 1 shows the
            // recorded 0, and an unknown point shows no selection.
            resolver.MakeChoice("1", "1");
            resolver.SetRelativeTime(20f);
            Assert.Equal("0", resolver.GetChoices("1").SelectedIndex);
            Assert.Null(resolver.GetChoices("7").SelectedIndex);
        }
    }
}

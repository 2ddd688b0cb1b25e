using SytaRen.TransferModel;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using static SytaRen.TransferModel.Session.SessionData;
using SytaRen.TransferModel.Utilities.Fixation;
using SytaRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen.TransferModel.Extensions
{
    /// <summary>
    /// Query helpers over a session's event list. The range helpers use SkipWhile and TakeWhile, so
    /// they assume GetEvents returns events in ascending Time order.
    /// </summary>
    public static class SessionExtensions
    {
        /// <summary>
        /// Determines wether a reading help was shown at the passed time in the session.
        /// </summary>
        /// <param name="data">The session to check.</param>
        /// <param name="time">The reference time.</param>
        /// <returns>true if a reading help was shown; false otherwise.</returns>
        public static bool IsReadingHelpShowing(this ISessionData data, float time)
        {
            return data.GetReadingHelpShowing(time) != null;
        }

        /// <summary>
        /// Determines if any reading help type on the specified event was shown or not.
        /// </summary>
        /// <param name="data">The session.</param>
        /// <param name="time">The wanted time.</param>
        /// <returns>null or the event with the reading help type.</returns>
        public static SessionEvent GetReadingHelpShowing(this ISessionData data, float time)
        {
            // Takes the latest non-audio help selection at or before time. A later None selection
            // hides an earlier help, because the None check runs after the pick.
            SessionEvent evt = data
                .GetEvents()
                .LastOrDefault(e => e.EventType == SessionEventType.HelpSelected && time >= e.Time &&
                    (e.GetValue<HelpSelectedEventValue>().HelpMode == ReadingHelpType.None ||
                     e.GetValue<HelpSelectedEventValue>().HelpMode != ReadingHelpType.Audio));
            // Returns null when no help was ever selected, or when the latest one switched help
            // off.
            if (evt == null || evt.GetValue<HelpSelectedEventValue>().HelpMode == ReadingHelpType.None)
            {
                return null;
            }

            return evt;
        }

        /// <summary>
        /// Does a fixation calculation from the passed session.
        /// </summary>
        /// <param name="data">The session data to calculate fixations from.</param>
        /// <param name="isRaw">Determines if we should only use the raw data or the cleaned data.</param>
        /// <returns>A collection of fixations as a result.</returns>
        public static FixationCollection CalculateFixations(
            this SessionData data, bool isRaw)
        {
            // A true isRaw uses RawScanpath and false uses CleanedScanpath.
            return data.CalculateFixations(isRaw,
                isRaw ?
                    data.RawScanpath : data.CleanedScanpath);
        }

        /// <summary>
        /// Uses whatever scanpath the session exposes through GetScanpath and passes isRaw as
        /// false.
        /// </summary>
        public static FixationCollection CalculateFixations(
            this ISessionData data)
        {
            return data.CalculateFixations(false, data.GetScanpath());
        }

        /// <summary>
        /// Does a fixation calculation from the passed session.
        /// </summary>
        /// <param name="data">The session data to calculate fixations from.</param>
        /// <param name="scanpath">The scanpath to calculate fixations on.</param>
        /// <returns>A collection of fixations as a result.</returns>
        private static FixationCollection CalculateFixations(this ISessionData data, bool isRaw, 
            IEnumerable<SessionData.ScanpathPoint> scanpath)
        {
            // isRaw is accepted here but not passed on; only the scanpath chosen by the caller
            // affects the result.
            return new FixationCollection(data, scanpath);
        }

        /// <summary>
        /// Gets all events from the session that are of type specified.
        /// </summary>
        /// <param name="data">The session to search in.</param>
        /// <param name="ofType">The event type to look for.</param>
        /// <returns>The events in the session that are of the requested type.</returns>
        public static List<SessionEvent> GetEvents(this ISessionData data, SessionEventType ofType)
        {
            return data.GetEvents().Where(e => e.EventType == ofType).ToList();
        }

        /// <summary>
        /// Gets all events from the session that are of specified category or categories.
        /// </summary>
        public static List<SessionEvent> GetEventsBetween(this ISessionData data, float relativeStart, float relativeEnd, params SessionEventType[] ofType)
        {
            // Both bounds are inclusive. The pipeline stops at the first event after relativeEnd,
            // so an out-of-order event is dropped. A null or empty ofType means all types.
            return data.GetEvents().SkipWhile(e => e.Time < relativeStart)
                .TakeWhile(e => e.Time <= relativeEnd)
                .Where(e => ofType == null || ofType.IsEmpty() || ofType.Contains(e.EventType))
                .ToList();
        }

        /// <summary>
        /// Gets all audio events in the session.
        /// </summary>
        /// <param name="data">The session to get audio events from.</param>
        /// <returns>The audio events.</returns>
        public static List<SessionEvent> GetAudioEvents(this ISessionData data)
        {
            return data.GetEvents(SessionEventType.AudioFilePlayed);
        }

        /// <summary>
        /// Get the last event of a spedified type before.
        /// </summary>
        public static SessionEvent GetEventBefore(this ISessionData data, SessionEvent curEvent, SessionEventType targetType)
        {
            // Uses reference inequality, so only curEvent itself is excluded. Another event with
            // the same Time can still be returned.
            return data.GetEventsBetween(0, curEvent.Time)
                                .LastOrDefault(e => e != curEvent && e.EventType == targetType);
        }

        /// <summary>
        /// Get the last event before.
        /// </summary>
        public static SessionEvent GetEventBefore(this ISessionData data, SessionEvent curEvent)
        {
            return data.GetEventsBetween(0, curEvent.Time)
                                .LastOrDefault(e => e != curEvent);
        }

        /// <summary>
        /// Gets the page change event for the specified page index.
        /// </summary>
        /// <param name="data">The session data to query for.</param>
        /// <param name="pageIndex">The page index to query for.</param>
        /// <returns>The session event, or null in case it was not found.</returns>
        public static SessionEvent GetFirstPageChange(this ISessionData data, int pageIndex)
        {
            // Returns the earliest page change to the index; a revisit to the same page later is
            // ignored.
            return data.GetEvents(SessionEventType.PageChange).FirstOrDefault(e => e.GetValueInt() == pageIndex);
        }

        /// <summary>
        /// Gets the most recent page change before the specified session time.
        /// </summary>
        /// <param name="data">The session data to query for.</param>
        /// <param name="time">The session time to query for.</param>
        /// <returns>The session event, or null in case it was not found.</returns>
        public static SessionEvent GetPreviousPageChange(this ISessionData data, float time)
        {
            // The strict time > e.Time rejects a page change exactly at time, even though
            // GetEventsBetween includes it.
            return data.GetEventsBetween(0, time).LastOrDefault(e => e.EventType == SessionEventType.PageChange && time > e.Time);
        }

        public static SessionEvent GetNextPageChange(this ISessionData data, float time)
        {
            // The start is inclusive, so a page change exactly at time counts as the next one.
            return data.GetEventsBetween(time, float.MaxValue, SessionEventType.PageChange).FirstOrDefault();
        }
    }
}

using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Utilities.Fixation;
using SytaRen.TransferModel.Extensions;
using SytaRen.Utilities.Extensions;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Class that is used when multiple sessions are appended together and the data points are obtained from these sessions.
    /// </summary>
    public class SessionSnippets : ISessionData
    {
        /// <summary>
        /// Holds the snippet-timeline offset at which each interval begins, parallel to Intervals.
        /// It is built in the constructor while Intervals is still empty, so it must be rebuilt
        /// through SecureStartTimes before it is indexed.
        /// </summary>
        private List<float> startTimes;
        
        /// <summary>
        /// List of Interval class objects to represent which parts are added to the session snippet.
        /// </summary>
        [JsonProperty(PropertyName = "parts")]
        public List<Interval> Intervals { get; set; }
        
        /// <summary>
        /// List of ISessionData objects to represent where the data are actually come from. The corresponding Interval has the information about related part from where we got the data.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public List<ISessionData> Data { get; set; }

        /// <summary>
        /// These caches are filled on first use and never cleared, so changing Intervals or Data
        /// after the first call leaves stale events, scanpath and fixations.
        /// </summary>
        private IEnumerable<SessionData.SessionEvent> _events = null;
        private List<List<SessionData.ScanpathPoint>> _scanpath = null;
        private FixationCollection _fixations = null;

        public SessionSnippets()
        {
            Intervals = new List<Interval>();
            Data = new List<ISessionData>();
            // This list is empty at this point because Intervals has no entries yet.
            // SecureStartTimes rebuilds it later, once the count no longer matches.
            startTimes = GetSnippetStartTimes();
        }

        /// <summary>
        /// Function to calculate necessary data about snippet before calling several other functions.
        /// </summary>
        public void Init()
        {
            // Fills the event and scanpath caches up front. Everything else that reads _scanpath
            // directly depends on GetScanpath having run first.
            GetEvents();
            GetScanpath();
        }
        
        /// <summary>
        /// Function to String conversion.
        /// </summary>
        public override string ToString() 
        {
            // Must run before the loop, because startTimes[i] is indexed in step with Intervals.
            SecureStartTimes();
            StringBuilder strb = new StringBuilder();
            strb.Append("SessionSnippets[");
            for (int i = 0; i < Intervals.Count; i++)
            {
                Interval interval = Intervals[i];
                strb.Append(string.Format("{0}: t0={1}, t1={2} snippetStartTime={3}, ", interval.SessionId, interval.StartTime, interval.EndTime, startTimes[i]));
            }
            return strb.ToString();
        }

        /// <summary>
        /// Total time of the created session snippets.
        /// </summary>
        public float LengthSeconds
        {
            // The snippet's length is the sum of the interval durations. For example, intervals of
            // 0–4 s and 10–13 s give a length of 7 s.
            get { return Intervals.Sum(i => i.Duration); }
        }

        /// <summary>
        /// This function saves session infos of sessions that are used to create snippet to a list.
        /// </summary>
        public IEnumerable<SessionInfo> GetSessionInfos()
        {
            return Data.SelectMany(s => s.GetSessionInfos());
        }

        /// <summary>
        /// This function takes the start time and returns the session time that can be represented in database correspondingly.
        /// </summary>
        public float GetSessionTime(float time)
        {
            return GetChildTime(time);
        }


        /// <summary>
        /// This function does not return attentions because snippet session does not store attentions!
        /// </summary>
        public IEnumerable<Attention> GetAttentions()
        {
            return new Attention[] {};
        }

        /// <summary>
        /// Function to add attention to the related session if the session id match otherwise it does not do anything.
        /// </summary>
        public void AddAttention(Attention att)
        {
            // Sessions are matched by the Id that each child reports at time 0. An attention whose
            // SessionId matches no child is dropped silently.
            var child = Data.FirstOrDefault(s => s.GetInfo(0).Id == att.SessionId);
            if (child != null) {
                child.AddAttention(att);
            }
        }

        /// <summary>
        /// Function that returns the book layout of the related session according to the given start time.
        /// </summary>
        public BookLayout GetBookLayout(float time)
        {
            return GetChildData(time).GetBookLayout(GetChildTime(time));
        }


        /// <summary>
        /// Function that returns the calibration result of the related session according to the given start time.
        /// </summary>
        public CalibrationResult GetCalibrationResult(float time)
        {
            return GetChildData(time).GetCalibrationResult(GetChildTime(time));
        }


        /// <summary>
        /// Function that returns a list of session event including sessionId changer and equivalent events that are happened during several session that are snippetade in related places.
        /// </summary>
        public IEnumerable<SessionData.SessionEvent> GetEvents()
        {
            // Events are built once and then cached. Each interval adds a SessionChange marker and
            // a PageChange that sets the page at the interval's start, then its own events.
            if (_events == null)
            {
                List<SessionData.SessionEvent> events = new List<SessionData.SessionEvent>();
                float startTime = 0;
                foreach (Interval interval in Intervals)
                {
                    events.Add(new SessionData.SessionEvent()
                    {
                        EventType = SessionData.SessionEventType.SessionChange,
                        Time = startTime,
                        Value = interval.SessionId
                    });

                    // Looks up the last page change before the cut so that playback starts on the
                    // right page. If there is none, it falls back to the session's FirstPage.
                    var beforePageChange = GetChildData(startTime).GetPreviousPageChange(interval.StartTime);
                    events.Add(new SessionData.SessionEvent()
                    {
                        EventType = SessionData.SessionEventType.PageChange,
                        Time = startTime,
                        Value = beforePageChange != null ? beforePageChange.GetValueInt() : GetChildData(startTime).GetInfo(startTime).FirstPage
                    });

                    foreach (SessionData.SessionEvent evt in GetChildData(startTime).GetEventsBetween(interval.StartTime, interval.EndTime))
                    {
                        SessionData.SessionEvent clone = evt.Clone();
                        // Shifts the event from child time to snippet time. For example, an event
                        // at 12 s in an interval cut from 10 s, which starts at snippet time 4 s,
                        // lands at 4 + 12 − 10 = 6 s.
                        clone.Time = startTime + evt.Time - interval.StartTime;
                        events.Add(clone);
                    }
                    // Moves to the snippet offset of the next interval, so intervals sit back to
                    // back on the snippet timeline.
                    startTime += interval.Duration;
                }
                _events = events;
            }
            return _events;
        }


        /// <summary>
        /// Function that returns the scan path as sequentially sorted 2D.
        /// </summary>
        public IEnumerable<SessionData.ScanpathPoint> GetScanpath()
        {
            if (_scanpath == null)
            {
                List<List<SessionData.ScanpathPoint>> scanpath = new List<List<SessionData.ScanpathPoint>>();
                float startTime = 0;
                for (int i = 0; i < Intervals.Count; i++)
                {
                    Interval interval = Intervals[i];
                    // Keeps one list per interval, so that GetScanpathBetween can index by
                    // snippet.
                    scanpath.Set(i, new List<SessionData.ScanpathPoint>());
                    foreach (SessionData.ScanpathPoint point in GetChildData(startTime).GetScanpath())
                    {
                        // Keeps every point that overlaps the interval, even partly. A clipped
                        // point can therefore start before or end after the interval's slot on the
                        // timeline.
                        if (interval.StartTime < point.EndTime && interval.EndTime > point.StartTime)
                        {
                            SessionData.ScanpathPoint clone = point.Clone();
                            clone.StartTime = startTime + clone.StartTime - interval.StartTime;
                            clone.EndTime = startTime + clone.EndTime - interval.StartTime;
                            scanpath[i].Add(clone);
                        }
                    }
                    startTime += interval.Duration;
                }
                _scanpath = scanpath;
            }
            return _scanpath.SelectMany(l => l);
        }


        /// <summary>
        /// Function that returns single dimensional sorted scanpath by time that is sequentially returned from the function GetScanpath().
        /// </summary>
        public IEnumerable<SessionData.ScanpathPoint> GetScanpathBetween(float startTime, float endTime)
        {
            // Filling the cache here is required, because _scanpath is indexed directly below and
            // would be null without it.
            GetScanpath(); // makes sure _scanpath carries the results of earlier functions
            // The snippets from the one holding startTime up to the one holding endTime are
            // searched, in order.
            int to = GetSnippetIndex(endTime);
            int from = Math.Min(GetSnippetIndex(startTime), to);
            // SkipWhile and TakeWhile assume that the points are sorted by time within the
            // interval.
            return _scanpath.Skip(from).Take(to - from + 1).SelectMany(l => l)
                .SkipWhile(p => p.EndTime < startTime)
                .TakeWhile(p => p.StartTime <= endTime)
                .ToList();
        }


        /// <summary>
        /// Function that returns the fixations that is calculated from scanpath data by using first order hypothesis.
        /// </summary>
        public FixationCollection GetFixations()
        {
            if (_fixations == null)
            {
                // Computed once from the cached scanpath, which comes through this object's
                // ISessionData methods.
                _fixations = this.CalculateFixations();
            }
            return _fixations;
        }


        /// <summary>
        /// Function that returns session's info converted to SessionInfo.
        /// </summary>
        public SessionInfo GetInfo(float time)
        {
            return GetChildData(time).GetInfo(GetChildTime(time));
        }


        /// <summary>
        /// Function that returns misread words collection according to the session time that is converted from start time.
        /// </summary>
        public IEnumerable<int> GetMisread(float time)
        {
            return GetChildData(time).GetMisread(GetChildTime(time));
        }


        /// <summary>
        /// Function that returns given survey's answer according to the time that is converted to child time.
        /// </summary>
        public IEnumerable<SurveyAnswer> GetSurveyAnswers(float time)
        {
            return GetChildData(time).GetSurveyAnswers(GetChildTime(time));
        }


        /// <summary>
        /// Function that toggles the misread word in the session that has created the snippet where the startTime point "is in".
        /// </summary>
        public void SetMisread(float time, int wordIndex, bool isOn)
        {
            GetChildData(time).SetMisread(GetChildTime(time), wordIndex, isOn);
        }


        /// <summary>
        /// Function that converts interval start time and end time to the snippet start points and stores in a list.
        /// </summary>
        private List<float> GetSnippetStartTimes()
        {
            // Each entry is the sum of the durations of all earlier intervals. For example,
            // durations of 4, 3 and 5 give the offsets 0, 4 and 7.
            List<float> startTimes = new List<float>(Intervals.Count);
            for (int i = 0; i < Intervals.Count; i++)
            {
                if (i == 0)
                {
                    startTimes.Add(0);
                }
                else
                {
                    startTimes.Add(startTimes[i - 1] + Intervals[i - 1].Duration);
                }
            }
            return startTimes;
        }


        /// <summary>
        /// This function takes care that the startTimes variable exists, integrity and not null.
        /// </summary>
        private void SecureStartTimes()
        {
            // Rebuilds the offsets when they are missing or when their count no longer matches
            // Intervals. Changing a duration without changing the count is not detected.
            if (startTimes == null || startTimes.Count != Intervals.Count)
            {
                startTimes = GetSnippetStartTimes();
            }
        }


        /// <summary>
        /// Function that returns the index of the session snippet that start time is greater then the given time.
        /// </summary>
        private int GetSnippetIndex(float time)
        {
            SecureStartTimes();
            // Finds the first interval that starts after the given time. The one before it
            // contains the time. If no interval starts later, or if the time is negative and the
            // index is 0, the last interval is used.
            int index = startTimes.IndexOf(t => t > time);
            return (index > 0) ? index - 1 : Intervals.Count - 1;
        }


        /// <summary>
        /// Function that returns the session of the session snippet object that has the given time.
        /// </summary>
        private ISessionData GetChildData(float time)
        {
            // Returns null when there are no intervals, so callers that chain calls on the result
            // will throw a NullReferenceException.
            if (Intervals.Count == 0) { return null; }
            int index = GetSnippetIndex(time);
            Interval interval = Intervals[index];
            // This is the offset into the interval. For example, a time of 5 with the interval
            // starting at 4 gives 1, so the child time is interval.StartTime + 1.
            float remainder = time - startTimes[index];
            return Data.FirstOrDefault(s => s.GetInfo(interval.StartTime + remainder).Id == interval.SessionId);
        }


        /// <summary>
        /// Function that returns the snippet versions of time that has given start time.
        /// </summary>
        private float GetChildTime(float time)
        {
            // This throws when Intervals is empty, because index −1 is then used to index the
            // lists.
            int index = GetSnippetIndex(time);
            float remainder = time - startTimes[index];
            return Intervals[index].StartTime + remainder;
        }

        /// <summary>
        /// Just a class that contains information about snippet part. Stores Session Id, start and end times.
        /// </summary>
        public class Interval
        {
            [JsonProperty(PropertyName = "id")]
            public long SessionId { get; set; }
            [JsonProperty(PropertyName = "start")]
            public float StartTime { get; set; }
            [JsonProperty(PropertyName = "end")]
            public float EndTime { get; set; }
            [JsonIgnore]
            public float Duration { get { return EndTime - StartTime; } }
        }
    }
}

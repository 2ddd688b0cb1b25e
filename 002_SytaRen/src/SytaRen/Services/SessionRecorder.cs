using System;
using SytaRen.Audio;
using SytaRen.EyeTracking;
using SytaRen.Extensions;
using SytaRen.Screen;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using SytaRen.Web;
using UnityEngine;
using Zenject;

namespace SytaRen.Services
{
    /// <summary>
    /// Records a reading session. A session starts when GuiBook raises OnBeginBook (Read mode
    /// only) and ends with OnSessionEndOfBook (completed) or OnSessionTerminated (ended early).
    /// Meanwhile the page changes, the selected helps, the letters a help colours and the choices
    /// become session events, every gaze sample of the gaze handler becomes a raw scanpath point,
    /// and the microphone records. The session carries the gaze handler's last calibration result.
    /// At the end the SessionData is saved through the server, then the recording is saved as
    /// the session's audio. OnSessionEnding is raised before saving, OnSessionSaved and
    /// OnDataSaved (with the saved SessionData) once the server answers. Times are seconds since
    /// the start of the session.
    /// </summary>
    public class SessionRecorder : ISessionRecorder, IInitializable
    {
        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public GazeHandler GazeHandler { private get; set; }

        [Inject]
        public IAudioCapture AudioCapture { private get; set; }

        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public ILoginManager Login { private get; set; }

        [Inject]
        public Configuration Configuration { private get; set; }

        private GuiBook book;
        private SessionData data;
        private DateTimeOffset startTime;

        /// <summary>
        /// True when an eye tracker is attached, so gaze is recorded and gaze-driven controls
        /// work.
        /// </summary>
        public bool UseEyeTracking
        {
            get
            {
                var tracker = GazeHandler.GetEyeTracker();
                return tracker != null && tracker.HasTracker();
            }
        }

        private bool IsRecording
        {
            get { return data != null; }
        }

        public void Initialize()
        {
            EventManager.SubscribeTo<GuiBook>(EventManager.Event.OnBeginBook, OnBeginBook);
            EventManager.SubscribeTo(EventManager.Event.OnPageChanged, OnPageChanged);
            EventManager.SubscribeTo<HelpSelectedEventValue>(EventManager.Event.OnSelectHelp, OnSelectHelp);
            EventManager.SubscribeTo<HelpCharacterEventValue>(EventManager.Event.OnHelpCharacter, OnHelpCharacter);
            EventManager.SubscribeTo<MakeChoiceEventValue>(EventManager.Event.OnChoiceMade, OnChoiceMade);
            EventManager.SubscribeTo<SessionTermination>(EventManager.Event.OnSessionEndOfBook, OnSessionEndOfBook);
            EventManager.SubscribeTo(EventManager.Event.OnSessionTerminated, OnSessionTerminated);
        }

        private void OnBeginBook(MonoBehaviour sender, GuiBook guiBook)
        {
            if (IsRecording)
            {
                // A new book while a session is still running ends that one first.
                Finish(SessionTermination.PressedTerminateButton, false);
            }
            book = guiBook;
            startTime = DateTimeOffset.Now;
            var args = guiBook.GetStartArgs();
            var bookInfo = guiBook.GetCurrentBookInfo() ?? args?.BookInfo;
            bool eyeTracked = UseEyeTracking;
            var tracker = GazeHandler.GetEyeTracker();
            data = new SessionData
            {
                Info = new SessionInfo
                {
                    GlobalStartTime = startTime,
                    IsEyeTracked = eyeTracked,
                    EyeTracker = Configuration.TRACKER.ToString(),
                    EyeTrackerModel = eyeTracked ? tracker.GetModel() : null,
                    TrackerId = eyeTracked ? tracker.GetSerialNumber() : null,
                    ReadingId = args?.PlannedReadingId,
                    ReadingSettings = args?.ReadingSettings,
                    Book = bookInfo,
                    BookId = bookInfo?.Id ?? 0,
                    User = Login.CurrentUser,
                    UserId = Login.CurrentUser?.Id ?? 0,
                    InstitutionId = Login.SelectedInstitution?.Id ?? 0,
                    FirstPage = guiBook.GetPage(),
                    LastPage = guiBook.GetPage(),
                },
                BookLayout = guiBook.GetLayoutMeasures(),
                CalibrationResult = GazeHandler.CalibrationResult,
            };
            // The first page is shown before OnBeginBook is raised, so it is recorded here.
            AddEvent(SessionData.SessionEventType.PageChange, guiBook.GetPage());
            if (eyeTracked)
            {
                GazeHandler.OnGazeReceived += OnGazeReceived;
            }
            AudioCapture.StartRecording();
        }

        private void OnPageChanged()
        {
            if (IsRecording)
            {
                data.Info.LastPage = book.GetPage();
                AddEvent(SessionData.SessionEventType.PageChange, book.GetPage());
            }
        }

        private void OnSelectHelp(MonoBehaviour sender, HelpSelectedEventValue value)
        {
            if (IsRecording)
            {
                AddEvent(SessionData.SessionEventType.HelpSelected, value);
            }
        }

        private void OnHelpCharacter(MonoBehaviour sender, HelpCharacterEventValue value)
        {
            if (IsRecording)
            {
                AddEvent(SessionData.SessionEventType.HelpCharacter, value);
            }
        }

        private void OnChoiceMade(MonoBehaviour sender, MakeChoiceEventValue value)
        {
            if (IsRecording)
            {
                AddEvent(SessionData.SessionEventType.MakeChoice, value);
            }
        }

        private void OnSessionEndOfBook(MonoBehaviour sender, SessionTermination source)
        {
            if (IsRecording)
            {
                Finish(source, true);
            }
        }

        private void OnSessionTerminated()
        {
            if (IsRecording)
            {
                Finish(SessionTermination.PressedTerminateButton, false);
            }
        }

        private void OnGazeReceived(Gaze gaze)
        {
            if (!IsRecording)
            {
                return;
            }
            float time = GetTime(new DateTimeOffset(gaze.TimeStamp));
            // The gaze point is 0..1 of the screen with the origin bottom left, as Unity's screen
            // pixels are.
            var point = new SessionData.ScanpathPoint
            {
                Parent = data,
                XRaw = gaze.Point.x * UnityEngine.Screen.width,
                YRaw = gaze.Point.y * UnityEngine.Screen.height,
                LeftEye = gaze.Left?.ToJsonVector(),
                RightEye = gaze.Right?.ToJsonVector(),
                PupilLeft = gaze.LeftPupilSize,
                PupilRight = gaze.RightPupilSize,
                StartTime = time,
                EndTime = time,
                ClusterCount = 1,
            };
            data.RawScanpath.AddLast(point);
        }

        private void AddEvent(SessionData.SessionEventType type, object value)
        {
            data.Events.Add(new SessionData.SessionEvent(type, value, GetTime(DateTimeOffset.Now)));
        }

        private float GetTime(DateTimeOffset time)
        {
            return (float)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// Stops recording and saves the session; the audio follows once the session has its
        /// server id.
        /// </summary>
        private void Finish(SessionTermination source, bool completed)
        {
            var session = data;
            data = null;
            book = null;
            GazeHandler.OnGazeReceived -= OnGazeReceived;
            AudioCapture.StopRecording();
            var audio = AudioCapture.TryGetAudioClip();

            session.Info.LengthSeconds = GetTime(DateTimeOffset.Now);
            session.Info.Termination = source;
            session.Info.IsCompleted = completed;
            session.Info.IsAudioRecorded = audio != null;
            session.Info.AudioFormat = audio != null ? ".wav" : null;

            EventManager.TriggerEvent(EventManager.Event.OnSessionEnding, null, session);
            Server.SaveSessionData(session, (saved, status) =>
            {
                var result = saved ?? session;
                if (audio != null)
                {
                    Server.SaveAudio(result.Id, audio, null, null);
                }
                EventManager.TriggerEvent(EventManager.Event.OnSessionSaved, null, result);
                EventManager.TriggerEvent(EventManager.Event.OnDataSaved, null, result);
            });
        }
    }
}

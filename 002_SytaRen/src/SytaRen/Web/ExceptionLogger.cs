/*
 * Collects Unity exceptions and application errors, reports them as ClientError records to the
 * backend, and forwards explicitly logged ones to DRASATORRaygun. Initialize hooks Unity's log
 * stream and the server's global error callback. Explicit calls and hooked events all funnel into
 * the four-argument HandleMessage. That method applies a per-name spam filter, gathers the current
 * user and the eye tracker serial, and sends the error through Server. Server failures with an
 * unknown error code are themselves logged back through LogError.
 */
using System;
using System.Collections.Generic;
using SytaRen.EyeTracking;
using SytaRen.Services;
using SytaRen.TransferModel;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.User;
using Sentry;
using Sentry.Protocol;
using UnityEngine;
using Zenject;
using SmartLocalization;
using SytaRen.Screen;

namespace SytaRen.Web
{
    /// <summary>
    /// Exception Handler for Unity exceptions. Sends messages to the server and Raygun containing the stack trace as well as the user on the application.
    /// </summary>
    public class ExceptionLogger : IErrorLogger, IInitializable
    {
        /// <summary>
        /// These properties are filled by Zenject injection after construction, which is why
        /// hooking into Unity and the server waits for Initialize.
        /// </summary>
        [Inject] public LanguageManager Language { private get; set; }
        [Inject] public EventManager EventManager { private get; set; }
        [Inject] public IToast Toast { private get; set; }
        [Inject] public ILoginManager Login { private get; set; }
        [Inject] public GazeHandler GazeHandler { private get; set; }
        [Inject] public Configuration Configuration { private get; set; }
        [Inject] public IServerAPI Server { private get; set; }
        [Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }

        /// <summary>
        /// Maps an error name to the last time it was sent to the server. It is shared by all calls
        /// and read by the spam filter.
        /// </summary>
        private Dictionary<string, DateTime> errorLockoutTime;
        /// <summary>
        /// Seconds during which a repeated name is suppressed.
        /// </summary>
        private static readonly int LOCKOUT_EXCEPTION_DURATION = 300; // 5 minutes

        /// <summary>
        /// Constructor
        /// </summary>
        public ExceptionLogger()
        {
            errorLockoutTime = new Dictionary<string, DateTime>();
        }

        public void Initialize()
        {
            // Unity calls the three-argument overload for every log entry, and only exceptions get
            // through it.
            Application.logMessageReceived += HandleMessage;
            Server.SetGlobalErrorCallback(OnGlobalServerError);
        }

        /// <summary>
        /// Log an exception to the server and Raygun
        /// </summary>
        public void LogException(Exception e)
        {
            // The exception type name is the spam-filter key, so repeats of the same type within
            // the lockout are not sent to the server, while the DRASATORRaygun call below still
            // runs every time.
            var name = e.GetType().ToString();
            var message = e.ToString();
            HandleMessage(name, message, LogType.Exception, false);
            this.DRASATORRaygun.SendRaygun(e);
        }

        /// <summary>
        /// Log an error to the server and Raygun
        /// </summary>
        public void LogError(string name, string description, LogType logType = LogType.Exception, bool bypassSpamFilter = false, bool nonCritical = false)
        {
            // The spam filter only applies to the server send. The DRASATORRaygun forward runs
            // regardless.
            HandleMessage(name, description, logType, bypassSpamFilter);
            this.DRASATORRaygun.ForwardedLogError(name, description, nonCritical);
        }

        /// <summary>
        /// Handler for exceptions. Sends message to the server.
        /// </summary>
        public void HandleMessage(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                HandleMessage(condition, stackTrace, type, false);
            }
        }
        
        /// <summary>
        /// Handler for exceptions. Sends message to the server
        /// </summary>
        public void HandleMessage(string name, string descriptions, LogType type, bool bypassSpamFilter)
        {
            var now = DateTime.Now;
            if (!bypassSpamFilter)
            {
                // The time is refreshed only when a message is actually sent, so the window counts
                // from the last sent copy. For example, if a name was sent at 10:00:00, a repeat
                // at 10:04:00 is dropped. One at 10:05:00 is sent again, because the check needs
                // the stored time plus 300 s to be later than now.
                if (IsLockedOut(name, now))
                {
                    return;
                }
                UpdateLockout(name, now);
            }

            var user = Login.CurrentUser;
            // Keeps the text before the first colon, e.g. "NullReferenceException: Object
            // reference..." gives "NullReferenceException". Names without a colon are used whole.
            var errorName = name.Contains(":") ? name.Split(':')[0] : name;
            
            var eyeTracker = GazeHandler.GetEyeTracker();
            string trackerSerial = null;
            // The serial stays null when there is no eye tracker or it has no tracker attached.
            if (eyeTracker != null && eyeTracker.HasTracker())
            {
                trackerSerial = eyeTracker.GetSerialNumber();
            }
            
            var error = new ClientError
            {
                Client = Configuration.SERVER_AUTH_CLIENT_ID,
                ClientVersion = Configuration.VERSION,
                Platform = $"Unity{Application.platform.ToString()}",
                Timestamp = DateTimeOffset.Now,
                UserId = user?.Id,
                TrackerId = trackerSerial,
                Level = ConvertLogLevel(type),
                ErrorName = errorName,
                Details = $"{name}\n{descriptions}"
            };

            Server.LogError(error);
        }

        /// <summary>
        /// Levels are shifted one step up: Exception and Error become Critical, Warning becomes
        /// Error, and Assert, Log or anything else becomes Warning.
        /// </summary>
        private ClientError.ErrorLevel ConvertLogLevel(LogType type)
        {
            switch (type)
            {
                case LogType.Exception:
                    return ClientError.ErrorLevel.Critical;
                case LogType.Error:
                    return ClientError.ErrorLevel.Critical;
                case LogType.Warning:
                    return ClientError.ErrorLevel.Error;
                case LogType.Assert:
                case LogType.Log:
                default:
                    return ClientError.ErrorLevel.Warning;
            }
        }
        
        private void UpdateLockout(string key, DateTime now)
        {
            errorLockoutTime[key] = now;
        }
        
        private bool IsLockedOut(string key, DateTime now)
        {
            var locked = errorLockoutTime.ContainsKey(key) && errorLockoutTime[key].AddSeconds(LOCKOUT_EXCEPTION_DURATION) > now;
            return locked;
        }

        private void OnGlobalServerError(RequestError error, System.Net.HttpStatusCode status)
        {
            Debug.LogFormat("Global Server Error: Code={0}, Text={1}, Description={2}, HttpStatus={3}",
                error == null ? default(RequestError.ErrorType) : error.Code,
                error == null ? "null" : error.Text,
                error == null ? "null" : error.Description,
                status);
            switch (status)
            {
                // Status 0 means no HTTP response arrived, so a localized connection-error toast
                // is shown.
                case 0:
                    Toast.Show(Language.GetTextValue("error.connection"));
                    break;
                case System.Net.HttpStatusCode.Unauthorized:
                    Debug.LogWarningFormat("TODO: Something when suddenly unauthorized? Logout?");
                    break;
            }

            // Only errors with the Unknown code are reported. The error text is used as the name,
            // so these reports pass through the same spam filter and are also forwarded to
            // DRASATORRaygun.
            if (error != null && error.Code == RequestError.ErrorType.Unknown)
            {
                LogError(error.Text, error.Description);
            }
            // The event is raised for every global server error, including when error is null.
            this.EventManager.TriggerEvent(EventManager.Event.OnUnhandledServerError, null, error);
        }
    }
}

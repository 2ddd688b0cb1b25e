/*
 * Reports errors and messages to Sentry from a Unity MonoBehaviour. Awake records the main thread,
 * configures the Sentry scope and hooks Unity's log callbacks. Unity errors, forwarded server
 * errors and explicit SendRaygun or LogErrorToRaygun calls each build a DataCollector and pass it
 * to Send, which drops disabled or spammy reports and copies the collector's tags and custom data
 * onto the Sentry scope. Events captured off the main thread are held in a static queue by the
 * event processor and captured again from Update on the main thread. In batch mode reporting stops
 * through DryRun. A thread-static stack lets code push extra stack-trace info that a disposable
 * marker pops.
 */
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities;

using UnityEngine;
using Zenject;
using Newtonsoft.Json;

using System;
using System.Linq;
using System.Collections.Generic;

using SytaRen.Web;
using System.Runtime.CompilerServices;
using SytaRen.Loading;
using System.Threading;
using UnityEngine.Rendering;
using SytaRen.Services;
using SytaRen.Unity;
using Sentry;

namespace SytaRen
{
    public class DRASATORRaygun : MonoBehaviour
    {
        /// <summary>
        /// Holds no state; disposing any marker pops the top entry of the current thread's stack,
        /// so it belongs in a using block around the code that pushed it.
        /// </summary>
        public struct ExtendedStackTraceMarker : System.IDisposable 
        {
            public void Dispose()
            {
                DRASATORRaygun.PopExtendedStackTraceInfo();
            }
        } 
        public struct ExtendedStackTraceInfo
        {
            public string method;
            public string replacement;
        }
        /// <summary>
        /// One stack per thread, created lazily by SetStackTraceInfo; a ThreadStatic field is left
        /// without an initializer because an initializer would run on only one thread.
        /// </summary>
        [ThreadStatic] static Stack<ExtendedStackTraceInfo> _extendedStackTraceInfos;

        public static bool DryRun;

        [Inject] public SytaRen.Unity.IUnityRunner runner { private get; set; }
        [Inject] public EventManager EventManager { private get; set; }
        [Inject] public Configuration Configuration { private get; set; }
        [Inject] public IServerAPI Server { private get; set; }

        public static string SessionGuid { get; set; }
        int taskSlowCounter = 0;
        /// <summary>
        /// Keyed by stack trace plus message; counts sends per key since the last reset so IsSpam
        /// can cap duplicates.
        /// </summary>
        Dictionary<string, int> alreadySentMessages = new Dictionary<string, int>();
        /// <summary>
        /// Maps message prefixes to a remaining allowance: -1 lets every match through, a positive
        /// number lets that many more through, and 0 drops matches.
        /// </summary>
        Dictionary<string, int> spamMessageIgnores = new Dictionary<string, int>();
        bool alreadySending = false;

        /// <summary>
        /// Starts far in the past so the first IsSpam call resets the counters.
        /// </summary>
        System.DateTime resetSpamCountersTime = System.DateTime.FromFileTime(0);
        
        /// <summary>
        /// Use this to prevent something from happening...
        /// </summary>
        public bool DontLogNextServerErrorToRaygun { get; set; }

        public int LogErrorCount { get; set; }
        public SytaRen.Loading.ISpanOverride SpanOverride { get; set; }

        public ISpan GetSpan()
        {
            // An override's span wins; when there is no override or it returns null, the SDK's
            // current span is used.
            return (SpanOverride != null ? SpanOverride.GetSpan() : null) ?? SentrySdk.GetSpan();
        }
        public int HideLogError { get; set; }
        public Thread MainThread { get; private set; }

        void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                // Counted even when the report is then suppressed.
                LogErrorCount++;
                // HideLogError suppresses the next that many error logs, and each suppressed log
                // uses up one.
                if (HideLogError > 0)
                {
                    HideLogError--;
                    return;
                }

                DataCollector dc = new DataCollector();
                // Thread data and the log type are added inside the Log prefix scope, which ends
                // before the message and stack trace are set.
                using(dc.Prefix("Log"))
                {
                    dc.AddThreadData();
                    dc["Type"] = type;
                }
                dc.Message = condition;
                dc.StackTrace = stackTrace;

                Send(dc);

            }
        }
        void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
        {
            // Main-thread messages are already handled by Application_logMessageReceived.
            if (Thread.CurrentThread == MainThread)
                return;
            if (type == LogType.Exception || type == LogType.Error)
            {
                
                LogErrorCount++;
                if (HideLogError > 0)
                {
                    HideLogError--;
                    return;
                }

                DataCollector dc = new DataCollector();
                using(dc.Prefix("Log"))
                {
                    dc.AddThreadData();
                    dc["Type"] = type;
                }
                dc.Message = condition;
                dc.StackTrace = stackTrace;

                // The collector is built here on the logging thread, but sending is handed to the
                // main thread, where Send and the spam counters in IsSpam run.
                runner.RunOnMain(()=>
                {
                    Send(dc);
                });
            }
        }

        public void ForwardedLogError(string message, string description, bool nonCritical)
        {
            // One-shot flag: once set by LogErrorToRaygun or by a collector's DontLogNextError, it
            // swallows exactly the next forwarded error and clears itself.
            if (DontLogNextServerErrorToRaygun)
            {
                DontLogNextServerErrorToRaygun = false;
                return;
            }

            DataCollector dc = new DataCollector();

            dc["Details"] = description;
            dc.Message = message;
            dc.Level = SentryLevel.Error;
            if (nonCritical)
                dc.AddTag("NonCritical");
            
            Send(dc);

        }

        public void SendRaygun(string condition, bool nonCritical = false)
        {
            if (DryRun) return;
            DataCollector dc = new DataCollector();
            dc.Message = condition;
            if(nonCritical)
                dc.AddTag("NonCritical");
            Send(dc);
        }
        public void SendRaygun(System.Exception e)
        {
            if (DryRun) return;
            DataCollector dc = new DataCollector();
            dc.Level = SentryLevel.Error;
            dc.AddException(e);
            Send(dc);
        }
        //@warning Do not send anything to raygun in this method!
        void RemoveEmpty(List<string> tagList)
        {
            // Each blank entry is swapped with the last element and removed from the end, so order
            // is not kept; the index does not advance after a removal, so the element moved in is
            // checked too.
            int index = 0;
            while (index < tagList.Count)
            {
                if (string.IsNullOrWhiteSpace(tagList[index]))
                {
                    tagList.Swap(index, tagList.Count - 1);
                    tagList.RemoveAt(tagList.Count - 1);
                }
                else
                {
                    ++index;
                }
            }
        }
        bool IsSpam(DataCollector dc)
        {
            // Counters last one day from their last reset, after which all allowances and
            // duplicate counts start over.
            if(System.DateTime.UtcNow > resetSpamCountersTime)
            {
                ResetSpamCounters();
            }

            string key = dc.Message;
            // The first matching prefix decides, and a message that matches a prefix skips the
            // duplicate counter below. Example: with "TaskSlow " at 10, ten "TaskSlow ..."
            // messages pass and take it to 0, and the eleventh is dropped.
            foreach(var pair in spamMessageIgnores)
            {
                if (key.StartsWith(pair.Key))
                {
                    if (pair.Value > 0)
                    {
                        spamMessageIgnores[pair.Key] = pair.Value - 1;
                        return false;
                    }
                    // A value of 0 means spam; -1 falls through to false, so those prefixes are
                    // never limited.
                    return pair.Value == 0;
                }
            }

            key = dc.StackTrace + "--" + dc.Message;
            var count = alreadySentMessages.GetValueOrDefault(key);
            // Up to five sends per key per day: the first goes out unchanged, sends 2 to 5 get a
            // "Duplicate: " prefix and a Duplicate tag with the number of earlier sends, and the
            // sixth and later are dropped.
            if (count < 5)
            {
                if (count > 0)
                {
                    dc.Message = "Duplicate: " + dc.Message;
                    dc.AddTag("Duplicate", count);
                }
                count++;
                alreadySentMessages[key] = count;
                return false;
            }
            else return true;
        }


        public static DRASATORRaygun.ExtendedStackTraceMarker SetStackTraceInfo(string method, string replacement)
        {
            // Capacity 100 is only the initial size; the stack grows beyond it.
            if (_extendedStackTraceInfos == null)
                _extendedStackTraceInfos = new Stack<ExtendedStackTraceInfo>(100);
            // The returned marker pops this entry when disposed.
            _extendedStackTraceInfos.Push(new ExtendedStackTraceInfo(){ method = method, replacement = replacement});

            return new ExtendedStackTraceMarker();
        }

        static void PopExtendedStackTraceInfo()
        {
            // A pop without a matching push only logs an error, and that log reaches the log
            // handlers like any other.
            if (_extendedStackTraceInfos == null || _extendedStackTraceInfos.Count == 0)
            {
                Debug.LogError("Unbalanced PopExtendedStackTraceInfo");
                return;
            }

            _extendedStackTraceInfos.Pop();
        }

        /// <summary>
        /// @param customData leave null to disable
        /// </summary>
        public void LogErrorToRaygun(string groupingKey, IDictionary<string, string> customData, string condition, params object[] args)
        {
            if (DryRun)
                return;
            DataCollector dc = new DataCollector(customData);
            
            // condition is a composite format string whose placeholders are filled from args.
            dc.Message = string.Format(condition, args);
            dc.Level = SentryLevel.Error;
            Send(dc);
            // Set after sending, so the next ForwardedLogError call is dropped.
            DontLogNextServerErrorToRaygun = true;
        }

        public void LogErrorToRaygun(string condition, params object[] args)
        {
            if (DryRun)
                return;
            DataCollector dc = new DataCollector();
            dc.Message = string.Format(condition, args);
            dc.Level = SentryLevel.Error;
            Send(dc);
            DontLogNextServerErrorToRaygun = true;
        }

        /// <summary>
        /// Shared across threads and guarded by lock: ProcessEvent fills it off the main thread and
        /// Update drains it on the main thread.
        /// </summary>
        static Queue<SentryEvent> queue = new Queue<SentryEvent>();

        private void Awake()
        {
            // Awake runs on Unity's main thread; the log and event handlers compare against this
            // value to tell main-thread work apart.
            MainThread = Thread.CurrentThread;
            if (UnityEngine.Application.isBatchMode)
            {
                Debug.Log("DRASATORRaygun - Batch Mode detected, switching to dry run!");
                SentrySdk.ConfigureScope(scope => {
                    // The processor returns null, which makes Sentry drop every event.
                    scope.AddEventProcessor(ev => null);
                });
                DryRun = true;
            }
            else 
            {
                
                SentrySdk.ConfigureScope(scope =>{
                    scope.Release = (string)Configuration.VERSION;
                    scope.Environment = Configuration.DEBUG ? "development" : "production";
                    // Every captured event passes through ProcessEvent before it is sent.
                    scope.AddEventProcessor(ev => ProcessEvent(ev));
                });
                
                this.runner = runner;
                SessionGuid = System.Guid.NewGuid().ToString();

                // The log handlers are hooked only outside batch mode.
                Application.logMessageReceived += Application_logMessageReceived;
                Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
                
                // Prepares the spam allowances before the launch message goes through Send.
                ResetSpamCounters();

                SendRaygun("SytaRen Launched", true);
            }
            
        }
        SentryEvent ProcessEvent(SentryEvent ev)
        {
            // Off the main thread, the event is tagged and queued, and returning null drops this
            // capture; Update captures it again on the main thread, where this method takes its
            // main-thread branch.
            if (System.Threading.Thread.CurrentThread != MainThread)
            {
                ev.SetTag("ForcedToMainThread", "true");
                lock (queue)
                {
                    queue.Enqueue(ev);
                }
                return null;
            }
            else
            {
                ev.SetTag("Session", DRASATORRaygun.SessionGuid);
                DataCollector dp = new DataCollector();

                try
                {
                    // Listeners of OnDataCollect fill dp, whose tags and data are then copied onto
                    // the event.
                    EventManager.TriggerEvent(global::EventManager.Event.OnDataCollect, null, dp);

                    PopulateScope(ev, dp);
                }
                catch(System.Exception _e)
                {
                    // A failure during collection is recorded as a tag so the event is still sent.
                    ev.SetTag("ExceptionDuringProcessing", _e.Message + "\n" + _e.StackTrace);
                }

                return ev;            
            }
            
        }

        void AddScreenshot(DataCollector dc)
        {
            int width = UnityEngine.Screen.width;
            int height = UnityEngine.Screen.height;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            RenderTexture rt = RenderTexture.GetTemporary(width, height);
            // The screen is captured into a temporary render texture and blitted into a second
            // one, flipped vertically on platforms whose UV origin is at the top.
            ScreenCapture.CaptureScreenshotIntoRenderTexture(rt);
            

            var resized = RenderTexture.GetTemporary(width, height);
            if (SystemInfo.graphicsUVStartsAtTop)
            {
                // Scale (1,-1) with offset (0,1) maps v to 1 - v, which turns the image upside
                // down.
                Graphics.Blit(rt, resized, new Vector2(1, -1), new Vector2(0, 1));
            }
            else
            {
                Graphics.Blit(rt, resized);
            }
            RenderTexture.ReleaseTemporary(rt);
         

        
            // save temporary rt
            RenderTexture prev = RenderTexture.active;
            // ReadPixels reads from the active render texture, so the resized texture is made
            // active and the previous one is restored in finally, even if reading throws.
            RenderTexture.active = resized; 
            try
            {
                tex.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
                tex.Apply();
            }
            finally
            {
                RenderTexture.active = prev;
            }
            RenderTexture.ReleaseTemporary(resized);


            byte[] encoded = tex.EncodeToJPG(75);
            // The file name joins the UTC time in sortable format with a new GUID, so names don't
            // collide.
            var fname = DateTimeOffset.UtcNow.ToString("s") + Guid.NewGuid().ToString() + ".jpg";
            dc["Screenshot_URL"] = ("https://webadmin." + (Configuration.DEBUG ? "dev" : "prod") + ".readerapp.example/File/File?filename=" + fname);
            Debug.Log("ScreenshotFilename: " + fname);
            Debug.Log("https://webadmin." + (Configuration.DEBUG ? "dev" : "prod") + ".readerapp.example/File/File?filename=" + fname);
            
            // The URL stored in the collector refers to the file under this same name.
            Server.UploadFile(encoded, fname);



            // Texture2D is a Unity object, so it is destroyed explicitly; both temporary render
            // textures were released above.
            UnityEngine.Object.Destroy(tex);
        }

        void ResetSpamCounters()
        {
            resetSpamCountersTime = System.DateTime.UtcNow.AddDays(1);
            alreadySentMessages.Clear();
            spamMessageIgnores.Clear();
            // "ValidateLayoutFailed:" and "SessionComplete" are never limited, and the Task
            // prefixes get ten each per day. The trailing spaces keep "TaskSlowComplete ..." from
            // matching "TaskSlow ".
            spamMessageIgnores.Add("ValidateLayoutFailed:", -1);
            spamMessageIgnores.Add("SessionComplete", -1);
            spamMessageIgnores.Add("TaskSlow ", 10);
            spamMessageIgnores.Add("TaskSlowComplete ", 10);
            spamMessageIgnores.Add("TaskTimeout ", 10);
            spamMessageIgnores.Add("TaskSlowFailed ", 10);
            spamMessageIgnores.Add("TaskFailed ", 10);
        }

        private void Update()
        {
            bool tryAgain = true;
            while (tryAgain)
            {
                SentryEvent ev = null;
                lock (queue)
                {
                    var c = queue.Count;
                    if (c > 0)
                    {
                        ev = queue.Dequeue();
                    }

                    // c is the count before the dequeue, so the loop continues while more events
                    // remain; the capture itself happens outside the lock.
                    tryAgain = c > 1;
                }
                if(ev != null)
                    SentrySdk.CaptureEvent(ev);
            }
        }

        public string ObtainStackTrace(bool hideObtain = true)
        {
            if (DryRun)
                return StackTraceUtility.ExtractStackTrace();
            return StackTraceUtility.ExtractStackTrace();
        }

        public void Send(DataCollector dc)
        {
            if (DryRun)
                return;
            
            if (IsSpam(dc))
            {
                Debug.LogWarning("Incident Discarded by Spam filter: " + dc.Message);
                return;
            }

            // Tags and custom data are applied through the scope callback, so they attach to this
            // message only.
            SentrySdk.CaptureMessage(dc.Message, scope => { PopulateScope(scope, dc); }, dc.Level);
            // Lets a report ask that the next forwarded server error be dropped.
            if (dc.DontLogNextError)
            {
                DontLogNextServerErrorToRaygun = true;
            }

        }

        void PopulateScope(SentryEvent scope, DataCollector dc)
        {
            foreach (var tag in dc.Tags)
            {
                // A "key=value" tag splits at the first '='. A tag without '=', or with it first
                // or last, has every '=' removed and gets the value "true". Example: "Duplicate=3"
                // gives Duplicate=3, and "NonCritical" gives NonCritical=true.
                var index = tag.IndexOf('=');
                if (index > 0 && index < tag.Length - 1)
                {
                    scope.SetTag(tag.Substring(0, index), tag.Substring(index + 1));
                }
                else
                {
                    scope.SetTag(tag.Replace("=", ""), "true");
                }
            }
            // Custom data entries become extras keyed by the string form of their key.
            foreach (System.Collections.DictionaryEntry pair in dc.CustomData as System.Collections.IDictionary)
            {
                scope.SetExtra(pair.Key.ToString(), pair.Value);
            }
        }
        /// <summary>
        /// Same mapping as the SentryEvent overload, applied to the Scope that Send passes in.
        /// </summary>
        void PopulateScope(Scope scope, DataCollector dc)
        {
            foreach(var tag in dc.Tags)
            {
                var index = tag.IndexOf('=');
                if(index > 0 && index < tag.Length - 1)
                {
                    scope.SetTag(tag.Substring(0, index), tag.Substring(index + 1));
                }
                else
                {
                    scope.SetTag(tag.Replace("=", ""), "true");
                }
            }
            foreach (System.Collections.DictionaryEntry pair in dc.CustomData as System.Collections.IDictionary)
            {
                scope.SetExtra(pair.Key.ToString(), pair.Value);
            }
        }

    }
}

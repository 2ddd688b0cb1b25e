/*
 * Runs loading tasks one at a time behind a full-screen overlay, and queues any task that arrives
 * while another is running. A task comes in through the StartLoading event or a direct
 * StartLoading call. The first task shows the overlay, fades it in if asked, spins the task's
 * image, starts its first job and launches the WaitForTaskComplete coroutine. That coroutine polls
 * every frame: it starts the next job when none is active, updates the percentage label and fails
 * jobs that exceed their timeout. When the task ends it runs the completion callback, reports
 * failures, then either starts the next queued task or hides the overlay. While the overlay is
 * hidden, a smaller icon spins whenever the server reports open connections, and the current task
 * supplies the span and diagnostic data for error reports.
 */
using Ink.Runtime;
using Newtonsoft.Json;
using Sentry;
using Sentry.Extensibility;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using SytaRen;
using SytaRen.Screen;
using SytaRen.Extensions;
using SytaRen.Web;

namespace SytaRen.Loading
{
    using static DRASATORExtensions;

    /// <summary>
    /// Execute Rapid Coroutines using a loading screen
    /// </summary>
    public class GuiLoading : MonoBehaviour, IShowable, ILoading, Zenject.IInitializable, ISpanOverride
    {
        /// <summary>
        /// Seconds per full turn of the loading image. The background connection icon uses half
        /// this value, so it spins twice as fast.
        /// </summary>
        private const float TIME_PER_ROTATION = 1f;
        private const float TIME_FADE = 1f;
        /// <summary>
        /// Seconds a job may run when its task gives no timeout of its own.
        /// </summary>
        private const float TIMEOUT_DEFAULT = 60f;

        [SerializeField] private TMP_Text progressLabel = default;
        [SerializeField] private Image bgLoadingIcon = default;

        private CanvasGroup canvas = default;
        private Image lockingOverlay = default;
        private Tweener animationTweener = default;
        private Tweener bgConnTweener = default;

        /// <summary>
        /// Tasks that arrived while curTask was running. WaitForTaskComplete removes one each time
        /// a task finishes.
        /// </summary>
        private Queue<LoadingTask> queuedTasks;
        /// <summary>
        /// The task the coroutine is driving. Null means idle; StartLoading queues new tasks while
        /// this is non-null.
        /// </summary>
        private LoadingTask curTask;
        /// <summary>
        /// Tasks finished since the overlay was last hidden. GetProgress uses it to spread the
        /// percentage over finished, current and queued tasks, and it is reset to zero when the
        /// overlay hides.
        /// </summary>
        private int completedThisRun;
        private Image toRotate;
        private bool faded;
        private bool transitionStarted;
        /// <summary>
        /// Increasing number given to every task passed to StartLoading, including tasks that end
        /// up queued.
        /// </summary>
        private long taskCounter = 0;

        [Inject] public GuiMenu Menu { private get; set; }
        [Inject] public Web.IServerAPI Server { private get; set; }
        [Inject] public IErrorLogger Logger { private get; set; }
        [Inject] public EventManager EventManager { private get; set; }
        [Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }

        /// <summary>
        /// Lets the error reporter attach spans to the running task; returns null while idle.
        /// </summary>
        public ISpan GetSpan()
        {
            return this.curTask?.GetSpan();
        }

        /// <summary>
        /// Zenject entry point. Calling Awake here makes the event subscriptions exist before
        /// Unity's own Awake; the isAwake flag keeps them from being registered twice.
        /// </summary>
        public void Initialize()
        {
            Awake();
            this.EventManager.SubscribeTo(EventManager.Event.OnUnhandledServerError, this.OnUnhandledServerError);
        }

        /// <summary>
        /// Fails the running job with index -1 and an unknown-error status. It returns early if the
        /// task has already failed or completed, so a finished task is not failed afterwards.
        /// </summary>
        private void OnUnhandledServerError()
        {
            if (curTask != null) 
            {
                if (curTask.HasTaskFailed() || curTask.IsTaskComplete()) {
                    return;
                }
                this.curTask?.MarkJobFailed(-1, SpanStatus.UnknownError, null);
            }
        }

        /// <summary>
        /// Awake can run from Initialize, from Start and from Unity itself. This flag makes the
        /// setup run only once, so event handlers are not subscribed more than once.
        /// </summary>
        private bool isAwake = false;
        private void Awake()
        {
            if (!this.isAwake)
            {
                // Makes error reports use the current task's span through GetSpan.
                this.DRASATORRaygun.SpanOverride = this;

                queuedTasks = new Queue<LoadingTask>();
                completedThisRun = 0;

                canvas = GetComponent<CanvasGroup>();
                lockingOverlay = GetComponent<Image>();

                EventManager.SubscribeTo(EventManager.Event.OnDataSaved, this.OnSavedEventReceived);
                EventManager.SubscribeTo<LoadingTask>(EventManager.Event.StartLoading, OnLoading);
                EventManager.SubscribeTo(EventManager.Event.InvokeTransition, OnInvokeTransition);
                EventManager.SubscribeTo(EventManager.Event.EndTransition, OnEndTransition);
                // Wrapped in a lambda because OnServerConnOpened has several overloads.
                EventManager.SubscribeTo(EventManager.Event.OnServerConnOpened, (c, o) => OnServerConnOpened(c, o));
                EventManager.SubscribeTo(EventManager.Event.OnServerConnClosed, OnServerConnClosed);
                EventManager.SubscribeTo<DataCollector>(EventManager.Event.OnDataCollect, this.CollectCustomData);

                isAwake = true;
            }
        }

        private bool isStarted = false;
        /// <summary>
        /// Also called from StartLoading and Hide, so that Awake has set up queuedTasks and canvas
        /// before they are used.
        /// </summary>
        private void Start()
        {
            if (!this.isStarted)
            {
                this.Awake();
                isStarted = true;
            }
        }

        /// <summary>
        /// Either queues the task or makes it current and starts it. The number and stack trace are
        /// set before the queue check, so queued tasks carry them too.
        /// </summary>
        public void StartLoading(LoadingTask task)
        {
            progressLabel.text = "";
            task.Number = taskCounter++;
            using (var stackTrace = DRASATORRaygun.SetStackTraceInfo(
                $"{nameof(StartLoading)}({nameof(LoadingTask)})",
                $"{nameof(StartLoading)}({task.CallstackPrint()})"))
            {
                // Keeps a stack trace the caller already set. Otherwise it captures where loading
                // was requested, for CollectCustomData and the queue history.
                if (task.stackTrace == null)
                {
                    task.stackTrace = this.DRASATORRaygun.ObtainStackTrace(true);
                }

                // Queue the task if another is running
                if (curTask != null)
                {
                    queuedTasks.Enqueue(task);
                    return;
                }
                Start();

                // Show loading screen
                Show(true, true, null);
                // Show leaves the canvas at zero alpha, so the overlay stays invisible unless the
                // task asks for a fade-in.
                curTask = task;

                toRotate = task.ToRotate;
                faded = task.IsFaded;
                if (faded)
                {
                    FadeIn();
                }

                // Clear background connection animation if it's going
                StopBgConnAnimation();

                // Start rotation animation
                if (animationTweener == null)
                {
                    StartAnimation(toRotate);
                }

                // Start loading
                curTask.StartNextJob();
                // From here on, the coroutine drives the task to its end.
                StartCoroutine(WaitForTaskComplete());
            }
        }

        /// <summary>
        /// True whenever the overlay object is active, including during a fade-out.
        /// </summary>
        public bool IsLoading()
        {
            return gameObject.activeInHierarchy;
        }

        private void OnInvokeTransition()
        {
            transitionStarted = true;
            Debug.Log($"OnTransition: OnInvokeTransition");
        }

        private void OnEndTransition()
        {
            transitionStarted = false;
            Debug.Log($"OnTransition: OnEndTransition");
        }

        /// <summary>
        /// Activates the overlay at zero alpha and returns 0 as the duration. The parameters are
        /// not read.
        /// </summary>
        public float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            gameObject.SetActive(true);
            canvas.alpha = 0;

            return 0;
        }

        /// <summary>
        /// Clears the current task, kills the spin (Kill(true) completes it first), stops every
        /// coroutine on this object and hides the label. Returns 0 when the overlay hides at once,
        /// or 1 when a fade-out of TIME_FADE seconds starts.
        /// </summary>
        public float Hide(bool immediately)
        {
            Start();
            curTask = null;

            if (animationTweener != null)
            {
                animationTweener.Kill(true);
                animationTweener = null;
            }

            StopAllCoroutines();

            if (progressLabel != null) {
                progressLabel.gameObject.SetActive(false);
            }

            // Deferred a frame. StartBgConnAnimation does nothing while the overlay object is
            // active, so during a fade-out the icon stays off.
            this.StartNextFrame(OnServerConnOpened);
                
            // An overlay already at zero alpha, as after Show without a fade-in, has nothing to
            // fade.
            if (immediately || Mathf.Approximately(canvas.alpha, 0))
            {
                gameObject.SetActive(false);
                return 0;
            }

            FadeOutHide();
            return 1;
        }

        /// <summary>
        /// During a screen transition the overlay always blocks input; otherwise it follows the
        /// task's LockScreen flag. The raycast target is written only when it changes.
        /// </summary>
        private void SetLockingOverlay(bool showLockingOverlay)
        {
            if (this.transitionStarted)
            {
                if (!this.lockingOverlay.raycastTarget)
                {
                    this.lockingOverlay.raycastTarget = true;
                }
            } else if (this.lockingOverlay.raycastTarget != showLockingOverlay) {
                this.lockingOverlay.raycastTarget = showLockingOverlay;
            }
        }

        /// <summary>
        /// Fills diagnostic data under a "Task" prefix: the start and failure stack traces, queue
        /// history, step position, per-step timing, status and a summary of each carry entry. Does
        /// nothing while idle.
        /// </summary>
        public void CollectCustomData(MonoBehaviour caller, DataCollector data)
        {
            if (this.curTask == null) {
                return;
            }
            using (var prefix = data.Prefix("Task"))
            {
                data["StartedFrom"] = this.curTask.stackTrace;
                if (this.curTask.queueHistory != null) {
                    data["QueueHistory"] = "[\n" + this.curTask.queueHistory + "\n]";
                }
                data["FailedFrom"] = this.curTask.errorStackTrace;

                data["ActiveTask"] = this.curTask.Id;

                data["StepCount"] = this.curTask.Count;
                data["StepPosition"] = this.curTask.Cursor;
                // Cursor can equal Count once every job has started, and then there is no step to
                // name.
                if (this.curTask.Cursor >= 0 && this.curTask.Cursor < this.curTask.Count)
                {
                    data["StepActive"] = this.curTask[this.curTask.Cursor].Id;
                }

                using (var prefixSteps = data.Prefix("Steps")) 
                {
                    AddTaskTimestampsDictionary(data);
                    // Steps without a start timestamp are marked pending, and index Count stands
                    // for the completion callback. Example: Count 3 with 2 timestamps writes step
                    // 2 under its id and "3 OnComplete" as Pending.
                    for (var i = this.curTask.GetJobTimestamps().Count; i <= this.curTask.Count; ++i)
                    {
                        data[$"{i} {(i < this.curTask.Count ? this.curTask[i].Id : "OnComplete")}"] = "Pending";
                    }
                }

                data["Status"] = this.curTask.GetStatus();
                var carry = this.curTask.GetCarry();

                using (var prefixCarry = data.Prefix("Carry"))
                {
                    foreach (var key in carry.GetKeys()) {
                        var value = carry.GetValue<object>(key);
                        using (var prefixKey = data.Prefix(key)) {
                            if (value == null) {
                                data["Type"] = "null";
                            } else {
                                data["Type"] = value.GetType().Name;
                                // Collections report only their count, not their contents.
                                var collection = value as ICollection;
                                if (collection != null) {
                                    data["Value.Count"] = collection.Count;
                                } else {
                                    data["Value"] = value.ToString();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// amountLeft is the number of connections still open, as a boxed int. The icon stops when
        /// it drops below one.
        /// </summary>
        private void OnServerConnClosed(MonoBehaviour mono, object amountLeft)
        {
            if (bgLoadingIcon != null)
            {
                if ((int) amountLeft < 1)
                {
                    StopBgConnAnimation();
                }
            }
        }

        /// <summary>
        /// Runs after Hide and counts any active server connection as one.
        /// </summary>
        private void OnServerConnOpened()
        {
            OnServerConnOpened(Server.HasActiveConnections() ? 1 : 0);
        }

        private void OnServerConnOpened(MonoBehaviour mono, object amountNow)
        {
            OnServerConnOpened((int)amountNow);
        }

        private void OnServerConnOpened(int amountNow)
        {
            if (amountNow >= 1)
            {
                StartBgConnAnimation();
            }
        }

        /// <summary>
        /// The icon runs only while the overlay is inactive, and never starts a second tween while
        /// one is running.
        /// </summary>
        private void StartBgConnAnimation()
        {
            if (bgLoadingIcon != null && bgConnTweener == null && !IsLoading())
            {
                bgLoadingIcon.gameObject.SetActive(true);
                bgConnTweener = AnimationUtils.StartRotateAnimation(bgLoadingIcon.rectTransform, TIME_PER_ROTATION * 0.5f, Ease.Linear);
            }
        }

        /// <summary>
        /// Called when a task starts, so the icon does not spin behind the overlay.
        /// </summary>
        private void StopBgConnAnimation()
        {
            if (bgConnTweener != null)
            {
                bgConnTweener.Kill();
                bgConnTweener = null;
            }
            bgLoadingIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Falls back to the menu logo when the task names no image to rotate.
        /// </summary>
        private void OnLoading(MonoBehaviour source, LoadingTask task)
        {
            if (task.ToRotate == null)
            {
                task.ToRotate = Menu.GetLogo();
            }

            StartLoading(task);
        }

        /// <summary>
        /// Shows the localized "loading.saved" text.
        /// </summary>
        private void OnSavedEventReceived(MonoBehaviour mono, object savedObj)
        {
            string savedText = LanguageManager.Instance.GetTextValue("loading.saved");

            TriggerText(savedText);
        }

        /// <summary>
        /// Fades the label in over 0.75 s, then out over 0.5 s, then hides it and restores full
        /// alpha.
        /// </summary>
        private void TriggerText(string text)
        {
            progressLabel.gameObject.SetActive(true);
            progressLabel.color = progressLabel.color.WithAlpha(0);
            progressLabel.SetTextSafe(text);
            progressLabel.DOColorAlpha(1, 0.75f).SetEase(Ease.OutCubic).OnComplete(TriggerTextHide).Play();
        }

        private void TriggerTextHide()
        {
            progressLabel.DOColorAlpha(0, 0.5f).SetEase(Ease.InCirc).OnComplete(ResetProgressLabel).Play();
        }

        /// <summary>
        /// Restoring alpha lets the next percentage update in WaitForTaskComplete show at full
        /// opacity.
        /// </summary>
        private void ResetProgressLabel()
        {
            progressLabel.gameObject.SetActive(false);
            progressLabel.color = progressLabel.color.WithAlpha(1f);
        }

        /// <summary>
        /// Works on the same CanvasGroup that Awake stored in canvas.
        /// </summary>
        private void FadeIn()
        {
            GetComponent<CanvasGroup>().DOFade(1, TIME_FADE).SetEase(Ease.OutQuart);
        }

        private void FadeOutHide()
        {
            GetComponent<CanvasGroup>().DOFade(0, TIME_FADE).SetEase(Ease.OutQuart).OnComplete(() => gameObject.SetActive(false));
        }

        private void StartAnimation(Image img)
        {
            if (img != null)
            {
                animationTweener = AnimationUtils.StartRotateAnimation(img.rectTransform, TIME_PER_ROTATION, Ease.InCubic);
            }
        }

        /// <summary>
        /// Drives curTask to its end, then moves on to the next queued task or hides the overlay.
        /// </summary>
        private IEnumerator WaitForTaskComplete()
        {
            // Records whether any frame has passed. If the task finishes within a single frame,
            // one frame is still yielded before the transition.
            var hasYielded = false;

            // rotate while task isn't done
            while (curTask != null && !curTask.IsTaskComplete() && !curTask.HasTaskFailed())
            {
                SetLockingOverlay(curTask.LockScreen);

                // When no job is running, the next one starts and the loop re-checks at once
                // without yielding, so several quick jobs can start in one frame.
                if (curTask.Active == 0)
                {
                    curTask.StartNextJob();
                    continue;
                }

                // Update Progress Abstraction
                var progressFrac = GetProgress();
                if (progressLabel != null) {
                    progressLabel.gameObject.SetActive(true);
                    // The format "0." rounds to a whole percent; for example, 0.4267 gives "43%".
                    progressLabel.text = $@"{progressFrac * 100:0.}%";
                }

                // Check for timeout
                var curDur = curTask.GetCurJobDuration();
                // An overrun fails the job with DeadlineExceeded and marks a timeout. The loop
                // then ends on its next check because the task has failed.
                var curTimeout = curTask.GetCurJobTimeout() ?? TIMEOUT_DEFAULT;
                if (curDur >= curTimeout) {
                    curTask.MarkJobFailed(-1, SpanStatus.DeadlineExceeded, null);
                    curTask.MarkTimeout();
                    Debug.LogWarning($@"TaskTimeout {curTask.Id} Job={curTask.Cursor}/{curTask.Count}");
                    Logger.LogError("TaskTimeout", GetTaskTimestampsString(), LogType.Log);
                }

                hasYielded = true;
                yield return null;
            }

            // After a failure, parallel jobs may still be running. Waiting for them keeps the
            // completion callback from overlapping them.
            if (curTask.HasTaskFailed() && curTask.StillWorking())
            {
                Debug.Log("Task Failed waiting for parallel tasks to terminate.");
                while (curTask.StillWorking())
                {
                    hasYielded = true;
                    yield return null;
                }
                Debug.Log("Task Failed parallel tasks completed, moving on.");
            }

            if (curTask != null) {
                try {
                    // An exception in the callback is logged, so the queue still advances and the
                    // overlay can still hide.
                    curTask.InvokeOnComplete();
                } catch (Exception except) {
                    Debug.LogException(except);
                }
            }
            ++completedThisRun;

            // Timeouts were already logged through Logger, so only other failures are sent through
            // SendErrorToRaygun.
            if (!curTask.Timeout) {
                if (curTask.HasTaskFailed()) {
                    Debug.Log(curTask.errorStackTrace);
                    Debug.Log(curTask.IsTaskComplete());
                    this.SendErrorToRaygun(this.curTask);
                }
            }
            

            Debug.LogFormat("JobState: Task {0} Done after {1} seconds\n{2}", curTask.Id, (DateTimeOffset.UtcNow - curTask.GetJobTimestamps().First()).TotalSeconds, GetTaskTimestampsString());
            
            if (!hasYielded) {
                yield return null;
            }
            
            /// Give previous logging frame a chance to see its log, but before transition
            // OnComplete Events should be done here

            if (curTask != null) {
                curTask.EndTransition();
            }

            // Builds a JSON-like entry for the finished task and puts it in front of that task's
            // own history. The next task therefore carries a chain of every earlier task in this
            // run, newest first.
            if (queuedTasks.Count > 0)
            {
                var queueHistory = new StringBuilder();
                queueHistory.Append("{Task:\"");
                queueHistory.Append(curTask.Id);
                queueHistory.Append("\",");
                queueHistory.Append("StackTrace:");
                queueHistory.Append(JsonConvert.ToString(curTask.stackTrace));
                queueHistory.Append(",");
                if (curTask.errorStackTrace != null) {
                    queueHistory.Append("ErrorStackTrace:");
                    queueHistory.Append(JsonConvert.ToString(curTask.errorStackTrace));
                    queueHistory.Append(",");
                }
                if (curTask.Timeout) {
                    queueHistory.Append("WasTimeout:\"true\",");
                }
                queueHistory.Append("},\n");
                if (curTask.queueHistory != null) {
                    queueHistory.Append(curTask.queueHistory);
                }

                // Cleared before StartLoading so the dequeued task starts instead of being queued
                // again.
                curTask = null;
                var dequeuedTask = queuedTasks.Dequeue();
                dequeuedTask.queueHistory = queueHistory.ToString();
                StartLoading(dequeuedTask);
            }
            else
            {
                curTask = null;
                Hide(false);
                completedThisRun = 0;

                // Give it a frame to respond to the screen transition that happens
                yield return null;
            }
        }

        /// <summary>
        /// Sends a report whose message is "TaskFailed: &lt;task id&gt; - &lt;job id&gt;" or
        /// "TaskSlowSuccess: &lt;task id&gt;". The message also serves as the grouping key, so
        /// reports with the same message are grouped together.
        /// </summary>
        private void SendErrorToRaygun(LoadingTask task)
        {
            var data = new DataCollector();
            data.DontLogNextError = true;

            data.MessageBuilder.Append("Task"); 
            data.AddTag("Task", task.Id);
            data.AddTag("TaskJob", task.Cursor);

            if (task.HasTaskFailed())
            {
                data.MessageBuilder.Append("Failed");
                data.AddTag("TaskFailed");
            } else {
                data.AddTag("TaskSlow");
                data.MessageBuilder.Append("SlowSuccess");
            }
            
            data.MessageBuilder.Append(": ");
            data.MessageBuilder.Append(this.curTask.Id);
            if (task.HasTaskFailed() && this.curTask.Cursor < this.curTask.Count)
            {
                data.MessageBuilder.Append(" - ");
                data.MessageBuilder.Append(this.curTask[this.curTask.Cursor].Id);
            }

            data.GroupingKey = data.Message;
            this.DRASATORRaygun.Send(data);
        }

        /// <summary>
        /// Treats finished, current and queued tasks as equal shares. Example: with 2 finished, 1
        /// queued and the current task at 0.2, the result is (2 + 0.2) / 4 = 0.55, shown as 55%.
        /// </summary>
        private float GetProgress()
        {
            // Assuming all loading tasks are the same weight
            var expectedTasksToComplete = (float)(completedThisRun + 1 + queuedTasks.Count);
            var progressPerTask = 1f / expectedTasksToComplete;

            var progressFrac = this.curTask.GetProgress();
            return (completedThisRun + progressFrac) * progressPerTask;
        }

        /// <summary>
        /// Builds a text summary of each started job's timing, measured from the first job's start.
        /// It adds a total line once every job has started.
        /// </summary>
        private string GetTaskTimestampsString()
        {
            var timestampStr = new StringBuilder();
            var ts = curTask.GetJobTimestamps();
            var tsEnd = curTask.GetJobCompletedTimestamps();

            timestampStr.Append(curTask.Id);
            timestampStr.Append(": Jobs=");
            timestampStr.Append(curTask.Count);
            timestampStr.Append(" curIndex=");
            timestampStr.Append(curTask.Cursor);
            timestampStr.Append("\n");

            for (int i = 0; i < curTask.Cursor; ++i) {
                timestampStr.AppendFormat("{0} {1}: ", i, curTask[i].Id);
                if (i< ts.Count) {
                    if (!tsEnd[i].HasValue) {
                        timestampStr.AppendFormat("Started after {0:0.} ms. Still running {1:0.} ms\n",
                            (ts[i] - ts[0]).TotalMilliseconds, (DateTimeOffset.UtcNow - ts[i]).TotalMilliseconds);
                    } else {
                        timestampStr.AppendFormat("Started after {0:0.} ms. Completed after {1:0.} ms\n",
                            (ts[i] - ts[0]).TotalMilliseconds, (tsEnd[i].Value - ts[i]).TotalMilliseconds);
                    }
                } else {
                    timestampStr.AppendFormat("Still not started");
                }
            }

            // The total runs from the first job's start to the last job's completion.
            if (curTask.Cursor == curTask.Count) {
                if (curTask.Timeout) {
                    timestampStr.AppendFormat("{0} Timeout: Total Time {1:0.} ms. Finished {2:0.} ms ago\n",
                        curTask.Count,
                        (tsEnd[curTask.Count-1].Value - ts[0]).TotalMilliseconds,
                        (DateTimeOffset.UtcNow - tsEnd[curTask.Count-1].Value).TotalMilliseconds);
                } else {
                    timestampStr.AppendFormat("{0} OnComplete: Total Time {1:0.} ms. Completed {2:0.} ms ago\n",
                        curTask.Count,
                        (tsEnd[curTask.Count-1].Value - ts[0]).TotalMilliseconds,
                        (DateTimeOffset.UtcNow - tsEnd[curTask.Count-1].Value).TotalMilliseconds);
                }

            }

            return timestampStr.ToString();
        }

        /// <summary>
        /// Records the same timings as dictionary entries under index and job-id prefixes, and
        /// stores each request guid both as a field and as a tag.
        /// </summary>
        private void AddTaskTimestampsDictionary(DataCollector data)
        {
            var ts = curTask.GetJobTimestamps();
            var tsEnd = curTask.GetJobCompletedTimestamps();
            for (int i = 0; i < curTask.Cursor; ++i) {
                using (var prefixIndex = data.Prefix(i))
                using (var prefixJobName = data.Prefix(curTask[i].Id)) {
                    if (i < ts.Count) {
                        data["Started"] = String.Format("{0:0.}ms", (ts[i] - ts[0]).TotalMilliseconds);
                        data["Timestamp"] = ts[i].ToString(UnityDebug.TIME_FORMAT);
                        data["Uri"] = curTask.GetCleanedUri(i);
                        if (!tsEnd[i].HasValue) {
                            data["Time"] = String.Format("{0:0.}ms", (DateTimeOffset.UtcNow - ts[i]).TotalMilliseconds);
                            data["Status"] = "InProgress";
                        } else {
                            data["Time"] = String.Format("{0:0.}ms", (tsEnd[i].Value - ts[i]).TotalMilliseconds);
                            data["Status"] = "Completed";
                        }
                        data[Auth2HttpConnection.REQUEST_GUID_HEADER_KEY] = this.curTask.GetRequestGuid(i);
                        data.AddTag(Auth2HttpConnection.REQUEST_GUID_HEADER_KEY, this.curTask.GetRequestGuid(i));
                    } else {
                        data["Status"] = "Pending";
                    }
                }
            }
            // Once every job has started, adds an OnComplete entry timed from the last job's
            // start.
            if (curTask.Cursor >= curTask.Count) {
                using (var prefixIndex = data.Prefix(curTask.Count))
                using (var prefixJobName = data.Prefix("OnComplete")) {
                    data["Started"] = String.Format("{0:0.}ms", (ts[ts.Count - 1] - ts[0]).TotalMilliseconds);
                    data["Time"] = String.Format("{0:0.}ms", (DateTimeOffset.UtcNow - ts[ts.Count - 1]).TotalMilliseconds);
                }
            }
        }
    }
}

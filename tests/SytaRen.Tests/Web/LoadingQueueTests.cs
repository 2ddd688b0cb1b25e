/*
 * Tests how GuiLoading runs LoadingTask jobs on the stepped EngineLoop. It covers jobs in
 * sequence, parallel jobs that start with the job before them, conditional jobs, queued tasks,
 * failures, exceptions, timeouts and cleaned URIs. Jobs call ReplyLater, which records
 * "name@frame" in started and schedules the job's mark call a few frames later as a coroutine.
 * Step advances frames, after which the tests check start frames, the completion callback and the
 * task status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SytaRen;
using SytaRen.Loading;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Web
{
    /// <summary>
    /// LoadingTask's job queue as GuiLoading runs it on the stepped frame loop. The jobs stand in for
    /// server requests whose replies arrive some frames later.
    /// </summary>
    [Collection("EngineLoop")]
    public class LoadingQueueTests : IDisposable
    {
        private readonly GuiLoading loading;
        private readonly DRASATORRaygun raygun;
        /// <summary>
        /// Collects what LoadingTask and GuiLoading report, for the failure tests to inspect.
        /// </summary>
        private readonly RecordingLogger logger = new RecordingLogger();
        private readonly MonoBehaviour replies;
        /// <summary>
        /// Job starts in order, as "name@frame" or a bare name.
        /// </summary>
        private readonly List<string> started = new List<string>();

        public LoadingQueueTests()
        {
            EngineLoop.Reset();
            raygun = new GameObject("Raygun").AddComponent<DRASATORRaygun>();
            var events = new GameObject("EventManager").AddComponent<EventManager>();
            // A second EventManager used only to host the delayed reply coroutines.
            replies = new GameObject("Replies").AddComponent<EventManager>();

            var overlay = new GameObject("GuiLoading");
            // The object stays inactive until every dependency and private field is set, since
            // Unity defers a component's start-up while its object is inactive.
            overlay.SetActive(false);
            overlay.AddComponent<CanvasGroup>();
            overlay.AddComponent<Image>();
            loading = overlay.AddComponent<GuiLoading>();
            loading.EventManager = events;
            loading.DRASATORRaygun = raygun;
            loading.Logger = logger;
            // Every IServerAPI member answers with its type's default.
            loading.Server = DispatchProxy.Create<IServerAPI, IdleServer>();
            Fields.Set(loading, "progressLabel", new GameObject("Progress").AddComponent<TextMeshProUGUI>());
            Fields.Set(loading, "bgLoadingIcon", new GameObject("Spinner").AddComponent<Image>());
            overlay.SetActive(true);
        }

        public void Dispose()
        {
            // Resetting the loop keeps this test's objects and pending coroutines out of the next
            // test.
            EngineLoop.Reset();
        }

        [Fact]
        public void ParallelJobStartsWithItsLeaderAndTheNextJobWaitsForBoth()
        {
            bool? success = null;
            // Trace: Users starts at frame 0 and replies 2 frames later. Settings, a parallel job,
            // starts with it at frame 0 and sets "settings" 5 frames later. Apply waits for both
            // and starts at frame 5. "missing" is never set, so Skipped never runs.
            var task = NewTask("Load")
                .AddJob("Users", t => ReplyLater(t, 2, () => t.MarkJobSuccess()))
                .AddParallelJob("Settings", (t, idx) => ReplyLater(t, 5, () => t.MarkJobComplete("settings", "on", true, idx)))
                .AddConditionalJob("Apply", "settings", t => { started.Add("Apply@" + EngineLoop.Frame); t.MarkJobSuccess(); })
                .AddConditionalJob("Skipped", "missing", t => started.Add("Skipped"))
                .SetOnComplete((carry, ok) => success = ok);

            loading.StartLoading(task);
            Assert.Equal(new[] { "Users@0", "Settings@0" }, started);

            Step(4);
            Assert.Null(success);
            Assert.Equal(2, started.Count);

            Step(6);
            Assert.Equal(new[] { "Users@0", "Settings@0", "Apply@5" }, started);
            Assert.True(success);
            Assert.Equal("Complete", task.GetStatus());
            Assert.False(loading.IsLoading());
        }

        [Fact]
        public void TaskStartedWhileAnotherRunsIsQueuedUntilItEnds()
        {
            var order = new List<string>();
            var first = NewTask("First").AddJob("A", t => ReplyLater(t, 3, () => t.MarkJobSuccess())).SetOnComplete((c, ok) => order.Add("First"));
            var second = NewTask("Second").AddJob("B", t => ReplyLater(t, 1, () => t.MarkJobSuccess())).SetOnComplete((c, ok) => order.Add("Second"));

            // The second task waits, and B starts at frame 3, once A's reply completes First.
            loading.StartLoading(first);
            loading.StartLoading(second);
            Assert.Equal(new[] { "A@0" }, started);

            Step(10);
            Assert.Equal(new[] { "First", "Second" }, order);
            Assert.Equal(new[] { "A@0", "B@3" }, started);
        }

        [Fact]
        public void FailedJobStopsTheQueueAndReportsFailure()
        {
            bool? success = null;
            // Upload fails at frame 2, so the job after it never records a start.
            var task = NewTask("Save")
                .AddJob("Upload", t => ReplyLater(t, 2, () => t.MarkJobFailed()))
                .AddJob("After", t => { started.Add("After"); return null; })
                .SetOnComplete((carry, ok) => success = ok);

            loading.StartLoading(task);
            Step(6);

            Assert.False(success);
            Assert.DoesNotContain("After", started);
            Assert.Equal("Failed", task.GetStatus());
        }

        [Fact]
        public void ThrowingJobFailsTheTaskAndIsLogged()
        {
            bool? success = null;
            var task = NewTask("Broken")
                .AddJob("Throws", (Action<LoadingTask>)(t => throw new InvalidOperationException("no reply")))
                .SetOnComplete((carry, ok) => success = ok);

            loading.StartLoading(task);
            Step(3);

            Assert.False(success);
            // Exactly one exception reaches the logger, and it is the one thrown.
            Assert.IsType<InvalidOperationException>(Assert.Single(logger.Exceptions));
        }

        [Fact]
        public void ThrowingParallelJobFailsTheTaskBehindALeaderDoneAtOnce()
        {
            bool? success = null;
            var task = NewTask("Load")
                .AddJob("Users", t => t.MarkJobSuccess())
                .AddParallelJob("Settings", (t, idx) => throw new InvalidOperationException("no reply"))
                .SetOnComplete((carry, ok) => success = ok);

            loading.StartLoading(task);
            Step(3);

            Assert.False(success);
            Assert.False(loading.IsLoading());
        }

        [Fact]
        public void TaskNotStartedYetIsNotStillWorking()
        {
            // Before StartLoading, the task does not count as working.
            Assert.False(NewTask("Idle").AddJob("Users", t => { }).StillWorking());
        }

        [Fact]
        public void JobPastItsTimeoutFailsTheTaskAsTimeout()
        {
            bool? success = null;
            var task = NewTask("Slow")
                .AddJob("NeverAnswers", t => { started.Add("NeverAnswers"); }, 0.05f)
                .SetOnComplete((carry, ok) => success = ok);

            loading.StartLoading(task);
            Step(2);
            Assert.Null(success);

            Thread.Sleep(80);
            Step(3);

            Assert.False(success);
            Assert.True(task.Timeout);
            Assert.Equal("Timeout", task.GetStatus());
            // A timeout logs one error, named TaskTimeout.
            Assert.Equal("TaskTimeout", Assert.Single(logger.Errors));
        }

        [Fact]
        public void ReportedUriKeepsParameterNamesOnly()
        {
            var task = NewTask("Uris")
                .AddJob("Query", t => new HttpRequest(new UnityWebRequest("https://api.example/api/v1/user?id=3&tree=x")))
                .AddParallelJob("Plain", (t, idx) => new HttpRequest(new UnityWebRequest("https://api.example/api/v1/highlighting")));

            // Called straight on the task, without GuiLoading: the first job starts together with
            // the parallel job after it, at indexes 0 and 1.
            task.StartNextJob();

            Assert.Equal("https://api.example/api/v1/user?id=&tree=", task.GetCleanedUri(0));
            Assert.Equal("https://api.example/api/v1/highlighting", task.GetCleanedUri(1));
        }

        private LoadingTask NewTask(string id)
        {
            // Every task reports to the shared recording logger and the raygun instance.
            return new LoadingTask(id) { Logger = logger, DRASATORRaygun = raygun };
        }

        /// <summary>
        /// Records the job's start frame and runs the reply the given number of frames later.
        /// </summary>
        private HttpRequest ReplyLater(LoadingTask task, int frames, Action reply)
        {
            started.Add(CurrentJobName(task) + "@" + EngineLoop.Frame);
            replies.StartCoroutine(AfterFrames(frames, reply));
            // No real request is sent, so the job returns null.
            return null;
        }

        /// <summary>
        /// A job runs right after its start is recorded, so the last recorded start is its own.
        /// </summary>
        private static string CurrentJobName(LoadingTask task)
        {
            // With Users and Settings both started, the count is 2, so index 1 names Settings.
            return task[task.GetJobTimestamps().Count - 1].Id;
        }

        private static IEnumerator AfterFrames(int frames, Action reply)
        {
            // Each yield waits one frame, so the reply runs the given number of frames after the
            // start.
            for (var i = 0; i < frames; i++)
            {
                yield return null;
            }
            reply();
        }

        private static void Step(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                EngineLoop.Step();
            }
        }

        /// <summary>
        /// Keeps only the exceptions and the error names.
        /// </summary>
        private class RecordingLogger : IErrorLogger
        {
            public List<Exception> Exceptions { get; } = new List<Exception>();
            public List<string> Errors { get; } = new List<string>();

            public void LogException(Exception e)
            {
                Exceptions.Add(e);
            }

            public void LogError(string name, string description, LogType logType = LogType.Exception, bool bypassSpamFilter = false, bool nonCritical = false)
            {
                Errors.Add(name);
            }
        }

        /// <summary>
        /// A server with no connections open: every member answers its type's default.
        /// </summary>
        public class IdleServer : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                var type = targetMethod.ReturnType;
                // Value types get a new default instance (bool gives false), while void and
                // reference types get null.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}

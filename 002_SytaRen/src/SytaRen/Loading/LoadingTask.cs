/*
 * Runs an ordered list of jobs in sequence and traces each one as a Sentry span under one
 * transaction per task. Jobs are queued through the AddJob variants. StartNextJob then runs the
 * job at the cursor, plus any parallel jobs directly after it. Jobs report back through the
 * MarkJob methods, and a success on the cursor job starts the next one. Start and completion times
 * sit in two lists aligned by job position, and the cursor only moves past jobs whose completion
 * time is set. Jobs share values through the carry, which onComplete receives together with the
 * overall success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using Sentry;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Loading
{
    public class LoadingTask
    {
        /// <summary>
        /// Zenject factory whose string argument becomes the task Id passed to the constructor.
        /// </summary>
        public class Factory : PlaceholderFactory<string, LoadingTask> { }

        public class Job
        {
            /// <summary>
            /// Set by StartNextJob when the job starts; it is null until then, and MarkJobSuccess
            /// and MarkJobFailed finish it.
            /// </summary>
            public ISpan Span { get; internal set; }
            public string Id { get; set; }
            public float? Timeout { get; set; }
            public bool Parallel { get; set; }
            public bool LockScreen { get; set; }
            public Func<LoadingTask, HttpRequest> Run { get; set; }
            /// <summary>
            /// Used only for jobs with Parallel set; the int argument is the job's own position,
            /// which is the idx to pass back to the MarkJob methods.
            /// </summary>
            public Func<LoadingTask, int, HttpRequest> RunParallel { get; set; }
        }

        [Inject]
        public IServerAPI Server { get; set; }
        [Inject]
        public IErrorLogger Logger { private get; set; }
        [Inject]
        public DRASATORRaygun DRASATORRaygun { get; set; }

        //stack trace for if/when the exception is thrown
        public string stackTrace { get; set; }
        /// <summary>
        /// Prefers SpanOverride, which is set only while a job's Run or RunParallel call is in
        /// progress, so a parallel job asking for its span gets its own rather than the cursor
        /// job's.
        /// </summary>
        public ISpan GetSpan()
        {
            if (SpanOverride != null)
            {
                return SpanOverride;
            }
            if (index >= 0 && index < jobs.Count)
            {
                return jobs[index].Span;
            }
            return null;
        }

        //stack trace for when the job failed, regardless of if an exception is thrown
        public string errorStackTrace { get; set; }

        public string queueHistory { get; set; }

        private Action<LoadingCarry, bool> onComplete = null;

        /// <summary>
        /// Holds one entry per started job, appended in start order, so positions match job
        /// positions.
        /// </summary>
        private List<DateTimeOffset> jobsStarted = new List<DateTimeOffset>();

        /// <summary>
        /// Aligned with jobsStarted; null means the job at that position has started but not yet
        /// completed.
        /// </summary>
        private List<DateTimeOffset?> jobsCompleted = new List<DateTimeOffset?>();
        /// <summary>
        /// The HttpRequest returned by the most recently started job, read by GetProgress; it is
        /// null for jobs whose Run returns null.
        /// </summary>
        private HttpRequest curReporter = null;

        public long Number { get; set; }
        public int Count { get { return jobs.Count; } }
        public int Cursor { get { return index; } }
        /// <summary>
        /// Number of started jobs at or after the cursor; for example, with the cursor at 0 and one
        /// parallel job started beside it, this is 2.
        /// </summary>
        public int Active
        {
            get
            {
                return jobsStarted.Count - index;
            }
        }
        public string Id { get; private set; }
        public bool IsFaded { get; set; }
        public Image ToRotate { get; set; }
        public bool LockScreen { get; private set; }

        private bool hasFailed;
        private List<Job> jobs;
        private List<Uri> uris;
        private List<string> requests;
        /// <summary>
        /// The cursor: -1 before the first StartNextJob, then the position of the oldest job not
        /// yet known to be completed.
        /// </summary>
        private int index;
        private ISpan SpanOverride;
        LoadingCarry carry;
        public LoadingTask(string id)
        {
            hasFailed = false;
            index = -1;
            jobs = new List<Job>();
            carry = new LoadingCarry();
            requests = new List<string>();
            uris = new List<Uri>();
            Timeout = false;
            Id = id;
        }

        /// <summary>
        /// Returns null rather than throwing for an out-of-range position.
        /// </summary>
        public Job this[int index]
        {
            get
            {
                if (index >= 0 && index < jobs.Count)
                {
                    return jobs[index];
                }
                return null;
            }
        }

        public LoadingTask AddJob(Job job)
        {
            jobs.Add(job);
            return this;
        }

        //very similar to the above, but in this case we have a task that is can just be ran on completion of the previous task and does not require a progress talk
        //to push to server.
        public LoadingTask AddJob(string id, Action<LoadingTask> job, float? timeout = null, bool lockScreen = true)
        {
            // Wraps the action so Run returns null, which leaves progress for this job at zero and
            // records an empty request id and the fallback Uri.
            return AddJob(new Job
            {
                Id = id,
                Run = x =>
                {
                    job(x);
                    return null;
                },
                Timeout = timeout,
                LockScreen = lockScreen
            });
        }

        public LoadingTask AddJob(string id, Func<LoadingTask, HttpRequest> job, float? timeout = null, bool lockScreen = true)
        {
            return AddJob(new Job
            {
                Id = id,
                Run = x => job(x),
                Timeout = timeout,
                LockScreen = lockScreen
            });
        }

        /// <summary>
        /// A call with only an id and a Func resolves to this overload, so Timeout stays null and
        /// the screen is locked.
        /// </summary>
        public LoadingTask AddJob(string id, Func<LoadingTask, HttpRequest> job)
        {
            jobs.Add(new Job
            {
                Id = id,
                Run = job,
                LockScreen = true
            });
            return this;
        }

        //Sometimes we need to send two jobs, one right behind the other, and we cant have one wait on the completion of the other,
        //so we want to mark them as parallel, this allows for this to happen.
        public LoadingTask AddParallelJob(string id, Func<LoadingTask, int, HttpRequest> job, bool lockScreen = true)
        {
            // Run is left null; StartNextJob starts this job through RunParallel immediately after
            // the job before it, without waiting for that job to complete.
            jobs.Add(new Job
            {
                Id = id,
                Parallel = true,
                RunParallel = job,
                LockScreen = lockScreen
            });
            return this;
        }

        //Adds a job that is ran if and only if the predicate evaluates to true. Otherwise a completed job is added. 
        public LoadingTask AddConditionalJob(string id, Predicate<LoadingTask> predicate, Action<LoadingTask> job)
        {
            return AddConditionalJob(id, predicate, x =>
            {
                job(x);
                return null;
            });
        }

        //If the loadingTask has in its carry a value with it, then we want to continue with the task otherwise we want to skip.
        public LoadingTask AddConditionalJob(string id, string requiredCarry, Action<LoadingTask> job)
        {
            return AddConditionalJob(id, requiredCarry, x =>
            {
                job(x);
                return null;
            });
        }

        public LoadingTask AddConditionalJob(string id, Predicate<LoadingTask> predicate, Func<LoadingTask, HttpRequest> job)
        {
            // Both branches that skip the job mark it successful from inside Run and return a
            // fresh HttpRequest instead of null.
            AddJob(id, x =>
            {
                if (predicate(x))
                {
                    if (job != null)
                    {
                        return job(x);
                    }
                    x.MarkJobSuccess(); //is there a job to be done? if not then mark it as successful and contine onwards
                }
                else
                {
                    x.MarkJobSuccess();
                }
                return new HttpRequest();
            });
            return this;
        }

        //If the loadingTask has in its carry a value with it, then we want to continue with the task otherwise we want to skip.
        public LoadingTask AddConditionalJob(string id, string requiredCarry,
            Func<LoadingTask, HttpRequest> progressJob)
        {
            // The job runs only when the carry already has the key at the time the job starts, so
            // an earlier job must have stored it, for example through MarkJobSuccess(key, value).
            return AddConditionalJob(id, x => x.GetCarry().ContainsKey(requiredCarry), progressJob);
        }


        public LoadingTask SetOnComplete(Action<LoadingCarry, bool> onComplete)
        {
            this.onComplete = onComplete;
            return this;
        }

        //return the carry, a free form store of values shared between jobs.
        public LoadingCarry GetCarry()
        {
            return carry;
        }

        #region TaskJob control Functions
        //mark the current or a particular job as complete successfully
        public void MarkJobSuccess(int idx = -1)
        {
            // -1 means the job at the cursor; the target job must already be started, because
            // jobsCompleted only has entries for started jobs.
            if (idx == -1)
            {
                idx = index;
            }
            Debug.Log($"JobState: MarkJobSuccess Id: {jobs[idx].Id}, idx: {idx}, index: {index}");
            jobsCompleted[idx] = DateTimeOffset.UtcNow;
            jobs[idx].Span.Finish();
            UpdateLockScreen();
            // Only completing the cursor job moves the task on; a parallel job that finishes first
            // is recorded, and the task advances past it later, once the cursor job completes.
            if (idx == index)
            { 
                StartNextJob();
            }
        }

        //mark the current or a particular job as complete successfully, and put the result in the carry
        public void MarkJobSuccess<T>(string key, T t, int idx = -1)
        {
            Debug.Log($"MarkJobSuccess key: {key}, idx: {idx}");
            MarkJobComplete(key, t, true, idx);
        }

        //mark the current or a particular job as complete successfully or not
        public void MarkJobComplete(bool isSuccess = true, int idx = -1)
        {
            Debug.Log($"MarkJobComplete2 idx: {idx}, isSuccess: {isSuccess}");
            // A failure is recorded with UnknownError and, unlike a success, does not start the
            // next job.
            if (isSuccess)
            {
                MarkJobSuccess(idx);
            }
            else
            {
                MarkJobFailed(idx, SpanStatus.UnknownError);
            }
        }

        //mark the current or a particular job as complete successfully or not, and put the result in the carry
        public void MarkJobComplete<T>(string key, T t, bool isSuccess, int idx = -1)
        {
            Debug.Log($"MarkJobComplete key: {key}, idx: {idx}, isSuccess: {isSuccess}");
            carry.SetValue(key, t);
            MarkJobComplete(isSuccess, idx);
        }

        //mark the current or a particular job as complete based on the HTTP response
        public void MarkJobComplete(System.Net.HttpStatusCode http, int idx = -1)
        {
            // Only 200 OK counts as success, so any other code, even another 2xx such as 204,
            // fails the job.
            MarkJobComplete(http == System.Net.HttpStatusCode.OK, idx);
        }
        public void MarkJobComplete<T>(string key, T t, System.Net.HttpStatusCode http, int idx = -1)
        {
            carry.SetValue(key, t);
            MarkJobComplete(http, idx);
        }

        /// <summary>
        /// Marks the job failed and sets hasFailed, which GetStatus and onComplete then report;
        /// nothing here starts another job.
        /// </summary>
        public void MarkJobFailed(int idx = -1, SpanStatus status = SpanStatus.UnknownError, Exception jobException = null)
        {
            errorStackTrace = this.DRASATORRaygun.ObtainStackTrace(true);
            if (idx == -1)
            {
                idx = index;
            }
            // An idx outside the started jobs is only logged, leaving hasFailed and all spans
            // unchanged.
            if (idx < 0 || idx >= jobsCompleted.Count)
            {
                UnityEngine.Debug.Log("Out of bounds.");
            }
            else
            {
                jobsCompleted[idx] = DateTimeOffset.UtcNow;
                if (jobException != null)
                {
                    jobs[idx].Span.Finish(jobException, status);
                } 
                else
                {
                    jobs[idx].Span.Finish(status);
                }
                hasFailed = true;
                UpdateLockScreen();
            }
        }
        #endregion

        public bool Timeout { get; private set; }
        public void StartNextJob()
        {
            // One Sentry transaction is created on the first call and reused for every job's child
            // span.
            if (currentTransaction == null)
            {
                currentTransaction = SentrySdk.StartTransaction("Task: " + Id, "Task: " + Id);
            }
            // Guards against re-entry: a MarkJobSuccess made synchronously inside a job's Run
            // calls back into StartNextJob, and that nested call returns here without starting
            // anything.
            if (_alreadyStartingJob)
            {
                return;
            }
            _alreadyStartingJob = true;
            try
            
            {
                // IsTaskComplete also moves the cursor past completed jobs, so the checks below
                // see the updated index.
                if (IsTaskComplete())
                {
                    return;
                }
                // The cursor is on a started job that has not completed, so the task is still
                // waiting for that job.
                if (index >= 0 && index < jobsStarted.Count)
                {
                    return;
                }
                // The next job to start is always the first one not yet started, because
                // jobsStarted grows by one per started job.
                index = jobsStarted.Count;

                jobsStarted.Add(DateTimeOffset.UtcNow);
                jobsCompleted.Add(null);

                var curJob = jobs[index];
                // Tracks the most recently started job so the catch block fails the job whose Run
                // threw.
                var runningIdx = index;

                using(var stackTraceMarker = DRASATORRaygun.SetStackTraceInfo("StartNextJob()", "StartNextJob()->" + curJob.Id))
                {
                    try
                    {
                        Debug.Log($"JobState: StartNextJob ->{curJob.Id}, LockScreen: {curJob.LockScreen}");
                        curJob.Span = currentTransaction.StartChild("Job[" + index + "] " + curJob.Id);
                        var lockScreen = curJob.LockScreen;
                        SpanOverride = curJob.Span;
                        curReporter = curJob.Run(this);
                        // The override is cleared right after Run returns, so it does not apply to
                        // code that later runs asynchronously for this job.
                        SpanOverride = null;
                        // One request id and one Uri are appended per started job; an empty string
                        // and a fixed fallback Uri stand in when the job returned no request.
                        requests.Add(curReporter?.Web?.GetRequestHeader(Auth2HttpConnection.REQUEST_GUID_HEADER_KEY) ?? "");
                        uris.Add(curReporter?.Web?.uri ?? new Uri("http://tasks.example/no_url"));
                        var next = index + 1;
                        // Starts every Parallel job that follows, stopping at the first
                        // non-parallel one. For jobs A, B (parallel), C, the first call starts A
                        // and B, and C starts only after both have completed.
                        while (next < jobs.Count && jobs[next].Parallel)
                        {
                            var jobNext = jobs[next];
                            Debug.Log($"JobState: StartNextJob ->Parallel: {jobNext.Id}, LockScreen: {jobNext.LockScreen}");
                            jobsStarted.Add(DateTimeOffset.UtcNow);
                            jobsCompleted.Add(null);
                            jobNext.Span = currentTransaction.StartChild("Job[" + next + "] " + jobNext.Id);
                            runningIdx = next;
                            SpanOverride = jobNext.Span;
                            curReporter = jobNext.RunParallel(this, next);
                            SpanOverride = null;
                            requests.Add(curReporter?.Web?.GetRequestHeader(Auth2HttpConnection.REQUEST_GUID_HEADER_KEY) ?? "");
                            uris.Add(curReporter?.Web?.uri ?? new Uri("http://tasks.example/no_url"));
                            next++;
                            // The screen is locked if the cursor job or any parallel job started
                            // with it asks for a lock.
                            if (!lockScreen && jobNext.LockScreen)
                            {
                                lockScreen = jobNext.LockScreen;
                            }
                        }
                        Debug.Log($"JobState: StartNextJob LockScreen: {lockScreen}");
                        LockScreen = lockScreen;
#pragma warning disable 168
                    }
                    catch (Exception exception)
                    {
                        // Marks only the job that threw; parallel jobs already started keep
                        // running.
                        MarkJobFailed(runningIdx);

                        Logger.LogException(exception);
                    }
                }
#pragma warning restore 168
            }
            finally
            {
                _alreadyStartingJob = false;
            }
        }

        private void UpdateLockScreen()
        {
            // Positions of all jobs with a completion time; the next line keeps every other job,
            // whether running or not yet started.
            var completedJobIndexes = jobsCompleted.Select((i, idx) => new { i, idx }).Where(i => i.i != null).Select(i => i.idx).ToList();
            var stillComingJobs = jobs.Select((job, idx) => new { job, idx }).Where(i => !completedJobIndexes.Contains(i.idx)).ToList();
            // If any remaining job locks the screen, LockScreen is true; for example, three jobs
            // with only the completed one locking leave it false. When no jobs remain, the last
            // value stands.
            if (stillComingJobs.Count > 0)
            {
                LockScreen = stillComingJobs.Any(i => i.job.LockScreen);
                Debug.Log($"JobState: UpdateLockScreen: {this.LockScreen}");
            }
            else
            {
                Debug.Log($"JobState: UpdateLockScreen: Leave same {this.LockScreen}");
            }
        }

        public bool IsTaskComplete()
        {
            // Not started yet; complete only after StartNextJob has set the cursor.
            if (index == -1)
            {
                return false;
            }
            if (index >= jobs.Count)
            {
                return true;
            }
            // Moves the cursor forward over consecutive completed jobs. With jobs 0 and 1
            // completed and job 2 unstarted, the cursor stops at 2, and the task is complete only
            // if there are exactly two jobs.
            while (index < jobsCompleted.Count && jobsCompleted[index] != null)
            {
                index++;
            }
            return index >= jobs.Count;
        }

        public bool HasTaskFailed()
        {
            return hasFailed;
        }

        ITransactionTracer currentTransaction;
        bool _alreadyStartingJob;

        //invoke the onComplete handler
        public void InvokeOnComplete()
        {
            if (onComplete != null)
            {
                onComplete(carry, !HasTaskFailed());
            }
        }

        public float GetProgress()
        {
            // Each job is an equal share of 1. With 4 jobs, the cursor at 1 and the current
            // request at 0.5, progress is 0.25 + 0.25 × 0.5 = 0.375.
            float progressPerJob = 1 / ((float)(Count));
            float jobStart = (((float)(Cursor)) * progressPerJob);
            float jobProgress = curReporter == null ? 0 : curReporter.Status;
            // Clamps the negative value that the cursor at -1 would give before the first job
            // starts.
            return Math.Max(0, jobStart + (progressPerJob * jobProgress));
        }

        public double GetCurJobDuration()
        {
            if (jobsStarted.IsEmpty() || (index == -1)) { return 0; }
            // Once the cursor has passed every started job, the duration is measured from the
            // first job's start.
            if (index >= jobsStarted.Count) { return (DateTimeOffset.UtcNow - jobsStarted[0]).TotalSeconds; }
            return (DateTimeOffset.UtcNow - jobsStarted[index]).TotalSeconds;
        }
        public float? GetCurJobTimeout()
        {
            if (Cursor >= 0 && Cursor < Count)
            {
                // Null both when the job has no timeout and when the cursor is outside the job
                // list.
                return this[index].Timeout;
            }
            return null;
        }

        public List<DateTimeOffset> GetJobTimestamps()
        {
            // Returns the live list, not a copy, so callers see later additions.
            return jobsStarted;
        }

        public List<DateTimeOffset?> GetJobCompletedTimestamps()
        {
            return jobsCompleted;
        }

        public string GetCleanedUri(int i)
        {
            // i is the position of a started job, as recorded when its Run returned; an unrecorded
            // position gives an empty string.
            if (uris.Count <= i) { return ""; }
            string url = uris[i].ToString();
            var startingIndx = url.IndexOf('?');
            if (startingIndx == -1)
            {
                return url;
            }

            var strBuilder = new System.Text.StringBuilder();
            strBuilder.Append(url.Substring(0, startingIndx));
            var nextIndx = url.IndexOf('=', startingIndx);
            while (nextIndx > 0)
            {
                strBuilder.Append(url.Substring(startingIndx, nextIndx - startingIndx + 1));
                startingIndx = url.IndexOf('&', nextIndx);
                if (startingIndx == -1)
                {
                    break;
                }
                nextIndx = url.IndexOf('=', startingIndx);
            }
            return strBuilder.ToString();
        }

        public string GetRequestGuid(int i)
        {
            // Empty entries, recorded for jobs without a request, are returned as null like
            // out-of-range positions.
            if (requests.Count > i && !string.IsNullOrEmpty(requests[i]))
            {
                return requests[i];
            }
            return null;
        }

        public string GetStatus()
        {
            // The order gives precedence: a timeout outweighs a failure, and a failure outweighs
            // completion.
            if (Timeout)
            {
                return "Timeout";
            }
            else if (hasFailed)
            {
                return "Failed";
            }
            else if (IsTaskComplete())
            {
                // IsTaskComplete can move the cursor here as a side effect.
                return "Complete";
            }
            else if (index < 0)
            {
                return "Not Started";
            }
            return "Running";
        }

        public void MarkTimeout()
        {
            Timeout = true;
        }

        /// <summary>
        /// Moves the cursor past completed started jobs and returns true at the first started job
        /// still pending; jobs not yet started do not count.
        /// </summary>
        public bool StillWorking()
        {
            while (index >= 0 && index < jobsStarted.Count)
            {
                if (jobsCompleted[index] == null)
                {
                    return true;
                }
                index++;
            }

            return false;
        }

        public void EndTransition()
        {
            // currentTransaction exists only after the first StartNextJob, so this must not be
            // called before then.
            currentTransaction.Finish();
        }
    }
}

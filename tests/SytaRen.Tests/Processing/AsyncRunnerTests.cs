/*
 * Tests the asynchronous runners and the main-loop runner by stepping the engine's frame loop from
 * the test thread. ThreadRunner and TaskRunner must run work on another thread and deliver the
 * result on the stepping thread. CoroutineRunner must pass a thrown exception to its error
 * callback instead of the result callback. UnityRunner must run work queued from another thread,
 * run delayed work once its time has passed, and go on with a frame's other actions when one of
 * them throws or removes itself. Each test resets EngineLoop before it creates its components.
 */
using System;
using System.Threading;
using Extensions.Threading;
using SytaRen.Unity;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Processing
{
    /// <summary>
    /// The runners hand results back through coroutines, so the test steps the engine's frame loop
    /// as the main thread.
    /// </summary>
    [Collection("EngineLoop")]
    public class AsyncRunnerTests
    {
        public class RunnerHost : MonoBehaviour
        {
        }

        private static MonoBehaviour MakeHost()
        {
            EngineLoop.Reset();
            return new GameObject("host").AddComponent<RunnerHost>();
        }

        /// <summary>
        /// Steps at most 2500 frames and sleeps 2 ms after each, which gives worker threads time to
        /// finish. When the limit is reached it returns without an error, so the asserts that
        /// follow are what fail.
        /// </summary>
        private static void StepUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 2500 && !done(); frame++)
            {
                EngineLoop.Step();
                Thread.Sleep(2);
            }
        }

        [Theory]
        [InlineData(typeof(ThreadRunner))]
        [InlineData(typeof(TaskRunner))]
        public void WorkRunsOffTheMainThreadAndTheResultComesBackOnIt(Type runnerType)
        {
            var runner = (IAsyncRunner)Activator.CreateInstance(runnerType);
            var mono = MakeHost();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            // -1 marks a value that the callbacks never set.
            int workThread = -1, callbackThread = -1, callbackFrame = -1;
            string result = null;

            runner.RunAsync(mono, (int x) => { workThread = Thread.CurrentThread.ManagedThreadId; return "got " + x; }, 21,
                r => { result = r; callbackThread = Thread.CurrentThread.ManagedThreadId; callbackFrame = EngineLoop.Frame; });
            // The result must not arrive during RunAsync itself, only in a later stepped frame.
            Assert.Null(result);
            StepUntil(() => result != null);

            Assert.Equal("got 21", result);
            Assert.NotEqual(mainThread, workThread);
            Assert.Equal(mainThread, callbackThread);
            // The callback must have run inside a stepped frame, not during the call to RunAsync.
            Assert.True(callbackFrame >= 1);
        }

        [Fact]
        public void CoroutineRunnerReportsAFailureAndSkipsTheCallback()
        {
            var mono = MakeHost();
            Exception handled = null;
            bool called = false;

            new CoroutineRunner().RunAsync<int>(mono, () => throw new InvalidOperationException("no"), r => called = true, e => handled = e);
            StepUntil(() => handled != null);
            // One more frame lets a late result callback show up before called is checked.
            EngineLoop.Step();

            Assert.IsType<InvalidOperationException>(handled);
            Assert.False(called);
        }

        [Fact]
        public void UnityRunnerRunsQueuedWorkOnTheMainLoop()
        {
            EngineLoop.Reset();
            IUnityRunner runner = new GameObject("runner").AddComponent<UnityRunner>();
            var order = new System.Collections.Generic.List<string>();
            // RunOnMain is called from another thread and that thread is joined, so the action is
            // only queued here. It has to run on the next stepped frame.
            var thread = new Thread(() => runner.RunOnMain(() => order.Add("main")));
            thread.Start();
            thread.Join();
            runner.RunInSeconds(() => order.Add("later"), 0.5f);

            // After one 0.1 s frame the queued action has run, but the 0.5 s delay has not yet
            // passed.
            EngineLoop.Step(0.1f);
            Assert.Equal(new[] { "main" }, order);
            // Six more 0.1 s frames make 0.7 s in total, which is past the 0.5 s delay, so the
            // delayed action has run exactly once.
            for (int i = 0; i < 6; i++)
                EngineLoop.Step(0.1f);
            Assert.Equal(new[] { "main", "later" }, order);
        }

        [Fact]
        public void UnityRunnerGoesOnWithTheFrameAfterAThrowingOrSelfRemovingAction()
        {
            EngineLoop.Reset();
            var runner = new GameObject("runner").AddComponent<UnityRunner>();
            var order = new System.Collections.Generic.List<string>();
            runner.RunOnMain(() => throw new InvalidOperationException("broken"));
            runner.RunOnMain(() => order.Add("after"));
            Action once = null;
            // once removes itself while the frame's update actions are running.
            once = () => { order.Add("once"); runner.RemoveTask(once); };
            runner.RunEveryUpdate(once);
            runner.RunEveryUpdate(() => order.Add("every"));

            // In this one frame the throwing action is passed over, and every other action still
            // runs. Queued main-thread actions come before update actions, and each group keeps
            // the order it was added in.
            EngineLoop.Step();
            Assert.Equal(new[] { "after", "once", "every" }, order);
        }
    }
}

/*
 * Tests the eye-tracker code through containers bound as DRASATORInstaller binds them.
 * EyeTrackerFactory picks a tracker class for each EyeTrackerType. A tracker with no device
 * reports not-found once and keeps retrying through the main runner. GazeHandler forwards gaze
 * from its tracker and closes the tracker when destroyed. VectorSmoother averages small jitter but
 * follows a large jump at once. The screen controller, error logger, server and, in one test, the
 * runner come from StandIn.Of, which records their calls for inspection or replay.
 */
using System;
using Extensions.Threading;
using SytaRen.DI.Factories;
using SytaRen.EyeTracking;
using SytaRen.EyeTracking.Tobii;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.Unity;
using SytaRen.Web;
using UnityEngine;
using Xunit;
using Zenject;

namespace SytaRen.Tests.EyeTrackingAudio
{
    [Collection("EngineLoop")]
    public class EyeTrackerTests
    {
        /// <summary>
        /// The bindings the trackers are injected with, as DRASATORInstaller makes them; the screen
        /// controller, error logger and server are do-nothing stand-ins.
        /// </summary>
        private static DiContainer MakeContainer()
        {
            EngineLoop.Reset();
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();

            var container = new DiContainer();
            container.Bind<Configuration>().FromNew().AsSingle();
            container.Bind<IUnityRunner>().To<UnityRunner>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<IAsyncRunner>().To<ThreadRunner>().AsSingle();
            container.Bind<IScreenController>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IScreenController>()).AsSingle();
            container.Bind<IErrorLogger>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IErrorLogger>()).AsSingle();
            container.Bind<IServerAPI>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IServerAPI>()).AsSingle();
            container.Bind<DRASATORRaygun>().FromNewComponentOnNewGameObject().AsSingle();
            return container;
        }

        [Theory]
        [InlineData(EyeTrackerType.TobiiStreamEngine, typeof(TobiiStreamEngine))]
        [InlineData(EyeTrackerType.Tobii, typeof(TobiiEyeTracker))]
        public void WithNoDeviceTheTrackerReportsNotFoundOnceAndKeepsLooking(EyeTrackerType type, Type trackerClass)
        {
            var container = MakeContainer();
            // The runner is replaced by one that records calls, so scheduled retries do not run by
            // themselves and the test calls each one by hand.
            var runner = StandIn.Of<IUnityRunner>();
            container.Rebind<IUnityRunner>().FromResolveGetter<DiContainer>(_ => runner).AsSingle();
            // EyeTrackerFactory.Custom makes the choice of tracker class that is under test here.
            container.BindFactory<EyeTrackerType, IEyeTracker, EyeTrackerFactory>().FromFactory<EyeTrackerFactory.Custom>();
            int notFound = 0;
            // Counting OnTrackerNotFound events shows that repeated misses raise the event only
            // once.
            container.Resolve<EventManager>().SubscribeTo(EventManager.Event.OnTrackerNotFound, () => notFound++);

            var tracker = container.Resolve<EyeTrackerFactory>().Create(type);

            Assert.IsType(trackerClass, tracker);
            // The search is retried every second on the main runner; each miss stays quiet and asks again.
            for (int retry = 0; retry < 3; retry++)
            {
                // Each retry must schedule exactly one RunInSeconds call with a one-second delay.
                // The list is cleared before the callback runs, so the next pass sees only the
                // call it schedules.
                var call = Assert.Single(StandIn.CallsOn(runner));
                Assert.Equal(("RunInSeconds", (object)1f), (call.Method, call.Args[1]));
                StandIn.CallsOn(runner).Clear();
                ((Action)call.Args[0])();
            }
            // Three misses raise a single event.
            Assert.Equal(1, notFound);
            Assert.False(tracker.HasTracker());
            tracker.Close();
        }

        [Fact]
        public void TheFactoryMakesNoEyeTrackerForThatType()
        {
            var container = MakeContainer();
            container.BindFactory<EyeTrackerType, IEyeTracker, EyeTrackerFactory>().FromFactory<EyeTrackerFactory.Custom>();

            Assert.IsType<NoEyeTracker>(container.Resolve<EyeTrackerFactory>().Create(EyeTrackerType.NoEyeTracker));
        }

        /// <summary>
        /// The new members hide NoEyeTracker's event and Close, and the class re-implements
        /// IEyeTracker, so calls made through the interface reach these versions.
        /// </summary>
        public class TestTracker : NoEyeTracker, IEyeTracker
        {
            public bool Closed;

            public new event Action<Gaze> OnGazeReceived;

            public void Raise(Gaze gaze) => OnGazeReceived?.Invoke(gaze);

            public new void Close() => Closed = true;
        }

        /// <summary>
        /// Returns the injected TestTracker singleton for any type, so the test and GazeHandler
        /// share one tracker.
        /// </summary>
        public class TestTrackerFactory : IFactory<EyeTrackerType, IEyeTracker>
        {
            [Inject] public TestTracker Tracker;

            public IEyeTracker Create(EyeTrackerType type) => Tracker;
        }

        [Fact]
        public void GazeHandlerPassesTheTrackersGazeOnAndClosesItWhenDestroyed()
        {
            var container = MakeContainer();
            container.Bind<TestTracker>().FromNew().AsSingle();
            container.BindFactory<EyeTrackerType, IEyeTracker, EyeTrackerFactory>().FromFactory<TestTrackerFactory>();
            container.Bind<GazeHandler>().FromNewComponentOnNewGameObject().AsSingle();
            var tracker = container.Resolve<TestTracker>();
            var handler = container.Resolve<GazeHandler>();
            Gaze received = null;
            handler.OnGazeReceived += g => received = g;

            // One step runs the handler's start-up before gaze is raised; the asserts show that
            // the gaze then arrives.
            EngineLoop.Step();
            var gaze = new Gaze(new Vector2(0.5f, 0.5f), null, new Vector2(0.5f, 0.5f), DateTime.Now, DateTime.Now);
            tracker.Raise(gaze);

            Assert.Same(tracker, handler.GetEyeTracker());
            Assert.Same(gaze, received);
            // Destroy takes effect only at the end of a frame, so another step is needed before
            // Closed is checked.
            UnityEngine.Object.Destroy(handler.gameObject);
            EngineLoop.Step();
            Assert.True(tracker.Closed);
        }

        [Fact]
        public void VectorSmootherAveragesJitterButFollowsAJumpAtOnce()
        {
            // Ten points alternating between 0.51 and 0.49 in x average to about 0.5. A move to
            // 0.8 is returned unchanged, and the next point, 0.82, gives 0.81, the mean of 0.8 and
            // 0.82, so a jump restarts the average from the new position.
            var smoother = new VectorSmoother(5, .05f);
            Vector2 smoothed = default;
            for (int i = 0; i < 10; i++)
                smoothed = smoother.AddPoint(new Vector2(0.5f + (i % 2 == 0 ? 0.01f : -0.01f), 0.5f));

            Assert.InRange(smoothed.x, 0.497f, 0.503f);
            Assert.Equal(new Vector2(0.8f, 0.5f), smoother.AddPoint(new Vector2(0.8f, 0.5f)));
            Assert.Equal(0.81f, smoother.AddPoint(new Vector2(0.82f, 0.5f)).x, 4);
        }
    }
}

/*
 * Checks that closing the Tobii tracker ends its repeated search for a device. A recording proxy
 * runner captures each delayed search the tracker schedules, and the test runs the captured action
 * by hand in place of the runner's timer.
 */
using System;
using System.Linq;
using SytaRen.EyeTracking.Tobii;
using SytaRen.Unity;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.EyeTrackingAudio
{
    [Collection("EngineLoop")]
    public class TobiiStreamEngineTests
    {
        [Fact]
        public void CloseStopsTheSearchForADevice()
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            var runner = StandIn.Of<IUnityRunner>();
            var tracker = new TobiiStreamEngine(runner) { EventManager = new GameObject("Events").AddComponent<EventManager>() };
            // This is a deferred query over the proxy's own call list, so each Count() and Last()
            // sees every call recorded up to that moment.
            var searches = StandIn.CallsOn(runner).Where(c => c.Method == nameof(IUnityRunner.RunInSeconds));

            tracker.Initialize();
            // A second later the runner runs the search again, which, finding nothing, asks again.
            ((Action)searches.Last().Args[0])();
            Assert.Equal(2, searches.Count());

            // After Close, running the last scheduled search must not schedule another one, so the
            // count stays at two.
            tracker.Close();
            ((Action)searches.Last().Args[0])();
            Assert.Equal(2, searches.Count());
        }
    }
}

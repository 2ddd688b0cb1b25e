using System;
using SytaRen.EyeTracking;
using SytaRen.Services;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.Web;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Web
{
    [Collection("EngineLoop")]
    public class ErrorReportTests
    {
        [Fact]
        public void WithoutBatchModeRaygunReportsAndAFailingLogHandlerDoesNotBreakTheCodeThatLogged()
        {
            EngineLoop.Reset();
            new GameObject("Raygun").AddComponent<DRASATORRaygun>();

            // The test run has no -batchmode flag, so Raygun is live: it hooks the log and every
            // request carries its session id.
            Assert.False(DRASATORRaygun.DryRun);
            Assert.NotNull(DRASATORRaygun.SessionGuid);

            // The error logger reads the client id from the hidden configuration, which no run
            // holds, so its handler throws on each logged exception.
            var gaze = new GameObject("Gaze").AddComponent<GazeHandler>();
            Fields.Set(gaze, "eyeTracker", new NoEyeTracker());
            var logger = new ExceptionLogger { Login = StandIn.Of<ILoginManager>(), Server = StandIn.Of<IServerAPI>(), GazeHandler = gaze, Configuration = new Configuration() };
            logger.Initialize();
            try
            {
                Debug.LogException(new InvalidOperationException("logged"));
            }
            finally
            {
                Application.logMessageReceived -= logger.HandleMessage;
            }
        }

        [Fact]
        public void AnErrorLoggedOnTheMainThreadIsCountedOnce()
        {
            EngineLoop.Reset();
            var raygun = new GameObject("Raygun").AddComponent<DRASATORRaygun>();

            Debug.LogError("one error");

            Assert.Equal(1, raygun.LogErrorCount);
        }
    }
}

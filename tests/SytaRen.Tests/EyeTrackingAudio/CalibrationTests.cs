/*
 * Drives TobiiCalibrationProxy against a scripted ITobiiProSDK host while EngineLoop is stepped by
 * hand. The tests check which points are sampled, which are discarded and retried, how the result
 * is scored, and that calibration mode is left after each run. The proxy calls TestHost from its
 * ThreadRunner while the test thread reads the host's counters, so the host locks its own state
 * and the test reads Collections with Volatile.Read. A point is declared done only once the host
 * has counted a collection for every sample started. Collection failures come from two lists: one
 * fails on every try, the other only on the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Extensions.Threading;
using SytaRen.EyeTracking;
using SytaRen.EyeTracking.Tobii;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ProSDK = Tobii.Research;
using CalibrationResult = SytaRen.TransferModel.Session.CalibrationResult;

namespace SytaRen.Tests.EyeTrackingAudio
{
    /// <summary>
    /// The Pro SDK calibration flow: the client controller moves through the points on the stepped
    /// main loop while TobiiCalibrationProxy collects, retries failed points once and scores.
    /// </summary>
    [Collection("EngineLoop")]
    public class CalibrationTests
    {
        /// <summary>
        /// A tracker whose collection fails for the points listed in Failing; the computed result
        /// has every collected point, its samples right on it.
        /// </summary>
        private class TestHost : ITobiiProSDK
        {
            /// <summary>Points whose collection fails; FailOnce ones only the first time.</summary>
            public readonly List<Vector2> Failing = new List<Vector2>();
            public readonly List<Vector2> FailOnce = new List<Vector2>();
            /// <summary>
            /// Every point passed to DiscardCalibrationData, in call order, so a test can see which
            /// point was retried.
            /// </summary>
            public readonly List<Vector2> Discarded = new List<Vector2>();
            /// <summary>
            /// The points collected successfully; ComputeAndApply builds its result from these. The
            /// lock guards this set because the proxy calls in from another thread.
            /// </summary>
            private readonly HashSet<Vector2> collected = new HashSet<Vector2>();
            /// <summary>
            /// Counts every collection attempt, failed or not. The test loops compare it with the
            /// number of samples started.
            /// </summary>
            public int Collections;
            /// <summary>
            /// Counts LeaveCalibrationMode calls; each finished calibration adds one.
            /// </summary>
            public int Left;

            public bool EnterCalibrationMode() => true;

            public ProSDK.CalibrationStatus CollectData(Vector2 point)
            {
                lock (collected)
                {
                    Collections++;
                    // A point in Failing fails on every try. A point in FailOnce is removed at its
                    // first match, so the retry succeeds.
                    if (Failing.Any(p => Near(p, point)))
                        return ProSDK.CalibrationStatus.Failure;
                    if (FailOnce.RemoveAll(p => Near(p, point)) > 0)
                        return ProSDK.CalibrationStatus.Failure;
                    // Only successes are stored, so the computed result holds exactly the points
                    // that were collected.
                    collected.Add(point);
                    return ProSDK.CalibrationStatus.Success;
                }
            }

            public void DiscardCalibrationData(Vector2 point)
            {
                lock (collected)
                {
                    Discarded.Add(point);
                    // Removing the point here keeps a discarded point out of the computed result
                    // unless it is collected again.
                    collected.Remove(point);
                }
            }

            public ProSDK.CalibrationResult ComputeAndApply()
            {
                lock (collected)
                {
                    // Each collected point becomes a calibration point whose two sample lists hold
                    // only the point itself, so every collected point is scored with no error.
                    var points = collected.Select(p => new ProSDK.NormalizedPoint2D(p.x, p.y))
                        .Select(p => new ProSDK.CalibrationPoint(p, new List<ProSDK.NormalizedPoint2D> { p }, new List<ProSDK.NormalizedPoint2D> { p }))
                        .ToList();
                    return new ProSDK.CalibrationResult(ProSDK.CalibrationStatus.Success, points);
                }
            }

            public ProSDK.DisplayArea GetDisplayArea() => new ProSDK.DisplayArea(500, 300);

            public void LeaveCalibrationMode() => Left++;
        }

        /// <summary>
        /// Positions are compared within 0.001 rather than exactly, so small float rounding
        /// differences still match.
        /// </summary>
        private static bool Near(Vector2 a, Vector2 b) => (a - b).magnitude < 0.001f;

        private class Listener : ICalibrationListener
        {
            /// <summary>
            /// The index of every sample started, retries included, so a retried point appears
            /// twice.
            /// </summary>
            public readonly List<int> Sampled = new List<int>();
            /// <summary>
            /// The done callback of the sample in progress; Run calls it once the host has
            /// collected, then clears it.
            /// </summary>
            public Action Pending;
            /// <summary>
            /// Set when the proxy reports its result; Run stops stepping as soon as this is not
            /// null.
            /// </summary>
            public CalibrationResult Result;
            public bool Ended;

            public void OnCalibrationStarted() { }
            public void OnCalibrationPointMoving(Vector2 destination, float movingTime) { }

            public void OnCalibrationSampleStart(Vector2 screenPos, int index, Action onDone)
            {
                Sampled.Add(index);
                Pending = onDone;
            }

            public void OnCalibrationSampleEnd(int index) { }
            public void OnCalibrationEnd() => Ended = true;
            public void OnCalibrationResult(CalibrationResult result) => Result = result;
        }

        /// <summary>
        /// Steps the loop; like the calibration screen, the listener says a point is done once its
        /// sample has been collected.
        /// </summary>
        private static CalibrationResult Run(TobiiCalibrationProxy proxy, TestHost host, Listener listener, int numPoints = 4)
        {
            Assert.True(proxy.StartCalibration(numPoints, listener));
            // 3000 steps of a thirtieth of a second cap a run at about 100 simulated seconds; a
            // null return means the proxy never reported a result.
            for (int frame = 0; frame < 3000 && listener.Result == null; frame++)
            {
                // The point is declared done only after the host has counted at least as many
                // collections as samples started, so the callback never runs ahead of collection.
                if (listener.Pending != null && Volatile.Read(ref host.Collections) >= listener.Sampled.Count)
                {
                    listener.Pending();
                    listener.Pending = null;
                }
                EngineLoop.Step(1f / 30f);
                // Sleeping a millisecond lets the collecting thread run between steps.
                Thread.Sleep(1);
            }
            return listener.Result;
        }

        private static (TobiiCalibrationProxy, TestHost) MakeProxy()
        {
            EngineLoop.Reset();
            IUnityRunner runner = new GameObject("runner").AddComponent<UnityRunner>();
            var host = new TestHost();
            // The proxy gets the host, the main-loop runner, a client controller on that runner
            // and a ThreadRunner for its asynchronous work.
            return (new TobiiCalibrationProxy(host, runner, new ClientCalibrationController(runner), new ThreadRunner()), host);
        }

        [Fact]
        public void AFailedPointIsSampledOnceMoreAndTheCalibrationSucceeds()
        {
            var (proxy, host) = MakeProxy();
            var corner = new Vector2(0.9f, 0.9f);
            host.FailOnce.Add(corner);
            var listener = new Listener();

            var result = Run(proxy, host, listener);

            // Index 3, the corner, is sampled twice. Its first collection fails, so it is
            // discarded and sampled again, and the asserts below show it then counts as a success.
            Assert.Equal(new[] { 0, 1, 2, 3, 3 }, listener.Sampled);
            Assert.True(Near(corner, Assert.Single(host.Discarded)));
            Assert.True(result.WasSuccess);
            Assert.Equal(4, result.PointAccuracies.Length);
            // All four points are collected with zero error, so the result gets 4 stars and a
            // score of 1. A single LeaveCalibrationMode call shows that the retry happens within
            // the same calibration.
            Assert.Equal(4, result.Stars);
            Assert.Equal(1f, result.Score);
            Assert.Equal(1, host.Left);
        }

        /// <summary>
        /// The calibration screen as its prefab holds it, on the gaze handler given.
        /// </summary>
        internal static GuiCalibration CalibrationScreen(GazeHandler gazeHandler)
        {
            // The root stays inactive until every serialized field is set, so the screen's
            // start-up code runs only on a complete setup.
            var root = new GameObject("GuiCalibration");
            root.SetActive(false);
            var screen = root.AddComponent<GuiCalibration>();
            // Makes a named child with one component and parents it under the root without
            // changing its local placement.
            T Part<T>(string name) where T : Component
            {
                var part = new GameObject(name).AddComponent<T>();
                part.transform.SetParent(root.transform, false);
                return part;
            }
            Fields.Set(screen, "point", Part<RectTransform>("Point"));
            Fields.Set(screen, "buttonStart", Part<Button>("Start"));
            Fields.Set(screen, "buttonDone", Part<Button>("Done"));
            Fields.Set(screen, "labelInfo", Part<TextMeshProUGUI>("Info"));
            Fields.Set(screen, "resultPanel", Part<RectTransform>("Result").gameObject);
            Fields.Set(screen, "labelResult", Part<TextMeshProUGUI>("ResultText"));
            screen.GazeHandler = gazeHandler;
            screen.EventManager = new GameObject("Events").AddComponent<EventManager>();
            screen.Construct(new GameObject("Canvas").AddComponent<ScreenController>());
            root.SetActive(true);
            return screen;
        }

        [Fact]
        public void ARetriedPointIsShownWhileItIsSampled()
        {
            var (proxy, host) = MakeProxy();
            host.FailOnce.Add(new Vector2(0.9f, 0.9f));
            // No gaze handler is given; only the proxy drives the screen.
            var screen = CalibrationScreen(null);
            // The search includes inactive children, because the point may be hidden when it is
            // looked up.
            var point = screen.GetComponentsInChildren<RectTransform>(true).First(t => t.name == "Point");
            var shownWhileSampled = new List<bool>();

            Assert.True(proxy.StartCalibration(4, screen));
            // The screen shrinks the point while it is sampled, then says the point is done.
            for (int frame = 0; frame < 3000 && proxy.IsCalibrating | Volatile.Read(ref host.Collections) < 5; frame++)
            {
                // A scale below 1 marks the point as being sampled, and each such frame records
                // whether the point is visible. The loop runs until the proxy stops and all five
                // collections have happened: four points plus one retry.
                if (point.localScale.x < 1f)
                    shownWhileSampled.Add(point.gameObject.activeSelf);
                EngineLoop.Step(1f / 30f);
                Thread.Sleep(1);
            }

            // Five collections: one for each of the four points and one for the retried corner.
            Assert.Equal(5, host.Collections);
            Assert.NotEmpty(shownWhileSampled);
            // In every frame taken while sampling, the point was active, the retried one included.
            Assert.DoesNotContain(false, shownWhileSampled);
        }

        [Fact]
        public void TooManyFailedPointsFailTheCalibrationButANewCalibrationStartsAfresh()
        {
            var (proxy, host) = MakeProxy();
            // Of nine points, the centre and the edge middles fail: 4 of 9 is below two thirds.
            host.Failing.AddRange(new[] { new Vector2(0.5f, 0.1f), new Vector2(0.1f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.9f, 0.5f), new Vector2(0.5f, 0.9f) });

            // Nine points are sampled, and the five listed in Failing fail on every try.
            var failed = Run(proxy, host, new Listener(), 9);
            Assert.False(failed.WasSuccess);
            // Each failed point is reported with float.MaxValue as its accuracy, so exactly the
            // five listed points carry that value.
            Assert.Equal(5, failed.PointAccuracies.Count(p => p.Accuracy == float.MaxValue));

            // The next calibration's four corners all succeed; the earlier failures do not count.
            host.Failing.Clear();
            var second = Run(proxy, host, new Listener(), 4);
            Assert.True(second.WasSuccess);
            // Left reaches 2, so calibration mode was left after the failed run as well.
            Assert.Equal(2, host.Left);
        }
    }
}

/*
 * Connects to a local eye tracker through the Stream Engine interop layer, turns its gaze and
 * user-position callbacks into Gaze and Eye values on the local clock, and raises them as events
 * on the main thread. The constructor creates the API context. Initialize listens for
 * tracker-position measurements and searches for a device, retrying each second through the runner
 * until one appears. FindTracker opens the device, selects its highest output frequency and starts
 * a worker thread. That thread applies the display area from Configuration.TRACKER_POSITION,
 * subscribes to both streams and syncs clocks, then polls callbacks, reconnecting on connection
 * loss. Close stops that thread before destroying both contexts.
 */
using SytaRen;
using SytaRen.EyeTracking.Tobii;
using SytaRen.Extensions;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.Unity;
using SytaRen.Utilities.Extensions;
using Extensions.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tobii.StreamEngine;
using UnityEngine;
using Zenject;

namespace SytaRen.EyeTracking.Tobii
{
    public class TobiiStreamEngine : IEyeTracker, IInitializable
    {
        /// <summary>
        /// CheckDeviceSystemClock sets resyncTime this many seconds ahead, and until then it
        /// returns false without querying the tracker.
        /// </summary>
        private const int TOBII_SYSTEMTIME_REFRESH_INTERVAL_SECONDS = 30;

        /// <summary>
        /// Stream Engine timestamps are microseconds and a DateTime tick is 100 ns, so 1,500,000 µs
        /// becomes 15,000,000 ticks, which is 1.5 s.
        /// </summary>
        private const int US_TO_TICKS = 10;

        private const double DEVICE_RECONNECT_GRACE_PERIOD_SECONDS = 2;

        /// <summary>
        /// Set by SubscribeToData once at least one stream is subscribed and cleared by
        /// UnsubscribeToData; the resubscribe loops spin on it.
        /// </summary>
        private bool subscribed = false;

        /// <summary>
        /// Becomes null in Close, which is what ends the CheckTrackerConnected retry chain.
        /// </summary>
        private IntPtr? apiContext = null;

        /// <summary>
        /// Assigned by FindTracker once a device is created; HasTracker and every device call
        /// depend on it.
        /// </summary>
        private IntPtr? deviceContext = null;

        /// <summary>
        /// Thread that polls the tracker for callbacks.
        /// </summary>
        private Thread workerThread;

        private VectorSmoother gazeSmoother;

        private IUnityRunner runner = null;

        /// <summary>
        /// Set by Close; every loop on the worker thread checks it, so the Join in Close can
        /// return.
        /// </summary>
        private bool shutdownWorkerThread;

        [Inject]
        public Configuration Configuration { get; set; }

        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public IScreenController ScreenController { private get; set; }

        [Inject]
        public IErrorLogger Logger { private get; set; }

        [Inject]
        public DRASATORRaygun DRASATORRaygun { private get; set; }

        [Inject]
        public IAsyncRunner AsyncRunner { private get; set; }

        public TobiiStreamEngine(IUnityRunner runner)
        {
            // Pixels divided by pixels-per-centimetre give centimetres, and ×10 gives millimetres:
            // 1920 px at 96 dpi is 1920 / 37.8 ≈ 50.8 cm ≈ 508 mm.
            Debug.LogFormat("Pixel {0},{1}", Camera.main.pixelWidth, Camera.main.pixelHeight);
            // Calculate the size of the screen
            screenSizeMM = new Vector2(Camera.main.pixelWidth / (UnityEngine.Screen.dpi / 2.54f) * 10, Camera.main.pixelHeight / (UnityEngine.Screen.dpi / 2.54f) * 10);

            this.runner = runner;
            IntPtr context;
            // Assert only logs, so the context is stored even when creation reports an error.
            var status = Interop.tobii_api_create(out context, null);

            Assert(status);
            apiContext = context;
            gazeSmoother = new VectorSmoother(5, .05f);

            receivedSamples = new List<Gaze>();
        }

        public void Initialize()
        {
            UnityDebug.LogMethod();
            // Measurements arriving later are picked up by the worker loop and trigger a new
            // display area.
            EventManager.SubscribeTo<float[]>(EventManager.Event.OnTrackerMeasured, OnTrackerMeasured);
            // OnTrackerNotFound is raised only for this first search; the retries that follow
            // report nothing.
            if (!FindTracker())
                EventManager.TriggerEvent(EventManager.Event.OnTrackerNotFound);

            CheckTrackerConnected();
        }

        /// <summary>
        /// Reschedules itself one second later for as long as no device is found and the API
        /// context still exists.
        /// </summary>
        private void CheckTrackerConnected()
        {
            // The search stops once Close has destroyed the API context.
            if (!HasTracker() && apiContext != null)
            {
                if (!FindTracker())
                {
                    runner.RunInSeconds(() => CheckTrackerConnected(), 1);
                }
            }
        }

        /// <summary>
        /// Sets the displayArea and determines how it reacts.
        /// </summary>
        /// <param name="da"></param>
        /// <returns>if successful</returns>
        private bool SetDisplayArea(ref tobii_display_area_t da)
        {
            // Nullable.Value throws InvalidOperationException when no device has been found.
            var status = Interop.tobii_set_display_area(deviceContext.Value, ref da);
            Assert(status);
            // An insufficient license still counts as success; a lost connection fails without
            // logging; any other status is logged before returning false.
            if (status == tobii_error_t.TOBII_ERROR_NO_ERROR || status == tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE)
            {
                return true;
            }
            if (status == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
            {
                return false;
            }

            Logger.LogError("TobiiStreamEngine - Failure - tobii_set_display_area", status.ToString(), LogType.Error);
            return false;
        }

        /// <summary>
        /// Triggers when there is new data on both eyes, whether or not there is a gaze on the screen
        /// </summary>
        public event Action<Eye?, Eye?> OnEyesReceived;

        /// <summary>
        /// Triggers when there is new data on the gaze
        /// </summary>
        public event Action<Gaze> OnGazeReceived;

        /// <summary>
        /// Will hold all samples received for tracking stats
        /// </summary>
        private List<Gaze> receivedSamples;

        /// <summary>
        /// Call this when you are sure you're done with the Tobii StreamEngine for this game, and you are closing the game or changing scenes. Shuts down the background thread and cleans up resources.
        /// </summary>
        public void Close()
        {
            // Order matters: the worker thread is stopped first because its final
            // UnsubscribeToData needs the device context. The device is destroyed next, and the
            // API context last.
            UnityDebug.LogMethod("Closing Stream");
            EventManager.UnSubscribeToAll(this);
            if (workerThread != null)
            {
                // The worker sees the flag at its next loop check, so Join waits until the current
                // blocking call returns.
                shutdownWorkerThread = true;
                workerThread.Join();
                workerThread = null;
            }
            tobii_error_t status;
            if (deviceContext != null)
            {
                status = Interop.tobii_device_destroy(deviceContext.Value);
                Assert(status);
            }
            if (apiContext != null)
            {
                status = Interop.tobii_api_destroy(apiContext.Value);
                Assert(status);
                apiContext = null;
            }
        }

        public ICalibrationController GetCalibrationController()
        {
            // The calibration receives the screen size in centimetres (millimetres / 10) and
            // shares both native contexts; without a device the result is null.
            return HasTracker() ? new TobiiStreamEngineCalibration(apiContext.Value, deviceContext.Value, runner, new ClientCalibrationController(runner), screenSizeMM / 10, EventManager, ScreenController, AsyncRunner) : null;
        }

        public CalibrationType GetCalibrationType()
        {
            return CalibrationType.Optional;
        }
        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code holds the
        /// callback; a non-null value also marks that stream as subscribed.
        /// </summary>
        private tobii_user_position_guide_callback_t onUserPositionGuideDelegate;

        private Vector2 screenSizeMM;
        private Vector2 trackingSizeMM;

        private tobii_gaze_data_callback_t onGazeDataDelegate;

        /// <summary>
        /// Both offsets map a microsecond count from the native clocks onto local DateTime; they
        /// are written by CheckDeviceSystemClock.
        /// </summary>
        private DateTime systemTimeOffset;
        private DateTime trackerTimeOffset;
        private DateTime resyncTime;

        public string GetModel()
        {
            return model;
        }

        public string GetSerialNumber()
        {
            return serialNumber;
        }

        /// <summary>
        /// Latency per sample is arrival time minus tracker time, in milliseconds; for 10, 12 and
        /// 14 ms this gives mean 12, min 10, max 14 and their standard deviation. A single sample
        /// reports a deviation of 0.
        /// </summary>
        public TrackingStats GetTrackingStats()
        {
            IEnumerable<double> timestamps;
            lock (receivedSamples)
            {
                if (receivedSamples == null || receivedSamples.IsEmpty())
                {
                    return new TrackingStats();
                }
                // The list is copied inside the lock, so the statistics are computed without
                // blocking the worker thread that adds samples.
                timestamps = receivedSamples.Select(g => (g.ArrivalTimeStamp - g.TimeStamp).TotalMilliseconds).ToList();
            }
            return timestamps.Count() == 1 ? new TrackingStats(timestamps.First(), timestamps.First(), timestamps.First(), 0.0) : new TrackingStats(timestamps.Average(), timestamps.Min(), timestamps.Max(), timestamps.StdDev());
        }

        public bool IsTracking()
        {
            // Running is false until the first clock sync succeeds and again while a reconnect is
            // in progress.
            return HasTracker() && Running;
        }

        public bool HasTracker()
        {
            return deviceContext != null;
        }

        public void ResetStats()
        {
            receivedSamples = new List<Gaze>();
        }

        /// <summary>
        /// Limits the no-device and device-not-responding messages to a single log line while the
        /// once-per-second search keeps failing.
        /// </summary>
        private bool trackerNotFound = false;

        private void SubscribeToData()
        {
            // Both results start as ALREADY_SUBSCRIBED, so a stream that was already subscribed
            // reports that value in the failure message below.
            var gaze_result = tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED;
            var position_result = tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED;
            if (onGazeDataDelegate == null)
            {
                onGazeDataDelegate = OnGazeData;
                LastGazeTimestamp = null;
                gaze_result = Interop.tobii_gaze_data_subscribe(deviceContext.Value, onGazeDataDelegate);
                Assert(gaze_result);
                // Without a valid license the gaze stream is dropped again and OnTrackerInvalid is
                // raised, while position data may still be subscribed.
                if (gaze_result == tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE)
                {
                    var unsub_result = Interop.tobii_gaze_data_unsubscribe(deviceContext.Value);
                    onGazeDataDelegate = null;
                    Debug.LogWarningFormat("No application key stored in build.");
                    runner.RunOnMain(() => EventManager.TriggerEvent(EventManager.Event.OnTrackerInvalid));
                }
            }

            if (onUserPositionGuideDelegate == null)
            {
                onUserPositionGuideDelegate = OnUserPositionGuide;

                LastUserPositionTimestamp = null;

                position_result = Interop.tobii_user_position_guide_subscribe(deviceContext.Value, onUserPositionGuideDelegate);

                // Any non-zero status is a failure; UnsubscribeToData then also drops gaze, so
                // both delegates are null, subscribed stays false and callers retry.
                if (position_result != 0)
                {
                    Debug.LogWarningFormat("Unable to subscribe to User Position Guide, treating as tracker not found. Response = " + position_result);
                    onUserPositionGuideDelegate = null;
                    UnsubscribeToData();
                    runner.RunOnMain(() => EventManager.TriggerEvent(EventManager.Event.OnTrackerNotFound));
                }
            }

            // When only one stream succeeded, the failure of the other is reported through
            // DRASATORRaygun.SendRaygun on the main thread, and the instance still counts as
            // subscribed.
            if (onUserPositionGuideDelegate != null || onGazeDataDelegate != null)
            {
                if (onGazeDataDelegate == null)
                {
                    runner.RunOnMain(() =>
                        DRASATORRaygun.SendRaygun("tobii_gaze_data_subscribe failed: " + gaze_result));
                }
                if (onUserPositionGuideDelegate == null)
                {
                    runner.RunOnMain(() =>
                        DRASATORRaygun.SendRaygun("tobii_user_position_guide_subscribe failed: " + position_result));
                }
                subscribed = true;
            }
        }

        private void UnsubscribeToData()
        {
            tobii_error_t result = tobii_error_t.TOBII_ERROR_NO_ERROR;
            // The delegates tell which streams are subscribed, also while SubscribeToData undoes
            // a partial subscription; subscribed is reset even when there is no device, so a later
            // SubscribeToData starts clean.
            if (deviceContext != null)
            {
                if (onGazeDataDelegate != null)
                {
                    result = Interop.tobii_gaze_data_unsubscribe(deviceContext.Value);
                    Assert(result);
                    onGazeDataDelegate = null;

                    // Clearing the last timestamps makes the next sample of each stream record a
                    // new first timestamp.
                    LastGazeTimestamp = null;
                }

                if (onUserPositionGuideDelegate != null)
                {
                    result = Interop.tobii_user_position_guide_unsubscribe(deviceContext.Value);
                    Assert(result);
                    onUserPositionGuideDelegate = null;
                    LastUserPositionTimestamp = null;
                }
            }

            subscribed = false;
        }

        /// <summary>
        /// First samples seen since the last reset of the matching Last timestamp;
        /// CheckForCloggedStream measures elapsed time from these.
        /// </summary>
        private DateTime FirstUserPositionTimestamp;
        private DateTime FirstGazeTimestamp;

        /// <summary>
        /// Callback queue watcher and clock syncher.
        /// </summary>
        private void WaitForCallbacks()
        {
            SetDisplayAreaBlocking();

            UnityDebug.LogMethod("Synchronizing Clocks");
            resyncTime = DateTime.MinValue;
            while (!shutdownWorkerThread && !CheckDeviceSystemClock())
            {
                Thread.Sleep(1);
            }
            Running = true;

            UnityDebug.LogMethod("Starting Data Polling");
            while (!shutdownWorkerThread)
            {
                try
                {
                    // tobii_device_process_callbacks runs OnGazeData and OnUserPositionGuide on
                    // this thread, so the conversions run here rather than on the main thread.
                    var status = Interop.tobii_wait_for_callbacks(new[] { deviceContext.Value });

                    if (status == tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        status = Interop.tobii_device_process_callbacks(deviceContext.Value);
                        Assert(status);
                    }
                    // A connection failure from either the wait or the processing call leads to
                    // AttemptToReconnect, which blocks until the device returns or shutdown
                    // begins.
                    if (status == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                    {
                        AttemptToReconnect();
                    }

                    if (!shutdownWorkerThread)
                    {
                        // Performs the periodic resync; before resyncTime it returns at once.
                        CheckDeviceSystemClock();
                    }
                    // The flag is set by OnTrackerMeasured on another thread; the area is
                    // reapplied only when the two fractions differ from those last accepted by the
                    // device.
                    if (newTrackerPosition)
                    {
                        newTrackerPosition = false;
                        if (Configuration.TRACKER_POSITION != null && Configuration.TRACKER_POSITION.Length == 2)
                        {
                            if (lastAppliedDisplayConfig[0] != Configuration.TRACKER_POSITION[0] || lastAppliedDisplayConfig[1] != Configuration.TRACKER_POSITION[1])
                            {
                                SetDisplayAreaBlocking();
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // An aborted thread returns without the UnsubscribeToData below.
                    return;
                }
                catch (Exception e)
                {
                    // Other exceptions are logged and polling continues.
                    Debug.LogException(e);
                }
            }
            UnityDebug.LogMethod("Stop");
            UnsubscribeToData();
        }

        private bool Running = false;

        /// <summary>
        /// If exactly one stream has delivered since its timestamps were reset, this returns true
        /// once that stream has spanned more than 1 s. If both have delivered, it returns true when
        /// their latest samples are more than 1 s apart, e.g. position at 10.0 s and gaze at 8.5 s.
        /// With neither stream delivering, it returns false. Gaze times come from the tracker
        /// offset and position times from the system offset.
        /// </summary>
        private bool CheckForCloggedStream()
        {
            if (LastUserPositionTimestamp != null ^ LastGazeTimestamp != null)
            {
                if (LastUserPositionTimestamp != null)
                {
                    // This waits till we spend at least 1 second in 1 state
                    return (LastUserPositionTimestamp.Value - FirstUserPositionTimestamp).TotalSeconds > 1;
                }

                return (LastGazeTimestamp.Value - FirstGazeTimestamp).TotalSeconds > 1;
            }

            // This checks if we havent recieved the same packet from both 
            return LastUserPositionTimestamp != null && Mathf.Abs((float)(LastUserPositionTimestamp.Value - LastGazeTimestamp.Value).TotalSeconds) > 1;
        }

        /// <summary>
        /// Retries SubscribeToData every millisecond until at least one stream is subscribed; the
        /// loop does not check shutdownWorkerThread.
        /// </summary>
        private void ResubscribeToData()
        {
            UnsubscribeToData();
            while (!subscribed)
            {
                Thread.Sleep(1);
                SubscribeToData();
            }
        }

        /// <summary>
        /// Unsubscribes first, then loops every millisecond until the device accepts the display
        /// area from Configuration.TRACKER_POSITION, then resubscribes. If the position is missing
        /// or not two values, it keeps waiting until a measurement arrives or shutdown returns
        /// early, leaving the streams unsubscribed.
        /// </summary>
        private void SetDisplayAreaBlocking()
        {
            UnsubscribeToData();
            tobii_error_t result;
            bool reported = false;
            while (true)
            {
                if (shutdownWorkerThread)
                {
                    return;
                }

                if (newTrackerPosition)
                {
                    // The pending flag is cleared because this pass applies the latest configured
                    // position anyway.
                    newTrackerPosition = false;
                }

                tobii_display_area_t displayArea;
                if (FractionsToDisplayArea(Configuration.TRACKER_POSITION, out displayArea))
                {
                    result = Interop.tobii_set_display_area(deviceContext.Value, ref displayArea);
                    if (result == tobii_error_t.TOBII_ERROR_NO_ERROR || result == tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE)
                    {
                        // lastProcessedDisplayConfig was filled by the successful
                        // FractionsToDisplayArea call just above.
                        lastAppliedDisplayConfig = lastProcessedDisplayConfig;
                        break;
                    }
                    if (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                    {
                    }
                    else
                    {
                        // Non-connection errors are logged only once per call, marshalled to the
                        // main thread; connection failures are retried silently.
                        if (!reported)
                        {
                            runner.RunOnMain(() =>
                            {
                                Logger.LogError(string.Format("TobiiStreamEngine - Failure - tobii_set_display_area\nLeft {0}/1, Right {1}/1, ScreenWidth {2}mm, TrackingWidth {3}mm",
                                    Configuration.TRACKER_POSITION[0], Configuration.TRACKER_POSITION[1],
                                    screenSizeMM.x, trackingSizeMM.x), result.ToString(), LogType.Error);
                            });
                            reported = true;
                        }
                    }
                }
                Thread.Sleep(1);
            }

            while (!subscribed)
            {
                Thread.Sleep(1);
                SubscribeToData();
            }
        }

        /// <summary>
        /// Marks tracking as stopped and notifies listeners, then retries the reconnect. It waits 1
        /// s after the internal, parameter, callback and firmware-upgrade errors and 100 ms after a
        /// connection failure. Any other status retries without a pause.
        /// </summary>
        private void AttemptToReconnect()
        {
            Running = false;
            runner.RunOnMain(() => EventManager.TriggerEvent(EventManager.Event.OnTrackerConnectionLost));
            while (!shutdownWorkerThread)
            {
                tobii_error_t result = Interop.tobii_device_reconnect(deviceContext.Value);
                switch (result)
                {
                    case tobii_error_t.TOBII_ERROR_INTERNAL:
                    case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER:
                    case tobii_error_t.TOBII_ERROR_CALLBACK_IN_PROGRESS:
                    case tobii_error_t.TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS:
                        Thread.Sleep(1000);
                        // cannot reconnect, keep trying
                        break;

                    case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED:
                        // could not reconnect, keep trying
                        Thread.Sleep(100);
                        break;

                    case tobii_error_t.TOBII_ERROR_NO_ERROR:
                        Running = true;
                        // Clearing both timestamps makes the first samples after reconnecting
                        // become the new first timestamps.
                        LastGazeTimestamp = null;
                        LastUserPositionTimestamp = null;
                        runner.RunOnMain(() => EventManager.TriggerEvent(EventManager.Event.OnTrackerConnectionRestored));
                        return;
                }
            }
        }

        /// <summary>
        /// Send it get one right back
        /// </summary>
        /// <returns>if the tracker and system clocks were synchronized</returns>
        private bool CheckDeviceSystemClock()
        {
            // Before resyncTime the method returns false without touching the device; the startup
            // loop in WaitForCallbacks relies on resyncTime being MinValue.
            var capturedTime = DateTime.Now;

            if (capturedTime < resyncTime)
                return false;

            var result = Interop.tobii_update_timesync(deviceContext.Value);
            // A timeout returns false, so the startup loop retries and a later periodic resync
            // tries again.
            if (result == tobii_error_t.TOBII_ERROR_TIMED_OUT)
            {
                return false;
            }
            Assert(result);

            tobii_timesync_data_t timesyncData = new tobii_timesync_data_t();
            result = Interop.tobii_timesync(deviceContext.Value, ref timesyncData);
            capturedTime = DateTime.Now;
            // When timesync is not supported this always returns false, so startup keeps retrying
            // and Running never becomes true.
            if (result == tobii_error_t.TOBII_ERROR_NOT_SUPPORTED)
            {
                // "tobii_timesync not supported on this system"
                return false;
            }
            Assert(result);
            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                return false;
            // Sometimes it isn't in increments of a full second
            long tBand_us = (timesyncData.system_end_us - timesyncData.system_start_us);
            Debug.LogWarningFormat("StreamEngine - Tracker timestamp uncertaincy {0} μs", tBand_us);

            // The tracker time is taken as the midpoint of the system window. With tracker_us
            // 5,000,000 and a band of 2,000 µs this gives 5,001,000 µs, so the offset is now minus
            // 50,010,000 ticks. A later sample at 5,101,000 µs then maps to now + 0.1 s.
            long approximateTrackerTime = timesyncData.tracker_us + tBand_us/2;

            // offset to get us to systemTime at the start of the app
            trackerTimeOffset = capturedTime.AddTicks(-approximateTrackerTime * US_TO_TICKS);

            long system_time;
            // Sync again
            result = Interop.tobii_system_clock(apiContext.Value, out system_time);
            capturedTime = DateTime.Now;

            Assert(result);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                return false;

            // offset to get us to systemTime at the start of the app
            systemTimeOffset = capturedTime.AddTicks(-system_time * US_TO_TICKS);
            // The next resync is scheduled only after both offsets were updated.
            resyncTime = capturedTime.AddSeconds(TOBII_SYSTEMTIME_REFRESH_INTERVAL_SECONDS);

            UnityDebug.LogMethod(systemTimeOffset);

            return true;

        }

        /// <summary>
        /// Converts to native types and Invokes OnGazeReceived
        /// </summary>
        /// <param name="gaze_data"></param>
        /// <param name="user_data"></param>
        private void OnGazeData(ref tobii_gaze_data_t gaze_data, IntPtr user_data)
        {
            // Runs on the worker thread during callback processing; any exception is logged here
            // rather than passed back through the callback.
            try
            {
                // Native flow will interupt if this is taking too long, so we have a queue we append to see on the main thread.
                Gaze gaze = ConvertGaze(gaze_data);
                if (gaze != null)
                {
                    lock (receivedSamples)
                    {
                        receivedSamples.Add(gaze);
                    }
                    // The same Gaze object is both stored for statistics and passed to
                    // OnGazeReceived on the main thread.
                    runner.RunOnMain(() =>
                    {
                        OnGazeReceived?.Invoke(gaze);
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private bool newTrackerPosition;

        /// <summary>
        /// Runs on the thread that triggers the event; the worker loop applies the new position on
        /// its next pass.
        /// </summary>
        private void OnTrackerMeasured(MonoBehaviour mono, float[] payload)
        {
            Configuration.TRACKER_POSITION = payload;
            newTrackerPosition = true;
        }

        /// <summary>
        /// Set when a display area was computed and applied to the device once it is accepted;
        /// WaitForCallbacks compares new measurements with the applied pair.
        /// </summary>
        private float[] lastProcessedDisplayConfig;
        private float[] lastAppliedDisplayConfig;

        /// <summary>
        /// Reads the two values as left and right screen fractions; the fixed eye-span width
        /// divided by their distance gives the tracking width. For [0.25, 0.75] the width is 369
        /// mm, the height at 16:9 is about 207.6 mm and the offset is 0. For [0.2, 0.6] the width
        /// is 461.25 mm and the offset is (0.4 − 0.5) × 461.25 ≈ −46.1 mm. The device's mounting
        /// geometry is then passed in to compute the area.
        /// </summary>
        private bool FractionsToDisplayArea(float[] values, out tobii_display_area_t da)
        {
            if (values == null || values.Length != 2)
            {
                da = new tobii_display_area_t();
                return false;
            }

            float aspectRatio = 1f * UnityEngine.Screen.width / UnityEngine.Screen.height; // 1.333=4:3, 1.6=16:10, 1.777..=16:9 

            float adultEyeToEyeWidthMm = 184.5f; // 63.5mm + eyeToEyeWidthMm, 184.5mm, 63.5 mm for interpupillary distance - https://en.wikipedia.org/wiki/Interpupillary_distance
            float trackingWidthMm = adultEyeToEyeWidthMm / (values[1] - values[0]);
            float trackingHeightMm = trackingWidthMm / aspectRatio;
            trackingSizeMM.x = trackingWidthMm;
            trackingSizeMM.y = trackingHeightMm;

            // Formula is 0.5 is center, (0/1 = -0.5, 1/1 = 0.5)
            float displayCenterRelativeDepthZeroToOne = ((values[0] + values[1]) / 2) - .5f; // Set to 0 is default effectively, you could flip this if you like the inverse.
            float distanceMm = trackingWidthMm * displayCenterRelativeDepthZeroToOne; // Offset from the center of the screen

            var result = Interop.tobii_get_geometry_mounting(deviceContext.Value, out var geometry);
            Assert(result);

            result = Interop.tobii_calculate_display_area_basic(deviceContext.Value, trackingWidthMm, trackingHeightMm,
                distanceMm, ref geometry, out da);
            Assert(result);

            if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                // A copy is stored, so later changes to the configuration array do not alter the
                // recorded pair.
                lastProcessedDisplayConfig = new[] { values[0], values[1] };
            }
            return result == tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Timestamps use the system clock offset; the first sample after a reset becomes the first
        /// timestamp. OnEyesReceived is raised on the main thread only when at least one eye
        /// position is valid.
        /// </summary>
        private void OnUserPositionGuide(ref tobii_user_position_guide_t data, IntPtr user_data)
        {
            DateTime sampleTime = ConvertSystemTimeStamp(data.timestamp_us);

            if (!LastUserPositionTimestamp.HasValue)
            {
                FirstUserPositionTimestamp = sampleTime;
            }

            LastUserPositionTimestamp = sampleTime;

            var leftEye = CreateEyeData(data.left_position_validity, ref data.left_position_normalized_xyz, ref sampleTime);
            var rightEye = CreateEyeData(data.right_position_validity, ref data.right_position_normalized_xyz, ref sampleTime);

            if (leftEye != null || rightEye != null)
            {
                runner.RunOnMain(() =>
                {
                    OnEyesReceived?.Invoke(leftEye, rightEye);
                });
            }
        }

        /// <summary>
        /// Both axes are mirrored, so a normalized position of (0.2, 0.3) becomes (0.8, 0.7); an
        /// invalid eye yields null.
        /// </summary>
        private Eye? CreateEyeData(tobii_validity_t validity, ref TobiiVector3 position, ref DateTime timestamp)
        {
            if (validity == tobii_validity_t.TOBII_VALIDITY_VALID)
            {
                //tobi eyes come in flipped (1,1 is top left not bottom right).
                return new Eye(1f - position.x, 1f - position.y, 1f, timestamp);
            }
            return null;
        }

        /// <summary>
        /// Uses the average of both valid eyes, e.g. (0.4, 0.5) and (0.6, 0.5) give (0.5, 0.5). It
        /// falls back to the single valid eye and returns null when neither is valid. Only the
        /// combined point is smoothed; left and right stay raw, and the arrival time is the local
        /// clock at conversion.
        /// </summary>
        private Gaze ConvertGaze(tobii_gaze_data_t gaze_data)
        {
            Vector2? point;
            Vector2? left = GetGazePoint(gaze_data.left);
            Vector2? right = GetGazePoint(gaze_data.right);
            if (left != null && right != null)
            {
                point = (left.Value + right.Value) / 2.0f;
            }
            else
            {
                point = left ?? right;
                if (point == null)
                {
                    return null;
                }
            }

            // This is the time we actually read the values from the Tracker. NOT when we received it on the PC.
            DateTime sampleTime = ConvertTrackerTimeStamp(gaze_data.timestamp_tracker_us);

            if (!LastGazeTimestamp.HasValue)
            {
                FirstGazeTimestamp = sampleTime;
            }

            LastGazeTimestamp = sampleTime;
            point = gazeSmoother.AddPoint(point.Value);

            var ret = new Gaze(point.Value, left, right, sampleTime, DateTime.Now);
            ret.LeftPupilSize = GetPupilDiameter(gaze_data.left);
            ret.RightPupilSize = GetPupilDiameter(gaze_data.right);

            return ret;
        }

        private DateTime ConvertSystemTimeStamp(long systemTimeUS)
        {
            return systemTimeOffset.AddTicks(systemTimeUS * US_TO_TICKS);
        }

        private DateTime ConvertTrackerTimeStamp(long systemTimeUS)
        {
            return trackerTimeOffset.AddTicks(systemTimeUS * US_TO_TICKS);
        }

        private DateTime? LastUserPositionTimestamp;
        private DateTime? LastGazeTimestamp;

        private Vector2? GetGazePoint(tobii_gaze_data_eye_t eye)
        {
            return eye.gaze_point_validity.IsValid() ? ConvertVector(eye.gaze_point_on_display_normalized_xy) : (Vector2?)null;

        }

        private float? GetPupilDiameter(tobii_gaze_data_eye_t eye)
        {
            return eye.pupil_validity.IsValid() ? eye.pupil_diameter_mm : (float?)null;
        }

        private Vector2 ConvertVector(TobiiVector2 position)
        {
            // Only y is mirrored here, e.g. 0.2 becomes 0.8, whereas eye positions in
            // CreateEyeData mirror both axes.
            return new Vector2(position.x, 1f - position.y);
        }

        private string serialNumber;
        private string model;

        /// <summary>
        /// Finds list of devices. Takes the first one that works with our API, should only ever be 1.
        /// </summary>
        /// <returns>if tracker found</returns>
        private bool FindTracker()
        {
            List<float> frequencies;

            List<string> url_list;
            var status = Interop.tobii_enumerate_local_device_urls(apiContext.Value, out url_list);
            Assert(status);

            if (url_list.Count == 0)
            {
                // If autoconnect is already going we dont need to spam errors, every second we try and every second we miss.
                if (!trackerNotFound)
                {
                    trackerNotFound = true;
                    UnityEngine.Debug.Log("Error: No device found");
                }
                return false;
            }

            Debug.Log(url_list.BuildString<String>("\n"));

            IntPtr device;
            // The key bytes are read as UTF-16 little-endian text for device creation, while the
            // raw bytes are stored as-is below.
            var licenseKey = Encoding.Unicode.GetString(Configuration.TOBII_APPLICATION_KEY);
            List<tobii_license_validation_result_t> licenseValidationResults = new List<tobii_license_validation_result_t>();
            status = Interop.tobii_device_create_ex(apiContext.Value, url_list[0], Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_ANALYTICAL, new string[] { licenseKey }, licenseValidationResults, out device);

            if (status == tobii_error_t.TOBII_ERROR_NO_ERROR)
                status = Interop.tobii_license_key_store(device, Configuration.TOBII_APPLICATION_KEY);

            if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                if (!trackerNotFound)
                {
                    trackerNotFound = true;
                    UnityEngine.Debug.Log("Error: Device in list but not responding: " + status);
                }
                return false;
            }

            tobii_device_info_t deviceInfo;
            status = Interop.tobii_get_device_info(device, out deviceInfo);
            Assert(status);

            serialNumber = deviceInfo.serial_number;
            model = deviceInfo.model;

            // Setting the context makes HasTracker true, which stops the CheckTrackerConnected
            // retries.
            deviceContext = device;

            frequencies = new List<float>();
            status = Interop.tobii_enumerate_output_frequencies(device, (hz, _) =>
            {
                frequencies.Add(hz);
                Debug.LogFormat("Frequency: {0} hz", hz);
            });
            Assert(status);
            if (frequencies.Count > 0)
            {
                // The highest reported rate is chosen, e.g. 90 Hz out of 30, 60 and 90.
                status = Interop.tobii_set_output_frequency(device, frequencies.Max());
                Assert(status);
            }

            workerThread = new Thread(WaitForCallbacks);
            workerThread.Start();
            return true;
        }

        /// <summary>
        /// Logs any status other than no error.
        /// </summary>
        private void Assert(tobii_error_t status)
        {
            // Logs only and never throws; callers check the status themselves wherever the outcome
            // changes the flow.
            if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
                Debug.LogErrorFormat("Tobii Error: {0}", status);
        }
    }
}

/*
 * Connects the program to a Tobii Pro tracker. Initialize searches once and reports a missing
 * tracker, then keeps searching every second until a tracker accepts the application key or Close
 * is called. Once a tracker is taken, its gaze samples arrive on the SDK's thread, where they are
 * merged, smoothed and time-corrected before being raised on the main thread. The ITobiiProSDK
 * members give the calibration proxy the tracker's screen-based calibration, which exists only
 * while a tracker is held.
 */
using SytaRen.Services;
using SytaRen.Unity;
using Extensions.Threading;
using System;
using UnityEngine;
using Zenject;
using ProSDK = global::Tobii.Research;

namespace SytaRen.EyeTracking.Tobii
{
	/// <summary>
	/// Eye tracker on the Tobii Pro SDK. Finds the first tracker (retrying every second), stores
	/// the application key on it and raises its gaze on the main thread; its calibration goes
	/// through <see cref="TobiiCalibrationProxy"/>.
	/// </summary>
	public class TobiiEyeTracker : IEyeTracker, ITobiiProSDK, IInitializable
	{
		/// <summary>
		/// SDK timestamps are in microseconds and a DateTime tick is 100 ns, so one microsecond is
		/// 10 ticks.
		/// </summary>
		private const int US_TO_TICKS = 10;

		[Inject]
		public Configuration Configuration { get; set; }

		[Inject]
		public EventManager EventManager { private get; set; }

		[Inject]
		public IAsyncRunner AsyncRunner { private get; set; }

		public event Action<Gaze> OnGazeReceived;

		/// <summary>
		/// The Pro SDK gaze stream carries no eye positions, so this is never raised.
		/// </summary>
		public event Action<Eye?, Eye?> OnEyesReceived;

		private readonly IUnityRunner runner;
		/// <summary>
		/// Averages the last 5 points and starts over when a point lies more than 0.05 of the
		/// screen from the current average.
		/// </summary>
		private readonly VectorSmoother gazeSmoother;
		private ProSDK.IEyeTracker tracker;
		private ProSDK.ScreenBasedCalibration calibration;
		/// <summary>
		/// These two flags make the log and the event fire only once per instance, not on every
		/// one-second retry.
		/// </summary>
		private bool trackerNotFound;
		private bool licenseRefused;
		private bool closed;

		public TobiiEyeTracker(IUnityRunner runner)
		{
			this.runner = runner;
			gazeSmoother = new VectorSmoother(5, .05f);
		}

		public void Initialize()
		{
			// When this first search fails, CheckTrackerConnected searches again at once and then
			// once per second.
			if(!FindTracker())
				EventManager.TriggerEvent(EventManager.Event.OnTrackerNotFound);

			CheckTrackerConnected();
		}

		private void CheckTrackerConnected()
		{
			// The retry stops once Close has run, a tracker is held, or a search succeeds.
			if(!closed && !HasTracker() && !FindTracker())
			{
				runner.RunInSeconds(() => CheckTrackerConnected(), 1);
			}
		}

		/// <summary>
		/// Takes the first tracker found. A tracker that refuses the application key is not used.
		/// </summary>
		private bool FindTracker()
		{
			var trackers = ProSDK.EyeTrackingOperations.FindAllEyeTrackers();
			if(trackers.Count == 0)
			{
				if(!trackerNotFound)
				{
					trackerNotFound = true;
					Debug.Log("Error: No device found");
				}
				return false;
			}

			var found = trackers[0];
			if(!found.TryApplyLicense(Configuration.TOBII_APPLICATION_KEY))
			{
				if(!licenseRefused)
				{
					licenseRefused = true;
					Debug.LogWarningFormat("No application key stored in build.");
					EventManager.TriggerEvent(EventManager.Event.OnTrackerInvalid);
				}
				return false;
			}

			// The tracker is kept only after the key is accepted, so HasTracker stays false for a
			// refused tracker.
			tracker = found;
			calibration = new ProSDK.ScreenBasedCalibration(tracker);
			tracker.GazeDataReceived += OnGazeData;
			Debug.LogFormat("Tobii tracker {0} ({1})", tracker.Model, tracker.SerialNumber);
			return true;
		}

		/// <summary>
		/// Runs on the SDK's thread: converts the sample and raises it on the main thread.
		/// </summary>
		private void OnGazeData(object sender, ProSDK.GazeDataEventArgs e)
		{
			Vector2? left = ConvertPoint(e.LeftEye.GazePoint);
			Vector2? right = ConvertPoint(e.RightEye.GazePoint);
			// Mean of both eyes, or the one eye seen. For example, left (0.4, 0.5) and right (0.6,
			// 0.5) give (0.5, 0.5).
			Vector2? point = left != null && right != null ? (left.Value + right.Value) / 2.0f : left ?? right;
			if(point == null)
				return;

			var now = DateTime.Now;
			// Shifts the arrival time back by the sample's age. A sample taken 8000 µs before the
			// SDK's current time gets now minus 80000 ticks, which is 8 ms earlier.
			var sampleTime = now.AddTicks((e.SystemTimeStamp - ProSDK.EyeTrackingOperations.GetSystemTimeStamp()) * US_TO_TICKS);
			var gaze = new Gaze(gazeSmoother.AddPoint(point.Value), left, right, sampleTime, now);
			gaze.LeftPupilSize = e.LeftEye.PupilDiameter;
			gaze.RightPupilSize = e.RightEye.PupilDiameter;
			runner.RunOnMain(() => OnGazeReceived?.Invoke(gaze));
		}

		private static Vector2? ConvertPoint(ProSDK.NormalizedPoint2D? point)
		{
			// Flips Y so that 0 is at the bottom, as Gaze expects.
			return point.HasValue ? new Vector2(point.Value.X, 1f - point.Value.Y) : (Vector2?)null;
		}

		public bool HasTracker()
		{
			return tracker != null;
		}

		public string GetModel()
		{
			return tracker?.Model;
		}

		public string GetSerialNumber()
		{
			return tracker?.SerialNumber;
		}

		public ICalibrationController GetCalibrationController()
		{
			// Each call builds a new proxy around this tracker and a fresh
			// ClientCalibrationController.
			return HasTracker() ? new TobiiCalibrationProxy(this, runner, new ClientCalibrationController(runner), AsyncRunner) : null;
		}

		public void Close()
		{
			// Set first, so that a pending retry in CheckTrackerConnected ends.
			closed = true;
			if(tracker != null)
			{
				tracker.GazeDataReceived -= OnGazeData;
				tracker = null;
				calibration = null;
			}
		}

		#region ITobiiProSDK

		public bool EnterCalibrationMode()
		{
			if(calibration == null)
				return false;
			calibration.EnterCalibrationMode();
			return true;
		}

		/// <summary>
		/// This and the following calls use calibration or tracker without a null check, so they
		/// need a tracker found and not yet closed.
		/// </summary>
		public ProSDK.CalibrationStatus CollectData(Vector2 point)
		{
			return calibration.CollectData(new ProSDK.NormalizedPoint2D(point.x, point.y));
		}

		public void DiscardCalibrationData(Vector2 point)
		{
			calibration.DiscardData(new ProSDK.NormalizedPoint2D(point.x, point.y));
		}

		public ProSDK.CalibrationResult ComputeAndApply()
		{
			return calibration.ComputeAndApply();
		}

		public ProSDK.DisplayArea GetDisplayArea()
		{
			return tracker.GetDisplayArea();
		}

		public void LeaveCalibrationMode()
		{
			calibration?.LeaveCalibrationMode();
		}

		#endregion
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Tobii.Research;
using UnityEngine;
using SytaRen.Extensions;
using System.Linq;
using System.Threading;
using SytaRen.Unity;
using SytaRen.TransferModel.Session;
using SytaRen.Utilities.Extensions;
using Extensions.Threading;
using CalibrationResult = SytaRen.TransferModel.Session.CalibrationResult;

namespace SytaRen.EyeTracking.Tobii
{

	/// <summary>
	/// Same role as the Stream Engine wrapper, but it drives calibration through the Tobii Pro SDK
	/// host.
	/// </summary>
	public class TobiiCalibrationProxy : ICalibrationListener, ICalibrationController
	{
		private ITobiiProSDK host;
		private IUnityRunner runner;
		/// <summary>
		/// A point counts as successful when its collection status is Success; below two thirds
		/// successful overall, the result is marked failed.
		/// </summary>
		private static readonly float POINT_SUCCESS_FRACTION = 2.0f / 3.0f;
		private static readonly float POINT_ACCURACY_THRESHOLD = 3.0f;
		private ICalibrationListener outer;
		private ICalibrationController controller;
		private IAsyncRunner asyncRunner;
		private bool hasRecalibrated;
		private Dictionary<Vector2, CalibrationStatus> pointStatuses;

		public TobiiCalibrationProxy(ITobiiProSDK host, IUnityRunner runner, ICalibrationController controller, IAsyncRunner asyncRunner)
		{
			this.host = host;
			this.runner = runner;
			this.controller = controller;
			this.asyncRunner = asyncRunner;
			pointStatuses = new Dictionary<Vector2, CalibrationStatus>();
			hasRecalibrated = false;
		}

		/// <summary>
		/// Called when calibration starts from one of the inner calibration controllers.
		/// No user feedback happens until calibration has started.
		/// </summary>
		public void OnCalibrationStarted()
		{
			hasRecalibrated = false;
			lock(pointStatuses) pointStatuses.Clear();
			outer.OnCalibrationStarted();
		}

		/// <summary>
		/// Called when a calibration point is on its way to a position.
		/// It can be called multiple times if the point moves along a path or
		/// changes its destination.
		/// </summary>
		/// <param name="destination">The position.</param>
		/// <param name="movingTime">The time it will take the point to move to the position.</param>
		public void OnCalibrationPointMoving(Vector2 destination, float movingTime)
		{
			outer.OnCalibrationPointMoving(destination, movingTime);
		}

		/// <summary>
		/// Called when a point has reached its position and sampling is about to start.
		/// </summary>
		/// <param name="screenPos">The position.</param>
		/// <param name="index">The zero based index of the point.</param>
		public void OnCalibrationSampleStart(Vector2 screenPos, int index, Action onDone)
		{
			// The outer listener gets onDone right away, so the point's timing does not wait on
			// this thread.
			new Thread(() => CollectDataAsync(screenPos)).Start();
			outer.OnCalibrationSampleStart(screenPos, index, onDone);
		}

		private void CollectDataAsync(Vector2 screenPos)
		{
			var status = host.CollectData(screenPos);
			// Collection threads write concurrently, so access is locked; a repeated position
			// overwrites its earlier status.
			lock(pointStatuses)
				pointStatuses[screenPos] = status;
		}


		/// <summary>
		/// Called when a point is leaving its position and sampling is finished at that position
		/// </summary>
		public void OnCalibrationSampleEnd(int index)
		{
			outer.OnCalibrationSampleEnd(index);
		}


		/// <summary>
		/// Called when calibration is complete
		/// </summary>
		public void OnCalibrationEnd()
		{
			lock(pointStatuses) UnityDebug.LogMethod(pointStatuses.BuildString(t => $"[{t.Key.x},{t.Key.y}]: {t.Value}", "\n"));
			outer.OnCalibrationEnd();
		}

		/// <summary>
		/// Called when calibration has been computed and applied
		/// </summary>
		public void OnCalibrationResult(CalibrationResult isNull)
		{
			asyncRunner.RunAsync(runner.GetMono(), OnCalibrationResultAsync);
		}

		private void OnCalibrationResultAsync()
		{
			// Starts as a failed, empty result, so that the exceptions caught below still yield
			// something to report.
			var abstResult = new CalibrationResult()
			{
				WasSuccess = false,
				Score = 0,
				PointAccuracies = new CalibrationResult.Point[0]
			};
			try
			{
				var tobiiResult = host.ComputeAndApply();
				var displayArea = host.GetDisplayArea();
				abstResult = tobiiResult.ToAbstraction(displayArea);
				Debug.LogFormat("Calibration Points:\n{0}", abstResult.PointAccuracies.BuildString(p => $"{p.Coordinates} -> {p.Accuracy}", "\n"));
				// Points whose collection failed and that the device did not report are added with
				// a float.MaxValue accuracy, so they count as invalid and get retried.
				var pointsMissedByTobii = pointStatuses
					.Where(kv => kv.Value == CalibrationStatus.Failure && !abstResult.PointAccuracies.Any(a => a.Coordinates.Equals(kv.Key.ToJsonVector())))
					.Select(kv => new CalibrationResult.Point(kv.Key.ToJsonVector(), float.MaxValue));
				lock(pointStatuses) abstResult.PointAccuracies = abstResult.PointAccuracies.Union(pointsMissedByTobii).ToArray();
			}
			catch(System.IO.FileNotFoundException e)
			{
				Debug.LogWarningFormat(e.ToString());
			}
			catch(NotInCalibrationModeException e)
			{
				Debug.LogWarningFormat(e.ToString());
			}
			var invalidPoints = InvalidCalibrationPoints(abstResult);
			if(!hasRecalibrated && invalidPoints.Count() > 0)
			{
				// Deferred LINQ: the same enumeration is used both for the discards and later on
				// the main thread.
				var points = invalidPoints.Select(p => p.Coordinates.ToUnityVector());
				foreach(var point in points)
				{
					host.DiscardCalibrationData(point);
				}
				hasRecalibrated = true;
				runner.RunOnMain(() => controller.RecalibratePoints(points));
			}
			else
			{
				host.LeaveCalibrationMode();
                // With no collected statuses, the result is treated as failed instead of dividing
                // by zero in TooManyFailed.
                if (pointStatuses.Count == 0 || TooManyFailed())
                {
                    abstResult.WasSuccess = false;
                }
				runner.RunOnMain(() => outer.OnCalibrationResult(abstResult));
			}
		}

		private bool TooManyFailed()
		{
			int numSuccess;
			lock(pointStatuses) numSuccess = pointStatuses.Count(p => p.Value == CalibrationStatus.Success);
			var numPoints = (float)pointStatuses.Count;
			// Example: 5 successes out of 9 gives 0.56, which is below 0.67, so the calibration
			// fails.
			return (numSuccess / numPoints) < POINT_SUCCESS_FRACTION;
		}

		private IEnumerable<CalibrationResult.Point> InvalidCalibrationPoints(CalibrationResult result)
		{
			return result.PointAccuracies.Where(p => p.Accuracy > POINT_ACCURACY_THRESHOLD);
		}

		/// <summary>
		/// True if controller is currently running calibration.
		/// </summary>
		public bool IsCalibrating { get { return controller.IsCalibrating; } }

		/// <summary>
		/// Starts calibration.
		/// </summary>
		/// <param name="numPoints">The number of calibration points.</param>
		/// <param name="listener">A listener who will receive information about the different stages of the calibration.</param>
		public bool StartCalibration(int numPoints, ICalibrationListener listener)
		{
			outer = listener;
			var started = false;
			try
			{
				// Exceptions from entering calibration mode are logged and treated as not started.
				started = host.EnterCalibrationMode();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
            var innerReturn = false;
            if (started)
			{   //proxy is now listener
				innerReturn = controller.StartCalibration(numPoints, this);
			}
			return started && innerReturn;
		}

		public void RecalibratePoints(IEnumerable<Vector2> redoPoints)
		{
			throw new NotSupportedException();
		}
	}
}

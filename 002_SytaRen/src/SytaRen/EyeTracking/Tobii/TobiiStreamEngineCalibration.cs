using SytaRen.Extensions;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.Session;
using SytaRen.Unity;
using SytaRen.Utilities.Extensions;
using Extensions.Threading;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Tobii.StreamEngine;
using UnityEngine;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using Debug = UnityEngine.Debug;
using System.Collections;

namespace SytaRen.EyeTracking.Tobii
{

	/// <summary>
	/// Wraps an inner calibration controller and listens to it itself, collecting gaze data through
	/// Stream Engine at each point and forwarding every stage to the outer listener.
	/// </summary>
	public class TobiiStreamEngineCalibration : ICalibrationListener, ICalibrationController
	{
		private nint apiContext;
		private nint deviceContext;
		private IUnityRunner runner;
		/// <summary>
		/// With 9 points, (int)(9 * 2/3) gives 6, so at least 6 points must remain after filtering
		/// for success.
		/// </summary>
		private static readonly float POINT_SUCCESS_FRACTION = 2.0f / 3.0f;
		/// <summary>
		/// Points whose accuracy value is above this are sampled again once.
		/// </summary>
		private static readonly float POINT_ACCURACY_THRESHOLD = 3.0f;
		/// <summary>
		/// After the one retry, only points above this value may be dropped, and only as many as
		/// keep the count at the success minimum.
		/// </summary>
		private static readonly float POINT_DISCARD_THRESHOLD = 5.0f;
		private ICalibrationController controller;
		private ICalibrationListener outer;
		private IAsyncRunner asyncRunner;
		private bool hasRecalibrated;
		private enum CalibrationStatus
		{
			UnInitialized,
			Success,
			Failed
		}

		private bool calibrationStopped;
		private Vector2 screenSizeCM;
		private List<Vector2> pointPosition;
		private EventManager EventManager;
		private IScreenController ScreenController;

		public TobiiStreamEngineCalibration(nint apiContext, nint deviceContext, IUnityRunner runner, ICalibrationController controller, Vector2 screenSizeCM, EventManager eventManager, IScreenController screenController, IAsyncRunner asyncRunner)
		{
			this.apiContext = apiContext;
			this.deviceContext = deviceContext;
			this.runner = runner;
			this.controller = controller;
			// Holds the screen position of each point by its index; its Count is the expected
			// number of points when scoring.
			pointPosition = new List<Vector2>(9);
			hasRecalibrated = false;
			this.screenSizeCM = screenSizeCM;
			EventManager = eventManager;
			ScreenController = screenController;
			this.asyncRunner = asyncRunner;
		}

		/// <summary>
		/// Called when calibration starts from one of the inner calibration controllers.
		/// No user feedback happens until calibration has started.
		/// </summary>
		public void OnCalibrationStarted()
		{
			pointPosition.Clear();
			hasRecalibrated = false;
			calibrationStopped = false;
			// Subscribed only for the duration of a calibration; OnCalibrationEnd removes it.
			EventManager.SubscribeTo(EventManager.Event.OnTrackerConnectionLost, OnTrackerConnectionLost);
			outer.OnCalibrationStarted();
		}

		private void OnTrackerConnectionLost()
		{
			// Guards against stopping twice when the loss event is raised here and also by the
			// event manager.
			if(!calibrationStopped)
			{
				calibrationStopped = true;
				(controller as ClientCalibrationController).StopCalibration();
			}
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
			// Set by index so that a retried point overwrites its slot instead of adding a
			// duplicate.
			pointPosition.Set(index, screenPos);
			outer.OnCalibrationSampleStart(screenPos, index, null);
			// Collection blocks, so it runs off the main thread, and the inner controller is told
			// the point is done only once it finishes, whatever the status.
			asyncRunner.RunAsync(runner.GetMono(), () => CollectDataAsync(screenPos),
				status =>
				{
					onDone?.Invoke();
				});
		}

		private CalibrationStatus CollectDataAsync(Vector2 screenPos)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			var status = Interop.tobii_calibration_collect_data_2d(deviceContext, screenPos.x, screenPos.y);
			UnityDebug.LogVariables(sw.ElapsedMilliseconds, status);
			if(status == tobii_error_t.TOBII_ERROR_NO_ERROR)
				return CalibrationStatus.Success;
			else
				return CalibrationStatus.Failed;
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
			EventManager.UnSubscribeTo(EventManager.Event.OnTrackerConnectionLost, OnTrackerConnectionLost);
			outer.OnCalibrationEnd();
		}

		/// <summary>
		/// Called when calibration has been computed and applied
		/// </summary>
		public void OnCalibrationResult(CalibrationResult isNull)
		{
			// After a stop caused by connection loss, no result is computed; the calibration
			// screen is locked instead.
			if(!calibrationStopped)
			{
				asyncRunner.RunAsync(runner.GetMono(), OnCalibrationResultAsync);
			}
			else
			{
				if(ScreenController.GetCurrentScreen() is GuiCalibration)
				{
					Debug.Log("Securing GuiCalibration");
					ScreenController.SecureScreen<GuiCalibration>();
				}
				else
				{
					Debug.LogError("Current screen was " + ScreenController.GetCurrentScreen().name + " expected GuiCalibration");
				}
			}
		}

		private void OnCalibrationResultAsync()
		{
			tobii_error_t status = Interop.tobii_calibration_compute_and_apply(deviceContext);
			tobii_display_area_t displayArea = new tobii_display_area_t();
			// This status is taken to mean the tracker is gone, so the loss is reported and the
			// calibration screen pushed again.
			if(status == tobii_error_t.TOBII_ERROR_OPERATION_FAILED)
			{
				Debug.LogError("Calibration while disconnected.");
				runner.RunOnMain(() =>
				{
					EventManager.TriggerEventNextFrame(EventManager.Event.OnTrackerConnectionLost);
					EventManager.TriggerEventNextFrame(EventManager.Event.InvokeTransition, null, ScreenTransition.CreatePushTransition<GuiCalibration>());
					OnTrackerConnectionLost();
				});
				// The stop command is not sent to the device in this path.
				return;//Do not send stop command				
			}
			Assert(status); // Still just connected
			status = Interop.tobii_get_display_area(deviceContext, ref displayArea);
			Assert(status);

			// Calculate score
			byte[] rawData;
			status = Interop.tobii_calibration_retrieve(deviceContext, out rawData);
			Assert(status);
			List<tobii_calibration_point_data_t> points;
			// Without retrieved data no point is reported, so every point counts as missing.
			if(status == tobii_error_t.TOBII_ERROR_NO_ERROR)
				Assert(Interop.tobii_calibration_parse(apiContext, rawData, out points));
			else
				points = new List<tobii_calibration_point_data_t>();
			// Converts the device's per-point data into accuracies, using the display area and
			// screen size in centimetres.
			var abstResult = points.ToAbstraction(displayArea, pointPosition.Count, screenSizeCM);

			//Invalid Points
			var validPoints = (abstResult.PointAccuracies.Select(p => p.Coordinates.ToUnityVector())).ToList();
			// A point counts as missing when no reported point lies within 0.01 of it, so a point
			// the device dropped is still retried.
			var missingPoints = pointPosition.Where(v => validPoints.All(p => (p - v).magnitude > 0.01f)).ToList();
			var invalidPoints = InvalidCalibrationPoints(abstResult).ToList();
			var redoPoints = invalidPoints.Union(missingPoints).ToList();
			// Only one retry round is allowed; the second time the result is passed through to the
			// final scoring.
			if(!hasRecalibrated && redoPoints.Count() > 0)
			{
				var toDiscard = redoPoints;
				// Bad points are dropped and their data discarded before sampling again, so that
				// the old samples do not mix with the new ones.
				RemovePoints(abstResult, toDiscard);
				hasRecalibrated = true;
				// The recalibration is started on the main thread, and its result re-enters this
				// method with hasRecalibrated set.
				runner.RunOnMain(() => controller.RecalibratePoints(toDiscard));
			}
			else
			{
				var minNumPoints = (int)(pointPosition.Count * POINT_SUCCESS_FRACTION);
				var numPoints = abstResult.PointAccuracies.Length;
				if(numPoints < minNumPoints)
				{
					abstResult.WasSuccess = false;
				}
				else
				{
					abstResult.WasSuccess = true;
					// Worst points first, so Take keeps the best ones. Example: 9 points with a
					// minimum of 6 leaves up to 3 discards, and only those above the discard
					// threshold are removed.
					var pointsByAccuracy = abstResult.PointAccuracies.OrderByDescending(p => p.Accuracy).ToList();
					var toDiscard = pointsByAccuracy.Where(p => p.Accuracy > POINT_DISCARD_THRESHOLD).Take(numPoints - minNumPoints).Select(p => p.Coordinates.ToUnityVector()).ToList();
					RemovePoints(abstResult, toDiscard);
				}
				// Stop is sent only when the result is final, never before a retry.
				status = Interop.tobii_calibration_stop(deviceContext);
				Assert(status);
				runner.RunOnMain(() => outer.OnCalibrationResult(abstResult));
			}

			UnityDebug.LogMethod(JsonConvert.SerializeObject(abstResult));
		}

		private void RemovePoints(CalibrationResult abstResult, List<Vector2> toDiscard)
		{
			// Exact float comparison is avoided because the coordinates pass through a conversion
			// between vector types.
			abstResult.PointAccuracies = abstResult.PointAccuracies.Where(p => !toDiscard.Any(jv => Mathf.Approximately(jv.x, p.Coordinates.X) && Mathf.Approximately(jv.y, p.Coordinates.Y))).ToArray();
            // The score is recalculated from the points that remain.
            abstResult.RecalculateScore();
			foreach(var v in toDiscard)
			{
				var status = Interop.tobii_calibration_discard_data_2d(deviceContext, v.x, v.y);
				Assert(status);
			}
			// Recomputed after discarding so that the applied calibration leaves out the removed
			// points.
			var status2 = Interop.tobii_calibration_compute_and_apply(deviceContext);
			Assert(status2);
		}

		private IEnumerable<Vector2> InvalidCalibrationPoints(CalibrationResult abstResult)
		{
			return abstResult.PointAccuracies.Where(p => p.Accuracy > POINT_ACCURACY_THRESHOLD).Select(p => p.Coordinates.ToUnityVector());
		}
		private IEnumerable<Vector2> DiscardableCalibrationPoints(CalibrationResult abstResult)
		{
			return abstResult.PointAccuracies.Where(p => p.Accuracy > POINT_DISCARD_THRESHOLD).Select(p => p.Coordinates.ToUnityVector());
		}

		/// <summary>
		/// Only logs; errors do not stop the flow.
		/// </summary>
		private void Assert(tobii_error_t status)
		{
			if(status != tobii_error_t.TOBII_ERROR_NO_ERROR)
			{
				Debug.LogErrorFormat("Tobii Error: {0}", status);
			}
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
			// The inner controller is started only if the device entered calibration for both
			// eyes.
			var status = Interop.tobii_calibration_start(deviceContext, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
			bool innerReturn = false;
			if(status == tobii_error_t.TOBII_ERROR_NO_ERROR)
			{
				//proxy is now listener
				innerReturn = controller.StartCalibration(numPoints, this);
			}
			return status == tobii_error_t.TOBII_ERROR_NO_ERROR && innerReturn;
		}

		public void RecalibratePoints(IEnumerable<Vector2> redoPoints)
		{
			throw new NotSupportedException();
		}
	}
}

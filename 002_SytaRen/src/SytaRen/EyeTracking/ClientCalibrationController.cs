using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Unity;
using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Moves through the calibration points on the main thread: each point moves into place,
	/// is sampled until the listener calls onDone, and ends; after the last point the calibration
	/// ends and the listener gets a null result to compute its own. Points are in 0..1 display
	/// coordinates, spread over a grid.
	/// </summary>
	public class ClientCalibrationController : ICalibrationController
	{
		/// <summary>
		/// Seconds a point takes to move to its position.
		/// </summary>
		private const float MOVING_TIME = 1f;
		private const float MARGIN = 0.1f;

		private readonly IUnityRunner runner;
		private ICalibrationListener listener;
		private List<Vector2> points;
		private bool stopped;

		public bool IsCalibrating { get; private set; }

		public ClientCalibrationController(IUnityRunner runner)
		{
			this.runner = runner;
		}

		public bool StartCalibration(int numPoints, ICalibrationListener listener)
		{
			if(IsCalibrating || numPoints < 1)
				return false;
			this.listener = listener;
			points = GetPoints(numPoints);
			stopped = false;
			IsCalibrating = true;
			listener.OnCalibrationStarted();
			RunPoints(new Queue<int>(Enumerable.Range(0, points.Count)));
			return true;
		}

		public void RecalibratePoints(IEnumerable<Vector2> redoPoints)
		{
			var indices = redoPoints.Select(p => points.FindIndex(q => (q - p).magnitude < 0.01f)).Where(i => i >= 0).Distinct();
			stopped = false;
			IsCalibrating = true;
			RunPoints(new Queue<int>(indices));
		}

		/// <summary>
		/// Ends the running calibration; the listener gets the end and a null result.
		/// </summary>
		public void StopCalibration()
		{
			if(!IsCalibrating)
				return;
			stopped = true;
			Finish();
		}

		private void RunPoints(Queue<int> remaining)
		{
			if(stopped)
				return;
			if(remaining.Count == 0)
			{
				Finish();
				return;
			}
			int index = remaining.Dequeue();
			Vector2 position = points[index];
			listener.OnCalibrationPointMoving(position, MOVING_TIME);
			runner.RunInSeconds(() =>
			{
				if(stopped)
					return;
				bool done = false;
				listener.OnCalibrationSampleStart(position, index, () => runner.RunOnMain(() =>
				{
					// Only the first call counts, and none after a stop.
					if(done || stopped)
						return;
					done = true;
					listener.OnCalibrationSampleEnd(index);
					RunPoints(remaining);
				}));
			}, MOVING_TIME);
		}

		private void Finish()
		{
			IsCalibrating = false;
			listener.OnCalibrationEnd();
			listener.OnCalibrationResult(null);
		}

		/// <summary>
		/// numPoints points on a grid of ceil(sqrt(n)) columns between the margins, row by row.
		/// </summary>
		private static List<Vector2> GetPoints(int numPoints)
		{
			int columns = (int)Math.Ceiling(Math.Sqrt(numPoints));
			int rows = (int)Math.Ceiling(numPoints / (double)columns);
			var result = new List<Vector2>(numPoints);
			for(int i = 0; i < numPoints; i++)
			{
				result.Add(new Vector2(GridPosition(i % columns, columns), GridPosition(i / columns, rows)));
			}
			return result;
		}

		private static float GridPosition(int cell, int cells)
		{
			return cells == 1 ? 0.5f : MARGIN + (1f - 2 * MARGIN) * cell / (cells - 1);
		}
	}
}

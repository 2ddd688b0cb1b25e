using System.Collections.Generic;
using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Runs a calibration and reports its stages to a listener.
	/// </summary>
	public interface ICalibrationController
	{
		bool IsCalibrating { get; }

		/// <summary>
		/// Starts a calibration of numPoints points; false if it could not start.
		/// </summary>
		bool StartCalibration(int numPoints, ICalibrationListener listener);

		/// <summary>
		/// Samples the given points of the running calibration again.
		/// </summary>
		void RecalibratePoints(IEnumerable<Vector2> redoPoints);
	}
}

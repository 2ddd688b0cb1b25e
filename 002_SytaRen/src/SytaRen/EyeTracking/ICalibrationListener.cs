using System;
using SytaRen.TransferModel.Session;
using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Receives the stages of a calibration from an <see cref="ICalibrationController"/>.
	/// </summary>
	public interface ICalibrationListener
	{
		void OnCalibrationStarted();

		/// <summary>
		/// A point is on its way to destination and gets there in movingTime seconds.
		/// </summary>
		void OnCalibrationPointMoving(Vector2 destination, float movingTime);

		/// <summary>
		/// A point has reached screenPos; sampling of point index starts. onDone (may be null) is
		/// called once the sampling is done.
		/// </summary>
		void OnCalibrationSampleStart(Vector2 screenPos, int index, Action onDone);

		void OnCalibrationSampleEnd(int index);

		void OnCalibrationEnd();

		/// <summary>
		/// The computed result; null from a controller that does not compute one itself.
		/// </summary>
		void OnCalibrationResult(CalibrationResult result);
	}
}

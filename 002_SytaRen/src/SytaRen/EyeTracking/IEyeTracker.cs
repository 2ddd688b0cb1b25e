using System;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// An eye tracker device. Gaze and eye events are raised on the main thread.
	/// </summary>
	public interface IEyeTracker
	{
		/// <summary>
		/// Raised for every gaze sample that has a position on the screen.
		/// </summary>
		event Action<Gaze> OnGazeReceived;

		/// <summary>
		/// Raised with the position of each eye in the tracking box; null for an eye not seen.
		/// </summary>
		event Action<Eye?, Eye?> OnEyesReceived;

		bool HasTracker();

		string GetModel();

		string GetSerialNumber();

		/// <summary>
		/// The calibration for this tracker, or null when there is no tracker to calibrate.
		/// </summary>
		ICalibrationController GetCalibrationController();

		void Close();
	}
}

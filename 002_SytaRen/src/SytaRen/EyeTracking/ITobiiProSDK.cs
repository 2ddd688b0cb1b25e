using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// The calibration calls of a tracker on the Tobii Pro SDK; points are in 0..1 display
	/// coordinates.
	/// </summary>
	public interface ITobiiProSDK
	{
		bool EnterCalibrationMode();

		global::Tobii.Research.CalibrationStatus CollectData(Vector2 point);

		void DiscardCalibrationData(Vector2 point);

		global::Tobii.Research.CalibrationResult ComputeAndApply();

		global::Tobii.Research.DisplayArea GetDisplayArea();

		void LeaveCalibrationMode();
	}
}

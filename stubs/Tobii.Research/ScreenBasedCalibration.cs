// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System.Collections.Generic;

namespace Tobii.Research
{
	/// <summary>
	/// Calibration of a screen based tracker. The stand-in collects no gaze: every point fails and
	/// the result has no points.
	/// </summary>
	public class ScreenBasedCalibration
	{
		private readonly IEyeTracker eyeTracker;
		private bool inCalibrationMode;

		public ScreenBasedCalibration(IEyeTracker eyeTracker)
		{
			this.eyeTracker = eyeTracker;
		}

		public void EnterCalibrationMode()
		{
			inCalibrationMode = true;
		}

		public CalibrationStatus CollectData(NormalizedPoint2D point)
		{
			CheckMode();
			return CalibrationStatus.Failure;
		}

		public void DiscardData(NormalizedPoint2D point)
		{
			CheckMode();
		}

		public CalibrationResult ComputeAndApply()
		{
			CheckMode();
			return new CalibrationResult(CalibrationStatus.Failure, new List<CalibrationPoint>());
		}

		public void LeaveCalibrationMode()
		{
			inCalibrationMode = false;
		}

		private void CheckMode()
		{
			if(!inCalibrationMode)
				throw new NotInCalibrationModeException();
		}
	}
}

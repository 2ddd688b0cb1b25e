// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System;

namespace Tobii.Research
{
	/// <summary>Thrown by a calibration call made outside calibration mode.</summary>
	public class NotInCalibrationModeException : Exception
	{
		public NotInCalibrationModeException() : base("The eye tracker is not in calibration mode.")
		{
		}
	}
}

// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System.Collections.Generic;

namespace Tobii.Research
{
	public class CalibrationResult
	{
		public CalibrationStatus Status { get; }
		public List<CalibrationPoint> CalibrationPoints { get; }

		public CalibrationResult(CalibrationStatus status, List<CalibrationPoint> calibrationPoints)
		{
			Status = status;
			CalibrationPoints = calibrationPoints;
		}
	}
}

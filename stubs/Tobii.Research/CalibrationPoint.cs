// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System.Collections.Generic;

namespace Tobii.Research
{
	/// <summary>A calibration point and the places each eye's gaze was mapped to while it was shown.</summary>
	public class CalibrationPoint
	{
		public NormalizedPoint2D Position { get; }
		public List<NormalizedPoint2D> LeftEyeSamples { get; }
		public List<NormalizedPoint2D> RightEyeSamples { get; }

		public CalibrationPoint(NormalizedPoint2D position, List<NormalizedPoint2D> leftEyeSamples, List<NormalizedPoint2D> rightEyeSamples)
		{
			Position = position;
			LeftEyeSamples = leftEyeSamples;
			RightEyeSamples = rightEyeSamples;
		}
	}
}

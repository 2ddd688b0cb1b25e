// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System;

namespace Tobii.Research
{
	public class GazeDataEventArgs : EventArgs
	{
		public EyeData LeftEye { get; }
		public EyeData RightEye { get; }
		/// <summary>When the sample was taken, on the clock of <see cref="EyeTrackingOperations.GetSystemTimeStamp"/> (µs).</summary>
		public long SystemTimeStamp { get; }

		public GazeDataEventArgs(EyeData leftEye, EyeData rightEye, long systemTimeStamp)
		{
			LeftEye = leftEye;
			RightEye = rightEye;
			SystemTimeStamp = systemTimeStamp;
		}
	}
}

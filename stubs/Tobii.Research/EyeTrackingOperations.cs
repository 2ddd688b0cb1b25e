// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System.Collections.Generic;
using System.Diagnostics;

namespace Tobii.Research
{
	public static class EyeTrackingOperations
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>No eye tracker is attached, so the list is always empty.</summary>
		public static List<IEyeTracker> FindAllEyeTrackers()
		{
			return new List<IEyeTracker>();
		}

		/// <summary>Microseconds on the clock the gaze samples are stamped with.</summary>
		public static long GetSystemTimeStamp()
		{
			return clock.ElapsedTicks * 1000000L / Stopwatch.Frequency;
		}
	}
}

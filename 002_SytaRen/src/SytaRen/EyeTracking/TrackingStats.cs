namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Latency of the received samples in milliseconds (arrival minus sample time); all zero when
	/// no sample has arrived.
	/// </summary>
	public class TrackingStats
	{
		public double Average { get; }
		public double Min { get; }
		public double Max { get; }
		public double StdDev { get; }

		public TrackingStats()
		{
		}

		public TrackingStats(double average, double min, double max, double stdDev)
		{
			Average = average;
			Min = min;
			Max = max;
			StdDev = stdDev;
		}

		public override string ToString()
		{
			return string.Format("TrackingStats[Average={0:0.0} ms, Min={1:0.0} ms, Max={2:0.0} ms, StdDev={3:0.0} ms]", Average, Min, Max, StdDev);
		}
	}
}

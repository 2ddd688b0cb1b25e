using System;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Where one eye is in the tracker's box (0..1 on each axis) at a moment.
	/// </summary>
	public struct Eye
	{
		public float X { get; }
		public float Y { get; }
		public float Z { get; }
		public DateTime TimeStamp { get; }

		public Eye(float x, float y, float z, DateTime timeStamp)
		{
			X = x;
			Y = y;
			Z = z;
			TimeStamp = timeStamp;
		}
	}
}

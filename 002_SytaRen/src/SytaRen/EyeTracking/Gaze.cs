using System;
using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// One gaze sample: the point on the screen (0..1, origin bottom left), each eye's own point
	/// where it was seen, the pupil sizes in mm, when the tracker took it and when it arrived here.
	/// </summary>
	public class Gaze
	{
		public Vector2 Point { get; }
		public Vector2? Left { get; }
		public Vector2? Right { get; }
		public DateTime TimeStamp { get; }
		public DateTime ArrivalTimeStamp { get; }
		public float? LeftPupilSize { get; set; }
		public float? RightPupilSize { get; set; }

		public Gaze(Vector2 point, Vector2? left, Vector2? right, DateTime timeStamp, DateTime arrivalTimeStamp)
		{
			Point = point;
			Left = left;
			Right = right;
			TimeStamp = timeStamp;
			ArrivalTimeStamp = arrivalTimeStamp;
		}
	}
}

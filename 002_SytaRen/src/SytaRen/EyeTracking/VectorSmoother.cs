using System.Collections.Generic;
using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Moving average over the last points. A point further than the jump distance from the
	/// current average (a saccade) starts the average over, so smoothing never drags the point
	/// across the jump.
	/// </summary>
	public class VectorSmoother
	{
		private readonly int windowSize;
		private readonly float jumpDistance;
		private readonly Queue<Vector2> window;
		private Vector2 sum;

		public VectorSmoother(int windowSize, float jumpDistance)
		{
			this.windowSize = windowSize;
			this.jumpDistance = jumpDistance;
			window = new Queue<Vector2>(windowSize);
		}

		/// <summary>
		/// Adds a point and returns the smoothed point.
		/// </summary>
		public Vector2 AddPoint(Vector2 point)
		{
			if(window.Count > 0 && (point - sum / window.Count).magnitude > jumpDistance)
			{
				window.Clear();
				sum = Vector2.zero;
			}
			window.Enqueue(point);
			sum += point;
			if(window.Count > windowSize)
				sum -= window.Dequeue();
			return sum / window.Count;
		}
	}
}

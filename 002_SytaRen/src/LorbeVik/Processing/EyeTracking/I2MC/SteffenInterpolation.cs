/*
 * Supplies the interpolation step I2MC runs before weighting, returning the given sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorbeVik.Processing.EyeTracking.I2MC
{
	public class SteffenInterpolation
	{
		public static IEnumerable<IGazePoint> Interpolate(IEnumerable<IGazePoint> points, int windowtimeMs, int freq)
		{
			return points;
		}
	}
}

using System.Numerics;

namespace LorbeVik.Processing.EyeTracking
{
	/// <summary>
	/// One gaze sample for the fixation detectors: its time span in seconds and the gaze position
	/// of each eye and of both eyes averaged, null where that eye had no valid position.
	/// </summary>
	public interface IGazePoint
	{
		float StartTime { get; }
		float EndTime { get; }

		Vector2? GetAvgCoords();
		Vector2? GetLeftCoords();
		Vector2? GetRightCoords();
	}
}

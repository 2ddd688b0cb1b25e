using System;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// An object on the screen that reacts to being looked at.
	/// </summary>
	public interface IGazeable
	{
		void OnGazeHoverStart(DateTime timestamp);

		/// <summary>
		/// Called for every gaze sample that stays on the object.
		/// </summary>
		void OnGazeHover(DateTime timestamp);

		void OnGazeHoverExit();
	}
}

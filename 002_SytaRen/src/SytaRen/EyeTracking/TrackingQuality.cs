using UnityEngine;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Part of the gaze pipeline bound in DRASATORInstaller beside <see cref="GazeHandler"/>. Nothing
	/// in the program asks it for anything.
	/// </summary>
	public class TrackingQuality : MonoBehaviour
	{
	}
}

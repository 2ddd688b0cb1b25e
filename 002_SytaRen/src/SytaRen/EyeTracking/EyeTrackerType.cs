namespace SytaRen.EyeTracking
{
	/// <summary>
	/// The tracker named by "Tracker" in config.cfg. The first value is the default for a value
	/// that does not parse.
	/// </summary>
	public enum EyeTrackerType
	{
		Tobii,
		TobiiStreamEngine,
		NoEyeTracker
	}
}

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Whether a tracker can be calibrated: None for no tracker, Optional when reading may start
	/// without a calibration.
	/// </summary>
	public enum CalibrationType
	{
		None,
		Optional
	}
}

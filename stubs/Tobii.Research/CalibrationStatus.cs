// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
namespace Tobii.Research
{
	public enum CalibrationStatus
	{
		Failure,
		Success
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public enum tobii_license_validation_result_t
	{
		TOBII_LICENSE_VALIDATION_RESULT_OK,
		TOBII_LICENSE_VALIDATION_RESULT_INVALID
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public enum tobii_calibration_point_status_t
	{
		TOBII_CALIBRATION_POINT_STATUS_FAILED_OR_INVALID,
		TOBII_CALIBRATION_POINT_STATUS_VALID_BUT_NOT_USED_IN_CALIBRATION,
		TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION
	}
}

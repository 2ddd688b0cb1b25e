// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	/// <summary>One calibration point (0..1 display coordinates) and where each eye's gaze was mapped.</summary>
	public struct tobii_calibration_point_data_t
	{
		public TobiiVector2 point_xy;
		public tobii_calibration_point_status_t left_status;
		public TobiiVector2 left_mapping_xy;
		public tobii_calibration_point_status_t right_status;
		public TobiiVector2 right_mapping_xy;
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct tobii_gaze_data_t
	{
		public long timestamp_tracker_us;
		public tobii_gaze_data_eye_t left;
		public tobii_gaze_data_eye_t right;
	}
}

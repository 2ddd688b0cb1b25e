// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct tobii_user_position_guide_t
	{
		public long timestamp_us;
		public tobii_validity_t left_position_validity;
		public TobiiVector3 left_position_normalized_xyz;
		public tobii_validity_t right_position_validity;
		public TobiiVector3 right_position_normalized_xyz;
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct tobii_timesync_data_t
	{
		public long system_start_us;
		public long system_end_us;
		public long tracker_us;
	}
}

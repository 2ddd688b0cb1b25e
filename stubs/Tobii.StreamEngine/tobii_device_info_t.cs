// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct tobii_device_info_t
	{
		public string serial_number;
		public string model;
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	/// <summary>The display's corners in millimetres, relative to the tracker.</summary>
	public struct tobii_display_area_t
	{
		public TobiiVector3 top_left_mm_xyz;
		public TobiiVector3 top_right_mm_xyz;
		public TobiiVector3 bottom_left_mm_xyz;
	}
}

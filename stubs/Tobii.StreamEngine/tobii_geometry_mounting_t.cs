// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	/// <summary>How the tracker is mounted; only handed back to tobii_calculate_display_area_basic.</summary>
	public struct tobii_geometry_mounting_t
	{
	}
}

// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct tobii_gaze_data_eye_t
	{
		public tobii_validity_t gaze_point_validity;
		/// <summary>Gaze point on the display, 0..1 from the top left corner.</summary>
		public TobiiVector2 gaze_point_on_display_normalized_xy;
		public tobii_validity_t pupil_validity;
		public float pupil_diameter_mm;
	}
}

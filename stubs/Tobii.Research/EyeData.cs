// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
namespace Tobii.Research
{
	/// <summary>One eye in a gaze sample; null values where the eye was not seen.</summary>
	public class EyeData
	{
		public NormalizedPoint2D? GazePoint { get; }
		public float? PupilDiameter { get; }

		public EyeData(NormalizedPoint2D? gazePoint, float? pupilDiameter)
		{
			GazePoint = gazePoint;
			PupilDiameter = pupilDiameter;
		}
	}
}

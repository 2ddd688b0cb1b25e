// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
namespace Tobii.Research
{
	/// <summary>A point on the display area, 0..1 from the top left corner.</summary>
	public struct NormalizedPoint2D
	{
		public float X { get; }
		public float Y { get; }

		public NormalizedPoint2D(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}

// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
namespace Tobii.Research
{
	/// <summary>The display's size in millimetres.</summary>
	public class DisplayArea
	{
		public float Width { get; }
		public float Height { get; }

		public DisplayArea(float width, float height)
		{
			Width = width;
			Height = height;
		}
	}
}

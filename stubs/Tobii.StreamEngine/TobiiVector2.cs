// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public struct TobiiVector2
	{
		public float x;
		public float y;
	}
}

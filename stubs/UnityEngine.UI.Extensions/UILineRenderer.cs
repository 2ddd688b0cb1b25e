// Stand-in for the UI Extensions line renderer (plain, headless): a graphic that would draw a line through its points;
// holds the points and its colour, draws nothing. A new line has two points.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		[SerializeField]
		private Vector2[] m_points = new Vector2[2];

		/// <summary>
		/// The points of the line, as fractions of the rect (0..1).
		/// </summary>
		public Vector2[] Points
		{
			get { return m_points; }
			set { m_points = value; }
		}
	}
}

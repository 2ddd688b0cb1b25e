// Stand-in for TextMesh Pro, a text renderer (plain): a text's alignment, a horizontal and a vertical part together.
namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Top,
		Center = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Middle,
		CaplineLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Capline,
		CaplineCenter = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Capline
	}
}

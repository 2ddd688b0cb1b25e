// Stand-in for TextMesh Pro, a text renderer (plain): the horizontal part of a text's alignment.
namespace TMPro
{
	public enum HorizontalAlignmentOptions
	{
		Left = 0x1,
		Center = 0x2,
		Right = 0x4
	}
}

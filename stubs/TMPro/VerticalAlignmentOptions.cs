// Stand-in for TextMesh Pro, a text renderer (plain): the vertical part of a text's alignment.
namespace TMPro
{
	public enum VerticalAlignmentOptions
	{
		Top = 0x100,
		Middle = 0x200,
		Capline = 0x2000
	}
}

// Stand-in for TextMesh Pro, a text renderer (plain): the metrics of a font face; its glyph advances are given at pointSize.
namespace TMPro
{
	public struct FaceInfo
	{
		public float pointSize { get; set; }

		public float lineHeight { get; set; }
	}
}

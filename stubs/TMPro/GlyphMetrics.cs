// Stand-in for TextMesh Pro, a text renderer (plain): the size of one glyph, at its font face's point size.
namespace TMPro
{
	public struct GlyphMetrics
	{
		public GlyphMetrics(float horizontalAdvance)
		{
			this.horizontalAdvance = horizontalAdvance;
		}

		public float horizontalAdvance { get; set; }
	}
}

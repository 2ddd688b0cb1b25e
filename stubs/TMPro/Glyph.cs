// Stand-in for TextMesh Pro, a text renderer (plain): one glyph of a font, known only by its metrics.
namespace TMPro
{
	public class Glyph
	{
		public Glyph(GlyphMetrics metrics)
		{
			this.metrics = metrics;
		}

		public GlyphMetrics metrics { get; }
	}
}

// Stand-in for TextMesh Pro, a text renderer (plain): a character of a font asset with its glyph.
namespace TMPro
{
	public class TMP_TextElement
	{
		public TMP_TextElement(Glyph glyph)
		{
			this.glyph = glyph;
		}

		public Glyph glyph { get; }
	}
}

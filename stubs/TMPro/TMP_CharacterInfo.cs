// Stand-in for TextMesh Pro, a text renderer (plain): what the layout found for one character of a text.
namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;

		public int index;

		public int lineNumber;

		public TMP_TextElement textElement;

		public TMP_FontAsset fontAsset;

		/// <summary>
		/// Left and right edge of the character, from the left edge of the text area.
		/// </summary>
		public float origin;

		public float xAdvance;
	}
}

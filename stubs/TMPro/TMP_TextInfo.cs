// Stand-in for TextMesh Pro, a text renderer (plain): the layout of a text, one entry a character. The array is sized
// ahead, so it may be longer than the text; entries past the text have no text element.
namespace TMPro
{
	public class TMP_TextInfo
	{
		public int characterCount;

		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
	}
}

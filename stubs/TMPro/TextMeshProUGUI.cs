// Stand-in for TextMesh Pro, a text renderer (plain): the text component of a UI canvas.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}

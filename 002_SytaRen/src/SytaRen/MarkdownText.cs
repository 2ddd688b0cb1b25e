using TMPro;
using UnityEngine;

namespace SytaRen
{
	/// <summary>
	/// A block of markdown text shown by a TextMeshPro label on the same GameObject: bold
	/// (**text**) and italic (*text*) become rich text tags, everything else is shown as written.
	/// Made by <see cref="DI.Factories.MarkdownTextFactory"/>.
	/// </summary>
	public class MarkdownText : MonoBehaviour
	{
		private static readonly System.Text.RegularExpressions.Regex Bold = new System.Text.RegularExpressions.Regex(@"\*\*(.+?)\*\*");
		private static readonly System.Text.RegularExpressions.Regex Italic = new System.Text.RegularExpressions.Regex(@"\*(.+?)\*");

		private TMP_Text label;

		public void SetText(string markdown)
		{
			if (label == null)
			{
				label = GetComponent<TMP_Text>();
			}
			if (label == null)
			{
				label = gameObject.AddComponent<TextMeshProUGUI>();
			}
			string rich = markdown == null ? null : Italic.Replace(Bold.Replace(markdown, "<b>$1</b>"), "<i>$1</i>");
			label.text = rich;
		}
	}
}

// Stand-in for TextMesh Pro, a text renderer (plain): finds the character of a text under a screen position, from
// the fixed advances of the text's layout. Screen and world units are taken as one, as on an overlay canvas.
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		/// <summary>
		/// The index of the character nearest to the position along the line, or -1 for a text with no characters.
		/// </summary>
		public static int FindNearestCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
		{
			// Lays the text's own characters out again, since the info may hold a measured other text.
			text.GetPreferredValues();
			TMP_TextInfo info = text.textInfo;
			if (info.characterCount == 0)
				return -1;

			RectTransform rect = text.rectTransform;
			Vector3 local = rect.InverseTransformPoint(position);
			float x = local.x - rect.rect.xMin - text.margin.x;

			int nearest = -1;
			float best = float.MaxValue;
			for (int i = 0; i < info.characterCount; i++)
			{
				TMP_CharacterInfo c = info.characterInfo[i];
				if (visibleOnly && (c.character == ' ' || c.character == '\n'))
					continue;
				float distance = Mathf.Abs(c.origin + c.xAdvance / 2 - x);
				if (distance < best)
				{
					best = distance;
					nearest = i;
				}
			}
			return nearest;
		}
	}
}

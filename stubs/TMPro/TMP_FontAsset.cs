// Stand-in for TextMesh Pro, a text renderer (plain): a font. It holds no glyph shapes; every character has the same
// advance, half the point size, and a line is 1.2 times the point size.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
		private const float POINT_SIZE = 100f;
		private const float ADVANCE = 0.5f * POINT_SIZE;
		private const float LINE_HEIGHT = 1.2f * POINT_SIZE;

		private static TMP_FontAsset defaultFont;
		private readonly Dictionary<uint, TMP_TextElement> characters = new Dictionary<uint, TMP_TextElement>();

		public TMP_FontAsset()
		{
			faceInfo = new FaceInfo { pointSize = POINT_SIZE, lineHeight = LINE_HEIGHT };
		}

		/// <summary>
		/// The font a text uses when none is set, as TMP's settings give one.
		/// </summary>
		internal static TMP_FontAsset Default
		{
			get
			{
				if (defaultFont == null)
					defaultFont = CreateInstance<TMP_FontAsset>();
				return defaultFont;
			}
		}

		public FaceInfo faceInfo { get; set; }

		internal TMP_TextElement GetCharacter(uint unicode)
		{
			TMP_TextElement character;
			if (!characters.TryGetValue(unicode, out character))
			{
				character = new TMP_TextElement(new Glyph(new GlyphMetrics(unicode == '\n' ? 0f : ADVANCE)));
				characters[unicode] = character;
			}
			return character;
		}
	}
}

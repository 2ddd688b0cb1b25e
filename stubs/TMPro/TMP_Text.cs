// Stand-in for TextMesh Pro, a text renderer (plain): holds a text with its font, size, style, colour, alignment and
// margins, and measures it with a fixed advance per character (half the font size) and a line height of 1.2 times
// the font size, breaking lines between words when wrapping. Rich-text tags are not measured; a <sprite> counts as
// one character. Nothing is drawn. The non-public members TMP_TextMeasured reaches by inheritance and by reflection
// (SetTextInternal, m_TextProcessingArray, SetArraySizes, CalculatePreferredValues, m_textInfo ...) are here.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		private const uint SPRITE_PLACEHOLDER = 0xE000;

		protected static Vector2 k_LargePositiveVector2 = new Vector2(TMP_Math.INT_MAX, TMP_Math.INT_MAX);

		[SerializeField]
		protected string m_text = string.Empty;

		[SerializeField]
		protected TMP_FontAsset m_fontAsset;

		[SerializeField]
		protected float m_fontSize = 36;

		[SerializeField]
		protected FontStyles m_fontStyle = FontStyles.Normal;

		[SerializeField]
		protected HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;

		[SerializeField]
		protected VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;

		[SerializeField]
		protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;

		[SerializeField]
		protected bool m_isRichText = true;

		[SerializeField]
		protected Vector4 m_margin = new Vector4(0, 0, 0, 0);

		protected TMP_TextInfo m_textInfo = new TMP_TextInfo();

		protected bool m_isCalculatingPreferredValues;

		protected float m_charWidthAdjDelta;

		protected int m_AutoSizeIterationCount;

		private TextProcessingElement[] m_TextProcessingArray = new TextProcessingElement[0];

		public virtual string text
		{
			get { return m_text; }
			set
			{
				m_text = value ?? string.Empty;
				SetTextInternal(m_text);
			}
		}

		public virtual void SetText(string sourceText)
		{
			text = sourceText;
		}

		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set { m_fontAsset = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		public TextAlignmentOptions alignment
		{
			get { return (TextAlignmentOptions)((int)m_HorizontalAlignment | (int)m_VerticalAlignment); }
			set
			{
				m_HorizontalAlignment = (HorizontalAlignmentOptions)((int)value & 0xFF);
				m_VerticalAlignment = (VerticalAlignmentOptions)((int)value & 0xFF00);
			}
		}

		public HorizontalAlignmentOptions horizontalAlignment
		{
			get { return m_HorizontalAlignment; }
			set { m_HorizontalAlignment = value; }
		}

		public VerticalAlignmentOptions verticalAlignment
		{
			get { return m_VerticalAlignment; }
			set { m_VerticalAlignment = value; }
		}

		/// <summary>
		/// Left, top, right and bottom padding inside the rect.
		/// </summary>
		public virtual Vector4 margin
		{
			get { return m_margin; }
			set { m_margin = value; }
		}

		public TMP_TextInfo textInfo => m_textInfo;

		/// <summary>
		/// The width of the text on one line, margins included.
		/// </summary>
		public virtual float preferredWidth => GetPreferredValues().x;

		/// <summary>
		/// The height of the text broken at the rect's width (when it wraps), margins included.
		/// </summary>
		public virtual float preferredHeight
		{
			get
			{
				RectTransform rect = rectTransform;
				float width = rect != null && rect.rect.width > 0 ? rect.rect.width : k_LargePositiveVector2.x;
				return GetPreferredValues(width, k_LargePositiveVector2.y).y;
			}
		}

		public Vector2 GetPreferredValues()
		{
			return GetPreferredValues(m_text, k_LargePositiveVector2.x, k_LargePositiveVector2.y);
		}

		public Vector2 GetPreferredValues(float width, float height)
		{
			return GetPreferredValues(m_text, width, height);
		}

		public Vector2 GetPreferredValues(string text)
		{
			return GetPreferredValues(text, k_LargePositiveVector2.x, k_LargePositiveVector2.y);
		}

		/// <summary>
		/// Measures the text laid out in a rect of the given size; the size counts the margins.
		/// </summary>
		private Vector2 GetPreferredValues(string text, float width, float height)
		{
			m_isCalculatingPreferredValues = true;
			SetTextInternal(text ?? string.Empty);
			SetArraySizes(m_TextProcessingArray);
			Vector2 margins = new Vector2(width - m_margin.x - m_margin.z, height - m_margin.y - m_margin.w);
			float size = m_fontSize;
			Vector2 result = CalculatePreferredValues(ref size, margins, false, m_TextWrappingMode);
			// The measured text is not kept: the layout goes back to the component's own text.
			SetTextInternal(m_text);
			return result;
		}

		/// <summary>
		/// Parses the source text into the processing array: tags dropped (when rich text is on), a sprite tag as
		/// one placeholder character, &lt;br&gt; as a line break.
		/// </summary>
		private void SetTextInternal(string sourceText)
		{
			var elements = new List<TextProcessingElement>(sourceText.Length);
			int i = 0;
			while (i < sourceText.Length)
			{
				char c = sourceText[i];
				if (m_isRichText && c == '<')
				{
					int close = sourceText.IndexOf('>', i + 1);
					if (close > i + 1)
					{
						string tag = sourceText.Substring(i + 1, close - i - 1).Trim().ToLowerInvariant();
						if (tag.StartsWith("sprite"))
							elements.Add(new TextProcessingElement { unicode = SPRITE_PLACEHOLDER });
						else if (tag == "br")
							elements.Add(new TextProcessingElement { unicode = '\n' });
						i = close + 1;
						continue;
					}
				}
				elements.Add(new TextProcessingElement { unicode = c });
				i++;
			}
			m_TextProcessingArray = elements.ToArray();
		}

		/// <summary>
		/// Makes room in the text info for the characters; the array grows in powers of two, so it may be longer
		/// than the text, and the entries past the text are cleared.
		/// </summary>
		internal virtual int SetArraySizes(TextProcessingElement[] textProcessingArray)
		{
			int count = textProcessingArray.Length;
			int size = m_textInfo.characterInfo.Length;
			while (size < count + 1)
				size *= 2;
			if (size != m_textInfo.characterInfo.Length)
				m_textInfo.characterInfo = new TMP_CharacterInfo[size];
			else
				System.Array.Clear(m_textInfo.characterInfo, 0, size);
			m_textInfo.characterCount = count;
			return count;
		}

		/// <summary>
		/// Lays the processed characters out in an area of marginSize (text area, margins not included) and fills
		/// the text info. Lines break between words where a word would pass the width, when wrapping is on.
		/// Answers the size the text takes, with the margins added.
		/// </summary>
		protected virtual Vector2 CalculatePreferredValues(ref float fontSize, Vector2 marginSize, bool isTextAutoSizingEnabled, TextWrappingModes textWrapMode)
		{
			TMP_FontAsset fontAsset = m_fontAsset != null ? m_fontAsset : TMP_FontAsset.Default;
			float scale = fontSize / fontAsset.faceInfo.pointSize;
			float lineHeight = fontAsset.faceInfo.lineHeight * scale;
			bool wrap = textWrapMode != TextWrappingModes.NoWrap;
			TextProcessingElement[] elements = m_TextProcessingArray;
			if (m_textInfo.characterInfo.Length < elements.Length + 1)
				SetArraySizes(elements);

			float maxWidth = 0;
			float x = 0;
			int line = 0;
			int lineStart = 0;
			int wordStart = -1;
			for (int i = 0; i < elements.Length; i++)
			{
				uint unicode = elements[i].unicode;
				TMP_TextElement element = fontAsset.GetCharacter(unicode);
				float advance = element.glyph.metrics.horizontalAdvance * scale;
				bool isSpace = unicode == ' ' || unicode == '\t' || unicode == '\n';

				if (unicode == '\n')
				{
					maxWidth = Mathf.Max(maxWidth, x);
					SetCharacter(i, unicode, element, fontAsset, line, x, 0);
					x = 0;
					line++;
					lineStart = i + 1;
					wordStart = -1;
					continue;
				}

				if (isSpace)
					wordStart = -1;
				else if (wordStart < 0)
					wordStart = i;

				if (wrap && !isSpace && x + advance > marginSize.x + 0.0001f && x > 0)
				{
					// The word moves to the next line, unless it alone fills the line; then it breaks here.
					int from = wordStart > lineStart ? wordStart : i;
					maxWidth = Mathf.Max(maxWidth, LineWidth(lineStart, from));
					line++;
					lineStart = from;
					x = 0;
					for (int j = from; j < i; j++)
					{
						TMP_CharacterInfo moved = m_textInfo.characterInfo[j];
						SetCharacter(j, elements[j].unicode, moved.textElement, fontAsset, line, x, moved.xAdvance);
						x += moved.xAdvance;
					}
				}

				SetCharacter(i, unicode, element, fontAsset, line, x, advance);
				x += advance;
			}
			maxWidth = Mathf.Max(maxWidth, x);
			int lines = elements.Length == 0 ? 0 : line + 1;
			m_textInfo.characterCount = elements.Length;
			m_isCalculatingPreferredValues = false;

			return new Vector2(maxWidth + m_margin.x + m_margin.z, lines * lineHeight + m_margin.y + m_margin.w);
		}

		/// <summary>
		/// The width of the characters from start up to end, without the spaces they end with.
		/// </summary>
		private float LineWidth(int start, int end)
		{
			float width = 0;
			for (int j = start; j < end; j++)
			{
				TMP_CharacterInfo info = m_textInfo.characterInfo[j];
				if (info.character != ' ' && info.character != '\t')
					width = info.origin + info.xAdvance;
			}
			return width;
		}

		private void SetCharacter(int index, uint unicode, TMP_TextElement element, TMP_FontAsset fontAsset, int line, float origin, float advance)
		{
			m_textInfo.characterInfo[index] = new TMP_CharacterInfo
			{
				character = (char)unicode,
				index = index,
				lineNumber = line,
				textElement = element,
				fontAsset = fontAsset,
				origin = origin,
				xAdvance = advance
			};
		}
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;


/// <summary>
/// Wrapper that enables characterwise measurements of a text using TMP without changing it's appearance.
/// </summary>
public class TMP_TextMeasured : TextMeshProUGUI
{
	private Action<string> SetTextInternal;
	public MethodInfo SetArraySizes_Method { get; private set; }
	private FieldInfo m_TextProcessingArray_Field;
	private FieldInfo m_TextInfo_Field;

	private void InitTMPHacks()
	{
		// Reflection is done only once per instance.
		if(m_TextInfo_Field != null) return;

		Type texMeshProType = typeof(TMP_Text);
		// These are non-public TMP members looked up by name; if TMP renames them, the lookups
		// return null and the calls that follow throw.
		SetTextInternal = (Action<string>)texMeshProType.GetMethod("SetTextInternal", BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(typeof(Action<string>), this);
		m_TextProcessingArray_Field = texMeshProType.GetField("m_TextProcessingArray", BindingFlags.Instance | BindingFlags.NonPublic);
		SetArraySizes_Method = texMeshProType.GetMethod("SetArraySizes", BindingFlags.Instance | BindingFlags.NonPublic);
	}

	private void SetArraySizesForTextProcessingArray()
	{
		var value = m_TextProcessingArray_Field.GetValue(this);
		SetArraySizes_Method.Invoke(this, new[] { value });
	}

	/// <summary>
	/// Calculates the preferred size of the text as if it were just a normal field. This gives control over subsequent character measurements.
	/// </summary>
	public Vector2 GetPreferredValuesOptimizedForNonAutoSize(string text)
	{
		InitTMPHacks();

		//Need to bootstrap the array sizes manually
		m_isCalculatingPreferredValues = true;
		SetTextInternal(text);
		SetArraySizesForTextProcessingArray();


		Vector2 margins = k_LargePositiveVector2;
		float fontSize = m_fontSize;

		m_charWidthAdjDelta = 0;
		m_AutoSizeIterationCount = 0;
		// Large margins mean the width is not limited, so the result is the unwrapped size at the
		// current font size.
		return CalculatePreferredValues(ref fontSize, margins, false, m_TextWrappingMode);
	}

	/// <summary>
	/// Gets a list representing the rendered widths of each character. The state of the component must be initialized with <see cref="GetPreferredValuesOptimizedForNonAutoSize"/>.
	/// If the <paramref name="text"/> is the same as its text component (including whitespace and punctuation) the list will be of the same size. Widths are presuppointSize independent.
	/// Whitespace is defined as the space until the next character.
	/// </summary>
	public List<float> GetSizesAfterCalculatingPreferred(string text)
	{
		List<float> sizes = new List<float>();

		foreach(TMP_CharacterInfo characterInfo in m_textInfo.characterInfo)
		{
			//TMP can cause runtime errors in edge cases we have to catch
			if(characterInfo.textElement == null)
				break;

			// The glyph advance is scaled from the font asset's point size to the component's font
			// size; for example, an advance of 50 at point size 100 with font size 20 gives a
			// width of 10.
			sizes.Add(characterInfo.textElement.glyph.metrics.horizontalAdvance * m_fontSize / characterInfo.fontAsset.faceInfo.pointSize);

			// Stops once there is one width for each character of text, because characterInfo can
			// be longer than the text.
			if(sizes.Count == text.Length)
				break;
		}

		//TMP gives part of the margins to the last and first character without adding them to the whole width it seems - consolidate the margins onto such characters.
		if(sizes.Count > 0)
		{
			// The left margin is added to the first character and the right margin to the last, so
			// the widths add up to the full width.
			sizes[0] = sizes[0] + margin.x;
			sizes[sizes.Count-1] = sizes[sizes.Count-1] + margin.z;
		}

		return sizes;
	}

	/// <summary>
	/// Measures the text and returns the widths of its characters, as the two calls above give them.
	/// </summary>
	public List<float> GetCharacterWidths(string text)
	{
		GetPreferredValuesOptimizedForNonAutoSize(text);
		return GetSizesAfterCalculatingPreferred(text);
	}
}

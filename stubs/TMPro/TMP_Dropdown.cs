// Stand-in for TextMesh Pro, a text renderer (plain): a drop-down list of options; holds its options and the chosen
// index. No list opens headless. A change of the chosen index runs onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData(string text)
			{
				this.text = text;
			}

			public string text { get; set; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		private TMP_Text m_CaptionText;

		[SerializeField]
		private List<OptionData> m_Options = new List<OptionData>();

		[SerializeField]
		private int m_Value;

		[SerializeField]
		private DropdownEvent m_OnValueChanged = new DropdownEvent();

		/// <summary>
		/// The text that shows the chosen option (set in the prefab; may be null).
		/// </summary>
		public TMP_Text captionText
		{
			get { return m_CaptionText; }
			set { m_CaptionText = value; }
		}

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		/// <summary>
		/// The index of the chosen option, kept inside the options; a change shows the option in the caption.
		/// </summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				int index = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (m_Value == index)
					return;
				m_Value = index;
				if (m_CaptionText != null && m_Options.Count > 0)
					m_CaptionText.text = m_Options[m_Value].text;
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options)
				m_Options.Add(new OptionData(option));
		}
	}
}

// Stand-in for TextMesh Pro, a text renderer (plain): a text input field. It holds its text and shows it in its
// text component; no keyboard reaches it headless. A change of text runs onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		public enum ContentType
		{
			Standard,
			IntegerNumber,
			Password
		}

		[SerializeField]
		protected TMP_Text m_TextComponent;

		[SerializeField]
		protected Graphic m_Placeholder;

		[SerializeField]
		protected string m_Text = string.Empty;

		[SerializeField]
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				if (m_TextComponent != null)
					m_TextComponent.text = value;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>
		/// What the field accepts; nothing is typed headless, so it only holds the setting.
		/// </summary>
		public ContentType contentType { get; set; } = ContentType.Standard;

		public TMP_Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; }
		}

		public Graphic placeholder
		{
			get { return m_Placeholder; }
			set { m_Placeholder = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		/// <summary>
		/// The field has focus while it is the selected game object.
		/// </summary>
		public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
	}
}

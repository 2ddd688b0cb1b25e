// Stand-in for Unity's UI (plain, headless): an on/off control; a click flips it, and a change runs onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		private bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		protected Toggle()
		{
		}

		public bool isOn
		{
			get { return m_IsOn; }
			// Unlike Unity, no ToggleGroup or check graphic is updated here; only onValueChanged
			// runs.
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		private void InternalToggle()
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			InternalToggle();
		}
	}
}

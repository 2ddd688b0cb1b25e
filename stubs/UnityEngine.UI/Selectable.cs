// Stand-in for Unity's UI (plain, headless): a control that can be interactable and selected, tinting its target graphic by state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		[SerializeField]
		private bool m_Interactable = true;

		[SerializeField]
		private Graphic m_TargetGraphic;

		[SerializeField]
		private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		protected Selectable()
		{
		}

		public bool interactable
		{
			get { return m_Interactable; }
			// A control made non-interactable while selected stays selected here; Unity's setter
			// also clears the EventSystem selection.
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				DoStateTransition(currentSelectionState, false);
			}
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		/// <summary>
		/// Only the flag counts here; in Unity a parent CanvasGroup that blocks interaction also
		/// makes this false.
		/// </summary>
		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		/// <summary>
		/// No pointer moves headless, so a control is only Normal, Selected or Disabled.
		/// </summary>
		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					return SelectionState.Selected;
				return SelectionState.Normal;
			}
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (m_TargetGraphic == null)
				return;

			Color tint;
			switch (state)
			{
				case SelectionState.Highlighted:
					tint = m_Colors.highlightedColor;
					break;
				case SelectionState.Pressed:
					tint = m_Colors.pressedColor;
					break;
				case SelectionState.Selected:
					tint = m_Colors.selectedColor;
					break;
				case SelectionState.Disabled:
					tint = m_Colors.disabledColor;
					break;
				default:
					tint = m_Colors.normalColor;
					break;
			}
			m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
			DoStateTransition(currentSelectionState, true);
		}
	}
}

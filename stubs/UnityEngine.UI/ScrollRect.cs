// Stand-in for Unity's UI (plain, headless): a scroll view; holds its content and bars, and reports position changes. No input scrolls it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField]
		private RectTransform m_Content;

		[SerializeField]
		private Scrollbar m_HorizontalScrollbar;

		[SerializeField]
		private Scrollbar m_VerticalScrollbar;

		[SerializeField]
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { m_HorizontalScrollbar = value; }
		}

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { m_VerticalScrollbar = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}
	}
}

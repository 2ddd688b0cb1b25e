// Stand-in for Unity's UI (plain, headless): overrides the preferred size a layout gives its object, or keeps it out of layouts. -1 means not set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		[SerializeField]
		private bool m_IgnoreLayout = false;

		[SerializeField]
		private float m_PreferredWidth = -1;

		[SerializeField]
		private float m_PreferredHeight = -1;

		public virtual bool ignoreLayout
		{
			get { return m_IgnoreLayout; }
			set { m_IgnoreLayout = value; }
		}

		public virtual float preferredWidth
		{
			get { return m_PreferredWidth; }
			set { m_PreferredWidth = value; }
		}

		public virtual float preferredHeight
		{
			get { return m_PreferredHeight; }
			set { m_PreferredHeight = value; }
		}
	}
}

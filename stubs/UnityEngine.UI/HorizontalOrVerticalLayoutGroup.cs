// Stand-in for Unity's UI (plain, headless): the settings shared by the row and column layouts, and their preferred size
// taken from the active children that layouts do not ignore.
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup, ILayoutElement
	{
		[SerializeField]
		private bool m_ChildControlHeight = true;

		/// <summary>
		/// Whether the layout sets the children's heights.
		/// </summary>
		public bool childControlHeight
		{
			get { return m_ChildControlHeight; }
			set { m_ChildControlHeight = value; }
		}

		/// <summary>
		/// True for a column: the children's heights add up and the widest child gives the width.
		/// </summary>
		protected abstract bool IsVertical { get; }

		public virtual float preferredWidth => Combine(!IsVertical, true);

		public virtual float preferredHeight => Combine(IsVertical, false);

		private float Combine(bool alongAxis, bool horizontal)
		{
			float result = 0;
			foreach (Transform child in transform)
			{
				var rect = child as RectTransform;
				if (rect == null || !child.gameObject.activeInHierarchy)
					continue;
				float size = horizontal ? LayoutUtility.GetPreferredWidth(rect) : LayoutUtility.GetPreferredHeight(rect);
				result = alongAxis ? result + size : Mathf.Max(result, size);
			}
			return result;
		}
	}
}

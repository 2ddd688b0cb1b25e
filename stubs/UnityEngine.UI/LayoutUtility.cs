// Stand-in for Unity's UI (plain, headless): reads the preferred size of a rect from the layout elements on it.
using System;

namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		/// <summary>
		/// The largest preferred height of the enabled layout elements on the rect (a LayoutElement's
		/// -1 counts as not set); 0 when the rect is ignored by layouts or none sets a height.
		/// </summary>
		public static float GetPreferredHeight(RectTransform rect)
		{
			return GetPreferred(rect, e => e.preferredHeight);
		}

		internal static float GetPreferredWidth(RectTransform rect)
		{
			return GetPreferred(rect, e => e.preferredWidth);
		}

		private static float GetPreferred(RectTransform rect, Func<ILayoutElement, float> size)
		{
			float result = 0;
			foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
			{
				if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled)
					continue;
				if (element is LayoutElement layoutElement && layoutElement.ignoreLayout)
					return 0;
				result = Mathf.Max(result, size(element));
			}
			return result;
		}
	}
}

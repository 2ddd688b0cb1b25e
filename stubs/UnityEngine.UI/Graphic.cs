// Stand-in for Unity's UI (plain, headless): the base of everything drawn on a canvas; holds its colour, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => GetComponent<RectTransform>();

		/// <summary>
		/// Nothing is drawn, so the fade ends at once: the colour (or only its alpha, or only its rgb) is set.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (!useRGB && !useAlpha)
				return;
			Color c = color;
			if (useRGB)
			{
				c.r = targetColor.r;
				c.g = targetColor.g;
				c.b = targetColor.b;
			}
			if (useAlpha)
				c.a = targetColor.a;
			color = c;
		}
	}
}

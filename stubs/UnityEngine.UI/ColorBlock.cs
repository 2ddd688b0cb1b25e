// Stand-in for Unity's UI (plain, headless): the tint colours of a selectable's states.
namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color(1f, 1f, 1f, 1f),
			highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
			pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
			selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
			disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
			colorMultiplier = 1f,
			fadeDuration = 0.1f
		};
	}
}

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

		/// <summary>White tints, so a graphic keeps its own colour in every state; a short fade.</summary>
		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = Color.white,
			highlightedColor = Color.white,
			pressedColor = Color.white,
			selectedColor = Color.white,
			disabledColor = Color.white,
			colorMultiplier = 1f,
			fadeDuration = 0.1f
		};
	}
}

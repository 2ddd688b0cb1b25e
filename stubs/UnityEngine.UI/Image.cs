// Stand-in for Unity's UI (plain, headless): a graphic showing a sprite; holds the sprite and its settings, draws nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced
		}

		public Sprite sprite { get; set; }

		public Type type { get; set; } = Type.Simple;

		public bool preserveAspect { get; set; }

		/// <summary>
		/// Sizes the rect to the sprite's pixel size.
		/// </summary>
		public virtual void SetNativeSize()
		{
			if (sprite == null)
				return;
			rectTransform.sizeDelta = sprite.rect.size;
		}
	}
}

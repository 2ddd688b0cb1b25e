using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
	/// <summary>
	/// Sprite setter for images. An image without a sprite is switched off, so an empty image shows
	/// nothing instead of a white box. The setter taking a resource path is in SytaRen.Extensions,
	/// so that SetSprite(null) picks this one.
	/// </summary>
	public static class ImageExtensions
	{
		/// <summary>
		/// With preserveAspect the image keeps the sprite's aspect ratio; without it the image's own
		/// setting stays.
		/// </summary>
		public static void SetSprite(this Image image, Sprite sprite, bool preserveAspect = false)
		{
			image.sprite = sprite;
			image.enabled = sprite != null;
			if (preserveAspect)
			{
				image.preserveAspect = true;
			}
		}
	}
}

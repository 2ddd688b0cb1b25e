using System.Collections;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SytaRen
{
	/// <summary>
	/// An image in markdown text, loaded from its URL once the object starts. Until the image
	/// arrives, and when it cannot be loaded, nothing is shown.
	/// </summary>
	public class MarkdownImage : MonoBehaviour
	{
		private string url = null;

		public void SetURL(string url)
		{
			this.url = url;
		}

		private void Start()
		{
			var image = this.SecureComponent<Image>();
			image.SetSprite(null);
			StartCoroutine(Load(image));
		}

		private IEnumerator Load(Image image)
		{
			using (var request = UnityWebRequest.Get(url))
			{
				yield return request.SendWebRequest();
				if (request.result != UnityWebRequest.Result.Success)
				{
					Debug.LogWarningFormat("Unable to load markdown image {0}: {1}", url, request.error);
					yield break;
				}
				Sprite sprite = DRASATORUtils.SpriteFromBytes(request.downloadHandler.data, name);
				image.SetSprite(sprite);
				// The layout gets the picture's own size.
				image.rectTransform.sizeDelta = sprite.rect.size;
			}
		}
	}
}

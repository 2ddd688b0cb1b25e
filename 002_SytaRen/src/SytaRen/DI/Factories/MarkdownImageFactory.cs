/*
 * Creates a MarkdownImage on a new GameObject named URLImage through the container, then passes it
 * the URL through SetURL.
 */
namespace SytaRen.DI.Factories {
	using UnityEngine;
	using Zenject;

	public class MarkdownImageFactory : PlaceholderFactory<string, MarkdownImage> {
		public class Custom : IFactory<string, MarkdownImage> {
			[Inject]
			public DiContainer Container { private get; set; }

			public MarkdownImage Create(string url) {
				MarkdownImage image = Container.InstantiateComponentOnNewGameObject<MarkdownImage>();
				image.gameObject.name = "URLImage";
				image.SetURL(url);
				return image;
			}
		}
	}
}

namespace SytaRen.DI.Factories {
	using Zenject;

	public class MarkdownTextFactory : PlaceholderFactory<string, MarkdownText> {
		public class Custom : IFactory<string, MarkdownText> {
			[Inject]
			public DiContainer Container { private get; set; }

			/// <summary>
			/// Each call creates a new GameObject named "MarkdownText" showing the markdown.
			/// </summary>
			public MarkdownText Create(string markdown) {
				MarkdownText text = Container.InstantiateComponentOnNewGameObject<MarkdownText>();
				text.gameObject.name = "MarkdownText";
				text.SetText(markdown);
				return text;
			}
		}
	}
}

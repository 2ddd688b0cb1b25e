/*
 * Creates report element views from prefab resources through the injected Zenject container,
 * choosing the prefab path from the element type.
 */
namespace SytaRen.DI.Factories {
	using Reports;
	using TransferModel.Report;
	using Zenject;

	public class ReportElementFactory : PlaceholderFactory<ReportElementType, ReportElementView> {
		public class Custom : IFactory<ReportElementType, ReportElementView> {
			private const string RESOURCE_FOLDER = "Instantiate/Report/";

			[Inject] public DiContainer Container { private get; set; }

			/// <summary>
			/// Every element type has its prefab, named after the type's first name with "REV", as
			/// "Instantiate/Report/TextREV".
			/// </summary>
			public ReportElementView Create(ReportElementType type) {
				// For ReportElementType.Graph the path becomes "Instantiate/Report/GraphREV".
				return Container.InstantiatePrefabResourceForComponent<ReportElementView>(RESOURCE_FOLDER + GetName(type) + "REV");
			}

			private static string GetName(ReportElementType type) {
				switch (type) {
					case ReportElementType.Header: return "Header";
					case ReportElementType.Image: return "Image";
					case ReportElementType.Circle: return "Circle";
					case ReportElementType.TextSized: return "TextSized";
					case ReportElementType.Title: return "Title";
					case ReportElementType.Graph: return "Graph";
					case ReportElementType.Legend: return "Legend";
					// Every type without its own case falls back to the Text prefab,
					// "Instantiate/Report/TextREV".
					default: return "Text";
				}
			}
		}
	}
}

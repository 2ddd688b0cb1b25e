namespace SytaRen.DI.Factories {
	using Reports;
	using Zenject;

	public class ReportComponentFactory : PlaceholderFactory<ComponentType, ReportComponentView> {
		public class Custom : IFactory<ComponentType, ReportComponentView> {
			private const string RESOURCE_FOLDER = "Instantiate/Report/";

			[Inject] public DiContainer Container { private get; set; }

			/// <summary>
			/// Every component type has its prefab, named after its type, as
			/// "Instantiate/Report/Misread"; the view is then filled with the type's elements.
			/// </summary>
			public ReportComponentView Create(ComponentType type) {
				var view = Container.InstantiatePrefabResourceForComponent<ReportComponentView>(RESOURCE_FOLDER + type.Type);
				view.Initialize(type);
				return view;
			}
		}
	}
}

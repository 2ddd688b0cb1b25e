/*
 * A Zenject factory whose Custom implementation creates each report spacer by instantiating the
 * prefab resource at RESOURCE_PATH through the injected container.
 */
namespace SytaRen.DI.Factories {
	using Reports;
	using Zenject;

	public class ReportAddComponentSpacerFactory : PlaceholderFactory<ReportAddComponentSpacer> {
		public class Custom : IFactory<ReportAddComponentSpacer> {
			private const string RESOURCE_PATH = "Instantiate/Report/AddComponentSpacer";

			[Inject] public DiContainer Container { private get; set; }

			public ReportAddComponentSpacer Create() {
				return Container.InstantiatePrefabResourceForComponent<ReportAddComponentSpacer>(RESOURCE_PATH);
			}
		}
	}
}

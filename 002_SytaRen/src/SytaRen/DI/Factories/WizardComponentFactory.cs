namespace SytaRen.DI.Factories {
	using GuiWizard;
	using UnityEngine;
	using Zenject;

	public class WizardComponentFactory : PlaceholderFactory<WizComponentType, GameObject> {
		public class Custom : IFactory<WizComponentType, GameObject> {
			private const string RESOURCES_ROOT = "Instantiate/Wizard/Component";
			[Inject]
			public DiContainer Container { private get; set; }

			/// <summary>
			/// The prefab path is the root followed by the type's name, e.g.
			/// "Instantiate/Wizard/ComponentSpinner", beside "Instantiate/Wizard/ComponentToggle".
			/// </summary>
			public GameObject Create(WizComponentType type) {
				return Container.InstantiatePrefabResource($"{RESOURCES_ROOT}{type}");
			}
		}
	}
}

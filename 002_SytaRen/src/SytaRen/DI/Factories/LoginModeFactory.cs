/*
 * Creates the login mode for a DataSource by loading the prefab at Instantiate/Login/ followed by
 * the enum value's name, then returns its ILoginMode component.
 */
namespace SytaRen.DI.Factories {
	using TransferModel.Customer;
	using Zenject;
	using Extensions;
	
	public class LoginModeFactory : PlaceholderFactory<DataSource, ILoginMode> {
		public class Custom : IFactory<DataSource, ILoginMode> {
			private const string RESOURCES_ROOT = "Instantiate/Login/";
			[Inject]
			public DiContainer Container { private get; set; }

			public ILoginMode Create(DataSource source) {
				// The interpolation uses the enum's ToString, so each DataSource member needs a
				// prefab with the same name.
				string path = $"{RESOURCES_ROOT}{source}";
				return Container.InstantiatePrefabResource(path).GetSubclassComponent<ILoginMode>();
			}
		}
	}
}

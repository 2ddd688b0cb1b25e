using UnityEngine;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// Details row of a planned reading, made from its prefab by its factory. No code of the
	/// program uses a member of the row besides the factory binding, so it has none.
	/// </summary>
	public class GuiReadingDetailsRow : MonoBehaviour
	{
		public class Factory : PlaceholderFactory<GuiReadingDetailsRow>
		{
			public class Custom : IFactory<GuiReadingDetailsRow>
			{
				private const string RESOURCE_PATH = "Instantiate/Table/ReadingDetailsRow";

				[Inject]
				public DiContainer Container { private get; set; }

				public GuiReadingDetailsRow Create()
				{
					return Container.InstantiatePrefabResourceForComponent<GuiReadingDetailsRow>(RESOURCE_PATH);
				}
			}
		}
	}
}

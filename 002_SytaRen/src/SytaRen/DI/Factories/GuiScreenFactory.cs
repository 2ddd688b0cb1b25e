/*
 * Creates a screen from a Type. It instantiates the Resources prefab named after that type under
 * Screen and returns the prefab's IGuiScreen component.
 */
namespace SytaRen.DI.Factories {
	using System;
	using Extensions;
	using Screen;
	using UnityEngine;
	using Zenject;

	public class GuiScreenFactory : PlaceholderFactory<Type, IGuiScreen> {
		private const string SCREEN_RESOURCES_DIR = "Screen";

		public class Custom : IFactory<Type, IGuiScreen> {
			private DiContainer container;

			public Custom(DiContainer container) {
				this.container = container;
			}

			public IGuiScreen Create(Type type) {
				return InstantiateScreen(type);
			}

			private IGuiScreen InstantiateScreen(Type type) {
				// Only the short type name is used, so namespaces are ignored. For example, a type
				// named LoginScreen loads Screen/LoginScreen.
				var resourcePath = $"{SCREEN_RESOURCES_DIR}/{type.Name}";
				var screen = container.InstantiatePrefabResource(resourcePath).GetSubclassComponent<IGuiScreen>();
				// When the prefab has no IGuiScreen component, an error is logged and null is
				// returned.
				if (screen == null) {
					Debug.LogError("IGuiScreen Factory failed to instantiate Screen of type " + type.Name + " at Resources path " + resourcePath);
					return null;
				}
				// The instance is named after the type rather than keeping its default clone name.
				screen.gameObject.name = type.Name;
				return screen;
			}
		}
	}
}

/*
 * Scene-level entry point that installs all DRASATORInstaller bindings into this MonoInstaller's
 * container.
 */
using Zenject;

namespace SytaRen.DI.Installers {
	public class DRASATORMonoInstaller : MonoInstaller {
		public override void InstallBindings() {
			DRASATORInstaller.Install(Container);
		}
	}
}

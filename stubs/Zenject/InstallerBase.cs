// Small working replacement for Zenject (dependency injection): an installer adds bindings to the
// container it is injected with.
namespace Zenject
{
    public abstract class InstallerBase
    {
        [Inject]
        private DiContainer container;

        protected DiContainer Container
        {
            get { return container; }
        }

        public abstract void InstallBindings();
    }
}

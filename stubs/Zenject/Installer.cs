// Small working replacement for Zenject (dependency injection): a plain installer that another installer
// or a context runs with Install(container).
namespace Zenject
{
    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container)
        {
            container.Instantiate<TDerived>().InstallBindings();
        }
    }
}

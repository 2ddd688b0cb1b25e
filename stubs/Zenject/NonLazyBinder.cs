// Small working replacement for Zenject (dependency injection): the last step of a binding statement:
// NonLazy makes the scene context create the binding's instance at start.
namespace Zenject
{
    public class NonLazyBinder
    {
        internal readonly DiContainer Container;
        internal readonly BindInfo Info;

        internal NonLazyBinder(DiContainer container, BindInfo info)
        {
            Container = container;
            Info = info;
        }

        public void NonLazy()
        {
            Info.NonLazy = true;
        }
    }
}

// Small working replacement for Zenject (dependency injection): what Bind<TContract>() answers: To picks
// the concrete type, then the From/As/NonLazy steps follow.
namespace Zenject
{
    public class ConcreteBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteBinderGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.ConcreteType = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(Container, Info);
        }
    }
}

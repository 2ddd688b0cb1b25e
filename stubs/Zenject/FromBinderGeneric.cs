// Small working replacement for Zenject (dependency injection): the From step of a binding whose contract
// type is known at compile time.
using System;

namespace Zenject
{
    public class FromBinderGeneric<TContract> : FromBinder
    {
        internal FromBinderGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ScopeBinder FromResolveGetter<TObj>(Func<TObj, TContract> method)
        {
            return FromResolveGetter<TObj, TContract>(method);
        }

        /// <summary>
        /// Creates the instance with a custom factory; the factory is instantiated (and injected) once
        /// for this binding and its Create result is not injected.
        /// </summary>
        public ScopeBinder FromFactory<TFactory>() where TFactory : IFactory<TContract>
        {
            object factory = null;
            Info.Create = (info, beforeInject) => {
                if (factory == null)
                {
                    factory = Container.Instantiate<TFactory>();
                }
                return ((TFactory)factory).Create();
            };
            return this;
        }
    }
}

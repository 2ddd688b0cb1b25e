// Small working replacement for Zenject (dependency injection): the From step of a factory binding with
// 0 to 3 Create arguments; FromFactory hands every Create to a custom IFactory, instantiated (and
// injected) once for the binding. Every arity lives in this one file.
namespace Zenject
{
    public class FactoryFromBinder<TContract> : FactoryFromBinderBase
    {
        internal FactoryFromBinder(DiContainer container, BindInfo info) : base(container, info, typeof(TContract))
        {
        }

        public NonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TContract>
        {
            object factory = null;
            Info.FactoryProvider = args => {
                if (factory == null)
                {
                    factory = Container.Instantiate<TSubFactory>();
                }
                return ((TSubFactory)factory).Create();
            };
            return this;
        }
    }

    public class FactoryFromBinder<TParam1, TContract> : FactoryFromBinderBase
    {
        internal FactoryFromBinder(DiContainer container, BindInfo info) : base(container, info, typeof(TContract))
        {
        }

        public NonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TContract>
        {
            object factory = null;
            Info.FactoryProvider = args => {
                if (factory == null)
                {
                    factory = Container.Instantiate<TSubFactory>();
                }
                return ((TSubFactory)factory).Create((TParam1)args[0].Value);
            };
            return this;
        }
    }

    public class FactoryFromBinder<TParam1, TParam2, TContract> : FactoryFromBinderBase
    {
        internal FactoryFromBinder(DiContainer container, BindInfo info) : base(container, info, typeof(TContract))
        {
        }

        public NonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TParam2, TContract>
        {
            object factory = null;
            Info.FactoryProvider = args => {
                if (factory == null)
                {
                    factory = Container.Instantiate<TSubFactory>();
                }
                return ((TSubFactory)factory).Create((TParam1)args[0].Value, (TParam2)args[1].Value);
            };
            return this;
        }
    }

    public class FactoryFromBinder<TParam1, TParam2, TParam3, TContract> : FactoryFromBinderBase
    {
        internal FactoryFromBinder(DiContainer container, BindInfo info) : base(container, info, typeof(TContract))
        {
        }

        public NonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TParam2, TParam3, TContract>
        {
            object factory = null;
            Info.FactoryProvider = args => {
                if (factory == null)
                {
                    factory = Container.Instantiate<TSubFactory>();
                }
                return ((TSubFactory)factory).Create((TParam1)args[0].Value, (TParam2)args[1].Value, (TParam3)args[2].Value);
            };
            return this;
        }
    }
}

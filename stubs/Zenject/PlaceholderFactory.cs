// Small working replacement for Zenject (dependency injection): the factory class that BindFactory and
// BindIFactory bind; Create hands its arguments to the binding's From method (FromNew, FromFactory,
// FromComponentInNewPrefabResource). Every arity lives in this one file.
namespace Zenject
{
    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase, IFactory<TValue>
    {
        public virtual TValue Create()
        {
            return (TValue)CreateInternal();
        }
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param)
        {
            return (TValue)CreateInternal(new TypeValuePair(typeof(TParam1), param));
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2)
        {
            return (TValue)CreateInternal(new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2));
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3)
        {
            return (TValue)CreateInternal(new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2), new TypeValuePair(typeof(TParam3), param3));
        }
    }
}

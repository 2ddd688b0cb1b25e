// Small working replacement for Zenject (dependency injection): a factory creating a value from 0 to 3
// arguments. Every arity lives in this one file.
namespace Zenject
{
    public interface IFactory<TValue>
    {
        TValue Create();
    }

    public interface IFactory<TParam1, TValue>
    {
        TValue Create(TParam1 param);
    }

    public interface IFactory<TParam1, TParam2, TValue>
    {
        TValue Create(TParam1 param1, TParam2 param2);
    }

    public interface IFactory<TParam1, TParam2, TParam3, TValue>
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3);
    }
}

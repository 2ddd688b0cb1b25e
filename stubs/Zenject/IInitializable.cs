// Small working replacement for Zenject (dependency injection): a bound object whose Initialize the
// scene context calls once, after the NonLazy roots have been resolved.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }
}

// Small working replacement for Zenject (dependency injection): the scope step of a binding statement.
// AsSingle: one instance for the whole statement (shared by all its contract types);
// AsTransient: a new instance for every resolve. Without one, a binding is transient.
namespace Zenject
{
    public class ScopeBinder : NonLazyBinder
    {
        internal ScopeBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public NonLazyBinder AsSingle()
        {
            Info.Scope = ScopeTypes.Single;
            return this;
        }

        public NonLazyBinder AsTransient()
        {
            Info.Scope = ScopeTypes.Transient;
            return this;
        }
    }
}

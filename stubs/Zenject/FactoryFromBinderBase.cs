// Small working replacement for Zenject (dependency injection): the From step of a factory binding
// (BindFactory/BindIFactory): how the bound factory makes each value from its Create arguments.
// Without one, FromNew is used.
namespace Zenject
{
    public class FactoryFromBinderBase : NonLazyBinder
    {
        internal FactoryFromBinderBase(DiContainer container, BindInfo info, System.Type contractType) : base(container, info)
        {
            ContractType = contractType;
            FromNew();
        }

        internal System.Type ContractType { get; }

        /// <summary>Each Create constructs the value, matching the Create arguments to its parameters by type.</summary>
        public NonLazyBinder FromNew()
        {
            Info.FactoryProvider = args => Container.InstantiateInternal(ContractType, args, null);
            return this;
        }

        /// <summary>Each Create instantiates the prefab at the Resources path and answers the component in it.</summary>
        public NonLazyBinder FromComponentInNewPrefabResource(string resourcePath)
        {
            Info.FactoryProvider = args => Container.InstantiatePrefabResourceForComponentInternal(ContractType, resourcePath, args, null);
            return this;
        }
    }
}

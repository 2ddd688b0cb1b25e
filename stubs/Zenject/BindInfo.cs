// Small working replacement for Zenject (dependency injection): one binding statement: the contract types
// it answers, the concrete type, how its instance is made (the From method), its scope and NonLazy.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal enum ScopeTypes
    {
        Transient,
        Single
    }

    /// <summary>
    /// Creates the instance of a binding. beforeInject is called with the new object before its
    /// members are injected, so that a single instance is already known to circular member injections.
    /// </summary>
    internal delegate object CreationMethod(BindInfo info, Action<object> beforeInject);

    internal class BindInfo
    {
        public readonly List<Type> ContractTypes = new List<Type>();
        public Type ConcreteType;
        public ScopeTypes Scope = ScopeTypes.Transient;
        public bool NonLazy;
        public CreationMethod Create;
        /// <summary>For factory bindings: how the bound factory makes its values from the Create arguments.</summary>
        public Func<List<TypeValuePair>, object> FactoryProvider;

        public bool HasInstance;
        public object Instance;
        public bool Creating;
    }
}

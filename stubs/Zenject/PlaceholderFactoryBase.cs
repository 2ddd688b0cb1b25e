// Small working replacement for Zenject (dependency injection): the part every PlaceholderFactory shares:
// the creation method that the container hands it when the factory binding is resolved.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public abstract class PlaceholderFactoryBase
    {
        internal Func<List<TypeValuePair>, object> Provider;

        protected object CreateInternal(params TypeValuePair[] args)
        {
            if (Provider == null)
            {
                throw new ZenjectException("Factory " + GetType() + " was not created by a DiContainer binding (BindFactory/BindIFactory), so it has no way to create its values");
            }
            return Provider(new List<TypeValuePair>(args));
        }
    }
}

// Small working replacement for Zenject (dependency injection): the error the container raises when a
// binding cannot be resolved or built (missing binding, missing prefab resource, ...).
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }

        public ZenjectException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

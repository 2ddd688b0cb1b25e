// Small working replacement for Zenject (dependency injection): marks a field, property, method or constructor
// that the DiContainer fills; Optional leaves the member unset when nothing is bound for it.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }
}

// Small working replacement for Zenject (dependency injection): marks a member that the DiContainer fills
// when something is bound for it and otherwise leaves unset.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : Attribute
    {
    }
}

// Small working replacement for Zenject (dependency injection): an extra argument with its declared type,
// so that a null value can still be matched to a parameter by type.
using System;

namespace Zenject
{
    public struct TypeValuePair
    {
        public Type Type;
        public object Value;

        public TypeValuePair(Type type, object value)
        {
            Type = type;
            Value = value;
        }
    }
}

using System.Reflection;

namespace SytaRen.Tests
{
    /// <summary>
    /// Sets a component's serialized private field, its own or a base class's, as the Unity editor
    /// does from a scene or prefab.
    /// </summary>
    public static class Fields
    {
        public static void Set(object target, string name, object value)
        {
            var type = target.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(target, value);
        }
    }
}

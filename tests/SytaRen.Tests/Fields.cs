using System.Reflection;

namespace SytaRen.Tests
{
    /// <summary>
    /// Sets a component's serialized private field, as the Unity editor does from a scene or prefab.
    /// </summary>
    public static class Fields
    {
        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}

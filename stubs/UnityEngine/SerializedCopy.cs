// Stand-in for the Unity engine (plain, headless): Unity's serialization rules for scripts, as AddComponent and
// Instantiate apply them. A new component's serialized fields are never null (empty string, array or list, a new
// [Serializable] object or event). Instantiate copies a component to its clone: A script's public and [SerializeField] fields are copied (not readonly, static,
// [NonSerialized] or delegate ones); an engine component's fields are copied whole. Lists, arrays and
// [Serializable] objects are copied deeply, so a clone shares no list or event with its original; references to
// objects inside the cloned hierarchy point at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class SerializedCopy
    {
        const int MaxDepth = 10;
        static readonly object Skip = new object();

        static bool IsEngineType(Type type) => type.Assembly == typeof(Object).Assembly;

        internal static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
            => CopyFields(source, copy, typeof(Component), map, 0);

        /// <summary>Fills the null serialized fields of a new component, as Unity's serializer leaves none null.</summary>
        internal static void FillNullFields(Component component) => FillNullFields(component, typeof(Component), 0);

        static void FillNullFields(object obj, Type stopAt, int depth)
        {
            for (var type = obj.GetType(); type != null && type != stopAt && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))) continue;
                    if (field.GetValue(obj) != null) continue;
                    var fieldType = field.FieldType;
                    object value = null;
                    if (fieldType == typeof(string)) value = "";
                    else if (fieldType.IsArray && fieldType.GetArrayRank() == 1) value = Array.CreateInstance(fieldType.GetElementType(), 0);
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(fieldType);
                    else if (depth < MaxDepth && IsSerializableClass(fieldType))
                    {
                        value = NewInstance(fieldType);
                        FillNullFields(value, typeof(object), depth + 1);
                    }
                    if (value != null) field.SetValue(obj, value);
                }
        }

        static bool IsSerializableClass(Type type)
        {
            if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)) return false;
            bool framework = type.Assembly == typeof(object).Assembly || type.Namespace?.StartsWith("System") == true;
            return HasEngineBase(type) || (type.IsSerializable && !framework);
        }

        static object NewInstance(Type type)
            => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);

        static void CopyFields(object source, object copy, Type stopAt, Dictionary<Object, Object> map, int depth)
        {
            for (var type = source.GetType(); type != null && type != stopAt && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    if (!IsEngineType(type) && !field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                    var value = CopyValue(field.GetValue(source), map, depth);
                    if (value != Skip) field.SetValue(copy, value);
                }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return value;
                case Delegate _:
                    return Skip;
            }
            if (depth >= MaxDepth) return Skip;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    var element = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(element == Skip ? null : element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    var element = CopyValue(item, map, depth + 1);
                    copy.Add(element == Skip ? null : element);
                }
                return copy;
            }
            // Other classes of the framework (dictionaries, sets, ...) are not serialized: the clone keeps its own.
            if (!IsSerializableClass(type)) return Skip;
            var instance = NewInstance(type);
            CopyFields(value, instance, typeof(object), map, depth + 1);
            return instance;
        }

        static bool HasEngineBase(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                if (IsEngineType(t)) return true;
            return false;
        }
    }
}

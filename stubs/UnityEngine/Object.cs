// Stand-in for the Unity engine (plain, headless): the base of every engine object, with Unity's
// "destroyed equals null" comparison, Destroy (deferred to the end of the frame), Instantiate and the finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId = 1;

        readonly int m_InstanceId = s_NextInstanceId++;
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public int GetInstanceID() => m_InstanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_InstanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            // Only GameObjects and components are deferred here; any other object is destroyed at
            // once, while Unity defers every object until after the current Update.
            if (obj is GameObject || obj is Component) EngineLoop.ScheduleDestroy(obj);
            else obj.m_Destroyed = true;
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.m_Destroyed = true;
        }

        /// <summary>
        /// Empty here, unlike Unity, which moves the object into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneObject(original, parent, worldPositionStays);

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.CloneHierarchy(go, parent, worldPositionStays);
            if (original is Component comp)
            {
                var map = new Dictionary<Object, Object>();
                var cloneGo = GameObject.CloneHierarchy(comp.gameObject, parent, worldPositionStays, map);
                return map.TryGetValue(comp, out var c) ? c : null;
            }
            // A shallow copy here, so list and array fields stay shared with the original, unlike
            // Unity's serialized copy.
            var copy = (Object)original.MemberwiseClone();
            copy.m_Name = original.m_Name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Every live component of the type on an active GameObject.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => EngineLoop.GameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.ComponentList).OfType<T>().ToArray();
    }
}

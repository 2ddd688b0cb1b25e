// Stand-in for the Unity engine (plain, headless): a GameObject holds its components and its Transform,
// runs the activation (Awake/OnEnable/OnDisable) of its behaviours and is cloned member-wise by Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            ComponentList.Add(m_Transform);
            EngineLoop.Register(this);
        }

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // A destroyed GameObject silently ignores SetActive here, whereas Unity throws a
            // MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after) HierarchyActiveChanged(after);
        }

        internal void HierarchyActiveChanged(bool active)
        {
            foreach (var c in ComponentList.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_Destroyed) continue;
                if (active) mb.Activate();
                else mb.Deactivate();
            }
            foreach (var child in m_Transform.Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.HierarchyActiveChanged(active);
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // A destroyed GameObject gives null here, whereas Unity throws a
            // MissingReferenceException.
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform(new RectTransform());
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);

            var component = (Component)Activator.CreateInstance(componentType, true);
            SerializedCopy.FillNullFields(component);
            component.Attach(this);
            ComponentList.Add(component);
            if (component is MonoBehaviour mb)
            {
                EngineLoop.Register(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return component;
        }

        void ReplaceTransform(Transform replacement)
        {
            var old = m_Transform;
            replacement.CopyFrom(old);
            replacement.Attach(this);
            if (old.parent != null) old.parent.Children[old.parent.Children.IndexOf(old)] = replacement;
            foreach (var child in old.Children) child.m_Parent = replacement;
            ComponentList[ComponentList.IndexOf(old)] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type)
        {
            foreach (var c in ComponentList)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => ComponentList.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            yield return this;
            foreach (var child in m_Transform.Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        #endregion

        #region Destroy and clone

        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) HierarchyActiveChanged(false);
            if (m_Transform.parent != null) m_Transform.parent.Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            DestroyTree();
        }

        void DestroyTree()
        {
            foreach (var c in ComponentList.ToArray())
                if (c is MonoBehaviour mb) mb.DestroyNow();
            foreach (var child in m_Transform.Children.ToArray())
                child.gameObject.DestroyTree();
            foreach (var c in ComponentList) c.m_Destroyed = true;
            m_Destroyed = true;
            EngineLoop.Unregister(this);
        }

        internal static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            var copies = new List<(Component source, Component copy)>();
            var clone = CloneTree(original, map, copies);
            clone.name = original.name + "(Clone)";
            foreach (var (source, copy) in copies)
            {
                SerializedCopy.CopyFields(source, copy, map);
                SerializedCopy.FillNullFields(copy);
            }
            if (parent != null) clone.m_Transform.SetParentWithoutActivation(parent, worldPositionStays);
            if (clone.activeInHierarchy) clone.HierarchyActiveChanged(true);
            return clone;
        }

        /// <summary>Makes the GameObjects and fresh components of the copy; their fields are copied once all exist.</summary>
        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> copies)
        {
            var clone = new GameObject(original.name) { m_ActiveSelf = original.m_ActiveSelf };
            if (original.m_Transform is RectTransform) clone.ReplaceTransform(new RectTransform());
            clone.m_Transform.CopyFrom(original.m_Transform);
            clone.m_Transform.m_Parent = null;
            clone.m_Transform.Children.Clear();
            map[original] = clone;
            map[original.m_Transform] = clone.m_Transform;
            foreach (var c in original.ComponentList)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                if (copy is MonoBehaviour mb) EngineLoop.Register(mb);
                clone.ComponentList.Add(copy);
                map[c] = copy;
                copies.Add((c, copy));
            }
            foreach (var child in original.m_Transform.Children)
            {
                var childClone = CloneTree(child.gameObject, map, copies);
                childClone.m_Transform.m_Parent = clone.m_Transform;
                clone.m_Transform.Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        #endregion
    }
}

// Stand-in for the Unity engine (plain, headless): position, rotation and scale in a parent/children hierarchy.
// Enumerating a Transform yields its children, as in Unity.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal virtual void CopyFrom(Transform other)
        {
            m_Parent = other.m_Parent;
            Children.Clear();
            Children.AddRange(other.Children);
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
        }

        #region Hierarchy

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            bool before = gameObject.activeInHierarchy;
            SetParentWithoutActivation(p, worldPositionStays);
            bool after = gameObject.activeInHierarchy;
            if (before != after) gameObject.HierarchyActiveChanged(after);
        }

        internal void SetParentWithoutActivation(Transform p, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_Parent?.Children.Remove(this);
            m_Parent = p;
            p?.Children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            var parentScale = p != null ? p.lossyScale : Vector3.one;
            m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
        }

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>
        /// A root has no siblings here: its index reads 0 and SetSiblingIndex leaves it alone,
        /// whereas Unity orders root objects among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var siblings = m_Parent.Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// Enumerates a copy of the child list, so reparenting during a foreach does not disturb
        /// it; Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        #endregion

        #region Position, rotation, scale

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        /// <summary>
        /// The plain product of the local scales, ignoring rotation; Unity's lossyScale also
        /// accounts for rotated, non-uniformly scaled parents.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        #endregion
    }
}

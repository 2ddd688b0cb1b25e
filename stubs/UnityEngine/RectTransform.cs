// Stand-in for the Unity engine (plain, headless): a Transform laid out as a rectangle within its parent's rectangle
// (anchors, pivot, anchoredPosition, sizeDelta). A root Canvas spans the Screen.

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        float m_Z;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                m_Z = r.m_Z;
            }
            else
            {
                var p = other.localPosition;
                anchoredPosition = new Vector2(p.x, p.y);
                m_Z = p.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>The rectangle of the parent in the parent's local space.</summary>
        Rect ParentRect
        {
            get
            {
                if (parent is RectTransform p) return p.rect;
                return new Rect(0f, 0f, 0f, 0f);
            }
        }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        bool IsRootCanvas
        {
            get
            {
                if (parent is RectTransform) return false;
                return gameObject != null && gameObject.GetComponent<Canvas>() != null;
            }
        }

        public Rect rect
        {
            get
            {
                var size = IsRootCanvas ? new Vector2(Screen.width, Screen.height) : sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var parentRect = ParentRect;
                var anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return parentRect.position + Vector2.Scale(anchor, parentRect.size);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, m_Z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                m_Z = value.z;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var delta = sizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - ParentSize.x * (anchorMax.x - anchorMin.x);
            else delta.y = size - ParentSize.y * (anchorMax.y - anchorMin.y);
            sizeDelta = delta;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}

using UnityEngine;

namespace SytaRen.Table
{
    /// <summary>
    /// Places its object in a cell of the parent TableLayoutGroup. A column span below 1 reaches to
    /// the last column. With ignoreSizePreferences the object keeps its own size and does not widen
    /// its column or row.
    /// </summary>
    public class TableLayoutElement : MonoBehaviour
    {
        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right,
            Stretch
        }

        public enum VerticalAlignment
        {
            Top,
            Center,
            Bottom,
            Stretch
        }

        public int row = 0;
        public int column = 0;
        public int rowSpan = 1;
        public int columnSpan = 1;
        public bool ignoreSizePreferences = false;
        public HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch;
        public VerticalAlignment verticalAlignment = VerticalAlignment.Stretch;
    }
}

/*
 * Column settings edited in the inspector, plus internal Index, Width and XPosition values that
 * TableViewRow reads to size and place each cell.
 */
using System;

namespace SytaRen.Table
{
    [Serializable]
    public class TableViewColumn
    {
        public string Id;
        public bool Sortable = true;
        public bool CellsClickable = false;
        internal int Index { get; set; }
        public string MarkdownTrigger;
        public TableCellContents HeaderContents;
        public int ColumnWidth;
        internal float Width { get; set; }
        internal float XPosition { get; set; }
        public bool HeaderToggle = false; // Creates a checkbox
        public bool ToggleValue = false; // false: not checked; true: checked
    }
}

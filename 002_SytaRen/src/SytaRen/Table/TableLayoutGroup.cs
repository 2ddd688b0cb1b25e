/*
 * Arranges the direct child cells of this group into a grid on every LateUpdate. Layout first
 * finds the column and row counts from the furthest cell edges. It then sizes each column and row
 * from cells that fill a single column or row, and raises columns to any minimums set through
 * SetMinColumnWidth. Columns marked with SetColumnWeak share the width the other columns leave.
 * Finally it places each cell from the top left, honouring spans, spacing and alignment, and sets
 * the group's height to the rows plus spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Table
{
    /// <summary>
    /// Lays out its direct children that carry a TableLayoutElement as a grid, from the top left.
    /// A column is as wide as its widest single-column cell and a row as tall as its tallest
    /// single-row cell. Weak columns give way: they share the width the other columns leave free.
    /// The group's own height follows its rows, so it can be the content of a ScrollRect.
    /// </summary>
    public class TableLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float spacingX = 0;
        [SerializeField]
        private float spacingY = 0;

        /// <summary>
        /// Column indexes at or beyond the current column count are skipped by Layout.
        /// </summary>
        private readonly HashSet<int> weakColumns = new HashSet<int>();
        /// <summary>
        /// Minimum widths apply to strong columns after measuring and to weak columns when the free
        /// width is split.
        /// </summary>
        private readonly Dictionary<int, float> minColumnWidths = new Dictionary<int, float>();

        public void SetColumnWeak(int column)
        {
            weakColumns.Add(column);
        }

        public void SetMinColumnWidth(int column, float width)
        {
            minColumnWidths[column] = width;
        }

        /// <summary>
        /// Removes the laid out cells; inactive ones only when includeInactive is set. They leave the
        /// layout at once, and are destroyed at the end of the frame.
        /// </summary>
        public void ClearLayouted(bool includeInactive)
        {
            foreach (var cell in GetCells(includeInactive))
            {
                // Destroy only takes effect at the end of the frame. Deactivating first matters
                // because GetCells skips inactive objects by default, so a Layout later in the
                // same frame no longer places these cells.
                cell.gameObject.SetActive(false);
                Destroy(cell.gameObject);
            }
        }

        public IEnumerable<TableLayoutElement> GetCells(bool includeInactive = false)
        {
            // GetComponentsInChildren also returns components on this object and on deeper
            // descendants, so the parent check keeps direct children only. The list is a snapshot,
            // which lets ClearLayouted destroy cells while it iterates.
            return GetComponentsInChildren<TableLayoutElement>(includeInactive)
                .Where(c => c.transform.parent == transform)
                .ToList();
        }

        private void LateUpdate()
        {
            Layout();
        }

        public void Layout()
        {
            var cells = GetCells().ToList();
            // A span below 1 counts as 1 here. For example, a cell at column 2 with span 0 makes
            // at least 3 columns.
            int columns = cells.Count == 0 ? 0 : cells.Max(c => c.column + Math.Max(c.columnSpan, 1));
            int rows = cells.Count == 0 ? 0 : cells.Max(c => c.row + Math.Max(c.rowSpan, 1));
            var widths = new float[columns];
            var heights = new float[rows];

            foreach (var cell in cells.Where(c => !c.ignoreSizePreferences))
            {
                Vector2 size = GetPreferredSize(cell);
                // Cells spanning several columns or rows do not size them; they receive the summed
                // size of what they span. A span-to-end cell in the last column counts as single.
                if (ColumnSpan(cell, columns) == 1)
                {
                    widths[cell.column] = Mathf.Max(widths[cell.column], size.x);
                }
                if (Math.Max(cell.rowSpan, 1) == 1)
                {
                    heights[cell.row] = Mathf.Max(heights[cell.row], size.y);
                }
            }
            for (int i = 0; i < columns; i++)
            {
                float min;
                if (minColumnWidths.TryGetValue(i, out min))
                {
                    widths[i] = Mathf.Max(widths[i], min);
                }
            }

            var weak = Enumerable.Range(0, columns).Where(weakColumns.Contains).ToList();
            if (weak.Count > 0)
            {
                // Strong columns keep their width; the weak ones split what is left.
                float available = ((RectTransform)transform).rect.width - spacingX * (columns - 1);
                float left = available - Enumerable.Range(0, columns).Where(i => !weakColumns.Contains(i)).Sum(i => widths[i]);
                foreach (var i in weak)
                {
                    float min;
                    minColumnWidths.TryGetValue(i, out min);
                    widths[i] = Mathf.Max(min, left / weak.Count);
                }
            }

            foreach (var cell in cells)
            {
                // Offsets grow downward from the top. Place negates y because the anchor and pivot
                // are at the top left.
                float x = widths.Take(cell.column).Sum() + spacingX * cell.column;
                float y = heights.Take(cell.row).Sum() + spacingY * cell.row;
                int colSpan = ColumnSpan(cell, columns);
                int rowSpan = Math.Max(cell.rowSpan, 1);
                float w = widths.Skip(cell.column).Take(colSpan).Sum() + spacingX * (colSpan - 1);
                float h = heights.Skip(cell.row).Take(rowSpan).Sum() + spacingY * (rowSpan - 1);
                Place(cell, x, y, w, h);
            }

            var rt = (RectTransform)transform;
            // Only the height is set here, so the width the weak columns split stays as the rect
            // already has it.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, heights.Sum() + spacingY * Math.Max(rows - 1, 0));
        }

        private static int ColumnSpan(TableLayoutElement cell, int columns)
        {
            return cell.columnSpan < 1 ? columns - cell.column : cell.columnSpan;
        }

        private static void Place(TableLayoutElement cell, float x, float y, float w, float h)
        {
            var rt = (RectTransform)cell.transform;
            Vector2 own = rt.sizeDelta;
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);

            float px = x, pw = w;
            switch (cell.horizontalAlignment)
            {
                case TableLayoutElement.HorizontalAlignment.Left:
                    // The non-stretch alignments keep the object's current size and only move it
                    // inside its cell, while Stretch, which has no case, fills the cell. For
                    // example, an object 120 wide centred in a cell 200 wide is placed at x + 40.
                    pw = own.x;
                    break;
                case TableLayoutElement.HorizontalAlignment.Center:
                    pw = own.x;
                    px = x + (w - own.x) / 2;
                    break;
                case TableLayoutElement.HorizontalAlignment.Right:
                    pw = own.x;
                    px = x + w - own.x;
                    break;
            }

            float py = y, ph = h;
            switch (cell.verticalAlignment)
            {
                case TableLayoutElement.VerticalAlignment.Top:
                    ph = own.y;
                    break;
                case TableLayoutElement.VerticalAlignment.Center:
                    ph = own.y;
                    py = y + (h - own.y) / 2;
                    break;
                case TableLayoutElement.VerticalAlignment.Bottom:
                    ph = own.y;
                    py = y + h - own.y;
                    break;
            }

            rt.anchoredPosition = new Vector2(px, -py);
            rt.sizeDelta = new Vector2(pw, ph);
        }

        /// <summary>
        /// An enabled LayoutElement's preferred sizes win; otherwise a text's measured size, or the
        /// rect's own size.
        /// </summary>
        private static Vector2 GetPreferredSize(TableLayoutElement cell)
        {
            Vector2 size = ((RectTransform)cell.transform).sizeDelta;
            var text = cell.GetComponent<TMP_Text>();
            if (text != null)
            {
                size = new Vector2(text.preferredWidth, text.preferredHeight);
            }
            var le = cell.GetComponent<LayoutElement>();
            if (le != null && le.enabled)
            {
                // A negative preferred value leaves that axis to the text or rect size measured
                // above.
                if (le.preferredWidth >= 0)
                {
                    size.x = le.preferredWidth;
                }
                if (le.preferredHeight >= 0)
                {
                    size.y = le.preferredHeight;
                }
            }
            return size;
        }
    }
}
